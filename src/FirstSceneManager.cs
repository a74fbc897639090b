/*
 * Startup scene that makes sure storage read permission is granted before loading the
 * Initialization scene. Start asks once if needed, then polls every 0.25 s while showing a
 * permission view until the permission is granted. Loading is done asynchronously with activation
 * held back, so the next scene only appears after loading and a one-second pause.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FirstSceneManager : MonoBehaviour
{
    [SerializeField]
    private GameObject settingsButton;

    [SerializeField]
    private GameObject okButton;

    [SerializeField]
    private GameObject permissionRequiredView;

    /// <summary>
    /// Counts permission requests; after more than one, the view lets Android's rationale check
    /// choose between the OK and settings buttons.
    /// </summary>
    private int clicksCount = 0;

    private System.Collections.IEnumerator Start()
    {
        yield return new WaitForSeconds(0.1f);
        bool isPermitted = UniAndroidPermission.IsPermitted(AndroidPermission.READ_EXTERNAL_STORAGE);
        bool shouldShow = false;
        if (!isPermitted)
        {
            Debug.Log("not permitted");
            onClick_permission();
            yield return new WaitForSeconds(0.25f);
        }
        yield return null;
        Debug.Log("Start check permission");
        isPermitted = UniAndroidPermission.IsPermitted(AndroidPermission.READ_EXTERNAL_STORAGE);
        Debug.Log("End check permission=" + isPermitted);
        if (!isPermitted)
        {
            permissionRequiredView.SetActive(true);
            while (!isPermitted)
            {
                // When Android reports that a rationale should be shown, the OK button is offered
                // to ask again; otherwise the button that opens app settings is shown.
                if (clicksCount> 1)
                {
                    shouldShow = shouldShowRequestPermissionRationale();
                    okButton.SetActive(shouldShow);
                    settingsButton.SetActive(!shouldShow);
                }
                else
                {
                    okButton.SetActive(true);
                    settingsButton.SetActive(false);
                }

                yield return new WaitForSeconds(0.25f);
                Debug.Log("Start check permission 2");
                isPermitted = UniAndroidPermission.IsPermitted(AndroidPermission.READ_EXTERNAL_STORAGE);
                Debug.Log("End check permission 2=" + isPermitted);
                if(isPermitted)
                {
                    permissionRequiredView.SetActive(false);
                }
            }
        }
        yield return new WaitForSeconds(0.25f);
        AsyncOperation scene = SceneManager.LoadSceneAsync("Initialization");
        // With activation held, Unity's progress stops at 0.9, so the loop waits for that value
        // rather than 1.
        scene.allowSceneActivation = false;
        while (scene.progress < 0.9f)
        {
            yield return null;
        }
        yield return new WaitForSeconds(1f);
        scene.allowSceneActivation = true;
    }

    /// <summary>
    /// Both callbacks are empty, so the result is picked up by the polling in Start.
    /// </summary>
    public void onClick_permission()
    {
        clicksCount++;
        UniAndroidPermission.RequestPremission(AndroidPermission.READ_EXTERNAL_STORAGE,
            () => { },
           () => { });
    }

    #region ShowReadablePermission
    /// <summary>
    /// Asks Android's support-library ActivityCompat through JNI whether a rationale should be
    /// shown for storage read permission.
    /// </summary>
    private bool shouldShowRequestPermissionRationale()
    {
        Debug.Log("start shouldShowRequestPermissionRationale");
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
        using (AndroidJavaClass compat = new AndroidJavaClass("android.support.v4.app.ActivityCompat"))
        {
            bool resul = compat.CallStatic<bool>("shouldShowRequestPermissionRationale", activity, UniAndroidPermission.GetPermittionStr(AndroidPermission.READ_EXTERNAL_STORAGE));
            Debug.Log("shouldShowRequestPermissionRationale resul=" + resul);
            return resul;
        }
    }
    #endregion
    #region OpenPermissionSettings
    /// <summary>
    /// Opens this app's system details page, where the user can grant the permission by hand. Any
    /// JNI exception is logged instead of thrown.
    /// </summary>
    public void onClick_settings()
    {
        try
        {
            using (var up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var ca = up.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                // Get PackageName
                string packageName = ca.Call<string>("getPackageName");

                using (var uriClass = new AndroidJavaClass("android.net.Uri"))
                using (var uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null))
                using (var intentObject = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject))
                {
                    intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                    intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000); // FLAG_ACTIVITY_NEW_TASK = 0x10000000
                    ca.Call("startActivity", intentObject);
                }
            }
        }

        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
    #endregion

    private void Update()
    {
        // Escape also stands for the Android back key, so holding it quits the app.
        if (Input.GetKey(KeyCode.Escape))
        {
            onClick_exit();
        }
    }

    public void onClick_exit()
    {
        Application.Quit();
    }
}
