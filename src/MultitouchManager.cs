using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// This persists across scenes, so one instance sets multitouch on every scene load. Only the
/// "showroom_test" scene gets single touch.
/// </summary>
public class MultitouchManager : MonoBehaviour
{
    private void Awake()
    {
        SceneManager.sceneLoaded += new UnityEngine.Events.UnityAction<Scene, LoadSceneMode>(this.onSceneLoaded);
        Object.DontDestroyOnLoad((Object) this);
    }

    private void onSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Input.multiTouchEnabled = scene.name != "showroom_test";
    }
}
