using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// This persists across scenes, so one instance sets multitouch on every scene load. Only the
/// "showroom_test" scene gets single touch.
/// </summary>
public class MultitouchManager : MonoBehaviour
{
    private static MultitouchManager instance;

    private void Awake()
    {
        // A copy from loading the scene again removes itself; the first one stays.
        if (instance != null)
        {
            Destroy(this);
            return;
        }
        instance = this;
        SceneManager.sceneLoaded += onSceneLoaded;
        DontDestroyOnLoad(this);
    }

    private void onSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Input.multiTouchEnabled = scene.name != "showroom_test";
    }
}
