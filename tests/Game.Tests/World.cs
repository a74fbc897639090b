using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh engine world for each test: its own data folder (PlayerPrefs), no objects, no scene hook.
/// </summary>
public abstract class World : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected World()
    {
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Environment.SetEnvironmentVariable("FIREBASE_DB_FILE", Path.Combine(DataPath, "firebase.json"));
        Engine.Reset();
        UnityEngine.SceneManagement.SceneManager.Builder = null;
        UniAndroidPermission.Missing.Clear();
        UniAndroidPermission.Requests.Clear();
        UniAndroidPermission.StandInUserRefuses = false;
        InitializationManager.currentState = InitializationManager.InitializationState.FIREBASE;
        // Start-up state that the game keeps in statics for its one process: each test starts a new one.
        FirebaseController.Initialized = false;
        typeof(NetworkTime).GetField("requested", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        if (StandIn.Backend.Url == null) StandIn.Backend.Start();
    }

    /// <summary>Puts a value into the Firebase tree before the game reads it, as the server would hold it.</summary>
    protected static void ServerHolds(string path, object value)
    {
        Engine.Run(() => Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child(path).SetRawJsonValueAsync(Newtonsoft.Json.JsonConvert.SerializeObject(value)));
        Engine.Frames(1);
    }

    /// <summary>What the Firebase tree holds at the path (null when nothing), read as the game's client reads it.</summary>
    protected static JToken Server(string path)
    {
        System.Threading.Tasks.Task<Firebase.Database.DataSnapshot> read = null;
        Engine.Run(() => read = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child(path).GetValueAsync());
        RunUntil(() => read.IsCompleted, 5f);
        string json = read.Result.GetRawJsonValue();
        return string.IsNullOrEmpty(json) ? null : JToken.Parse(json);
    }

    protected static DataBase.PlayerData Player => ProfileData.Instance.PlayerData;

    /// <summary>
    /// Starts the game as the start program does, from the Initialization scene, and runs it until it
    /// reaches the garage: managers created, signed in, profile loaded, contracts requested.
    /// </summary>
    protected static void StartGame()
    {
        UnityEngine.SceneManagement.SceneManager.Builder = Scenes.Build;
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != Loader.INITIALIZATION)
            UnityEngine.SceneManagement.SceneManager.LoadScene(Loader.INITIALIZATION);
        RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Loader.GARAGE_SCENE
            || InitializationManager.currentState == InitializationManager.InitializationState.FAILED, 60f);
    }

    /// <summary>Runs frames until the condition holds; fails after the given seconds of game time.</summary>
    protected static void RunUntil(Func<bool> done, float seconds = 30f)
    {
        for (float t = 0; !done(); t += 1f / 60f)
        {
            Assert.True(t < seconds, "timed out");
            Engine.Frames(1);
        }
    }

    protected static T Add<T>(string name = null) where T : Component
    {
        return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
    }

    /// <summary>A component on a new inactive object, to be set up before it wakes.</summary>
    protected static T Inactive<T>(string name = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    /// <summary>A UI component whose scene fields are set before its object wakes up, as a scene file holds them.</summary>
    protected static T Ui<T>(Action<T> set = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.SetActive(false);
        var c = go.AddComponent<T>();
        set?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>A UI child (on a RectTransform) under the parent, with a T on it.</summary>
    protected static T Child<T>(GameObject parent, string name = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    protected static void Click(Button button) => Engine.Run(() => button.OnPointerClick(null));

    /// <summary>Sets a serialized field (private, or a base class's) as the scene or the prefab holds it.</summary>
    protected static void Set(object owner, string field, object value) => FieldOf(owner.GetType(), field).SetValue(owner, value);

    protected static T Get<T>(object owner, string field) => (T)FieldOf(owner.GetType(), field).GetValue(owner);

    static FieldInfo FieldOf(Type t, string field) =>
        t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? FieldOf(t.BaseType, field);

    /// <summary>A car prefab as Cars/TrafficCars holds it: the car with its controller, body (a renderer tagged Body and
    /// the paint materials) and four wheels.</summary>
    protected static void CarPrefab(string nameId)
    {
        var go = new GameObject(nameId);
        Resources.Register("Cars/TrafficCars/" + nameId, go);
        var wheels = new GameObject("WheelsPivot");
        wheels.transform.SetParent(go.transform);
        for (int i = 0; i < 4; i++)
            new GameObject("Wheel" + i).transform.SetParent(wheels.transform);
        var body = new GameObject("BodyPivot").transform;
        body.SetParent(go.transform);
        new GameObject("migalca_police_body (1)").transform.SetParent(body);
        var chassis = new GameObject("Chassis").transform;
        chassis.SetParent(body);
        new GameObject("collider").transform.SetParent(chassis);
        var paint = new GameObject("Body", typeof(MeshRenderer)) { tag = "Body" };
        paint.transform.SetParent(body);
        paint.GetComponent<Renderer>().sharedMaterials = new[] { new Material { name = "Body" } };
        go.AddComponent<CarController>();
        var car = go.AddComponent<Car>();
        car.BodyMaterial = new Material[1];
        car.Color = new Material { name = "Body_Color" };
        car.Custom = new Material { name = "Body_Custom" };
        car.ChameleonMaterial = new Material { name = "Body_Chameleon" };
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        UnityEngine.SceneManagement.SceneManager.Builder = null;
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
