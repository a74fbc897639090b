/*
 * Keeps a static reference to the scene component, set in Awake, and exposes the same PlayerPrefs
 * opt-out flag key that GPSConnect uses, plus a saved user id string. Its waitForAuth coroutine
 * waits twelve seconds, sets alreadyStarted, clears checking, and calls
 * FirebaseController.AuthToken with an empty string.
 */
using System.Collections;

using UnityEngine;

public class IOSConnect : MonoBehaviour
{
    static IOSConnect Instance;
    Coroutine waitCor;
    private static bool alreadyStarted;
    private static bool checking;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Shares its PlayerPrefs key with GPSConnect.DontAskForAuthAgain, so setting it in one class
    /// is visible through the other.
    /// </summary>
    public static bool DontAskForAuthAgain
    {
        get
        {
            bool result = PlayerPrefs.HasKey("GPSLogoutPressed");
            UnityEngine.Debug.Log("Get DontAskForAuthAgain=" + result);
            return result;
        }
        set
        {
            UnityEngine.Debug.Log("Set DontAskForAuthAgain=" + value);
            if (value)
                PlayerPrefs.SetInt("GPSLogoutPressed", 1);
            else
                PlayerPrefs.DeleteKey("GPSLogoutPressed");
        }
    }
    private static string userIdSaved
    {
        get { return PlayerPrefs.GetString("3oi4uy5fn"); }
        set { PlayerPrefs.SetString("3oi4uy5fn", value); }
    }

    public static void Connect()
    {
    }

    IEnumerator Authenticate()
    {
        Debug.Log("Authenticate starts");
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

    }

    IEnumerator waitForAuth()
    {
        Debug.Log("Authenticate wait for auth start");
        yield return new WaitForSeconds(12);
        alreadyStarted = true;
        checking = false;
        Debug.Log("Authenticate start without google play account");
        FirebaseController.AuthToken(string.Empty);
    }
}
