/*
 * Signs the player in to Firebase (with Google credentials, a server-issued custom token, or an
 * anonymous fallback with no Firebase user) and then routes profile, leaderboard, tournament,
 * contract and offer traffic either to the Realtime Database or to HTTP functions. The sign-in
 * paths record their outcome in static flags (Initialized, Ready, ConnectedToFirebase,
 * ConnectionType, user), and most later calls read those flags to decide whether to touch the
 * database or answer null at once. Database results come back through ContinueWith on the
 * synchronization context captured at call time, while HTTP calls run as coroutines on the single
 * Instance and end in waitForResponse, which turns the JSON body into a typed object. Because
 * every coroutine is started on Instance, these static methods depend on Awake having run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Firebase;
using Firebase.Auth;
using Firebase.Unity.Editor;
using System;
using Firebase.Database;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;

public class FirebaseController : MonoBehaviour 
{
    /// <summary>
    /// Stands in as the database user id when ConnectionType is 1 but no Firebase user exists,
    /// which is the state EditorMode leaves behind.
    /// </summary>
    public static string UNITY_TEST_NAME = "test_unity_player_89839";
    /// <summary>
    /// Set in Awake; every method that starts a coroutine dereferences it, so those calls must come
    /// after this component has woken.
    /// </summary>
    private static FirebaseController Instance;
    /// <summary>
    /// Set once any sign-in attempt settles, including the anonymous fallback and a failed
    /// dependency fix; Ready is set only by a successful sign-in or the anonymous fallback.
    /// </summary>
    public static bool Initialized = false;
    public static bool Ready = false;
    private static FirebaseUser user;
    private static FirebaseAuth auth;
    private static DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;
    private static bool ConnectedToFirebase = false;
    /// <summary>
    /// 0 while a credential or token sign-in is pending, 1 after one succeeds or after EditorMode,
    /// 2 after the anonymous fallback. Saving and loading player data require 1.
    /// </summary>
    private static int ConnectionType = 0;
    private const string baseUrl = "https://game-database.example/";
    private const string functionBaseUrl = "https://game-functions.example/";
    /// <summary>
    /// Handle of the pending delayed save, kept so a newer WaitAndSaveProfileData call can cancel
    /// it.
    /// </summary>
    private static Coroutine waitCoroutine = null;
    /// <summary>
    /// Set by the load timeout so a database answer arriving afterwards is dropped instead of
    /// calling back a second time.
    /// </summary>
    private static bool skipped;
    /// <summary>
    /// Handle of the running load timeout, stopped when the database answers first.
    /// </summary>
    private static Coroutine loadProfileCoroutine = null;

    /// <summary>
    /// True only after a Google credential or custom token sign-in; the anonymous fallback clears
    /// user, so it stays false there, as it does when dependencies could not be fixed and Ready was
    /// never set.
    /// </summary>
    public static bool Authorized
    {
        get
        {
            return user != null && Initialized && Ready;
        }
    }

    /// <summary>
    /// Returns an empty string whenever no Firebase user is signed in, which includes the anonymous
    /// fallback.
    /// </summary>
    public static string GetPlayerID()
    {
        if (user != null)
        {
            return user.UserId;
        }
        else
        {
            return string.Empty;
        }
    }

    public static string PlayerID
    {
        get
        {
            if (user != null)
            {
                return user.UserId;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Keeps this object across scene loads and points the editor's Firebase app at the database
    /// URL before any database call is made.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(this);
        Instance = this;
        Firebase.FirebaseApp app = Firebase.FirebaseApp.DefaultInstance;
        FirebaseEditorExtensions.SetEditorDatabaseUrl(app, baseUrl);
    }

    /// <summary>
    /// Waits one second after start-up, then fetches the weekend offer over HTTP.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitForSeconds(1);
        GetWeekendOfferData();
    }

    /// <summary>
    /// Lets editor runs act as signed in with ConnectionType 1 and no Firebase user, so profile
    /// saves and loads fall back to UNITY_TEST_NAME; Ready is left untouched, so Authorized stays
    /// false.
    /// </summary>
    public static void EditorMode()
    {
        Initialized = true;
        ConnectedToFirebase = true;
        ConnectionType = 1;
    }

    /// <summary>
    /// Makes sure Firebase dependencies are usable, then signs in with Google when both tokens are
    /// non-empty and otherwise falls back to anonymous. In the path where dependencies first had to
    /// be fixed, missing tokens are handed to GPSConnect.TryToReconnect unless
    /// GPSConnect.DontAskForAuthAgain is set, and the anonymous fallback is used only when that
    /// call returns false.
    /// </summary>
    public static void CheckDependencesAndAuth(string googleIdToken, string googleAccessToken)
    {
        dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
        if (dependencyStatus != Firebase.DependencyStatus.Available)
        {
            Debug.Log("Firebase_controller dependencies are not available");
            // The continuation is marshalled back to the captured context so the static flags and
            // the follow-up sign-in run there, not on a worker thread.
            Firebase.FirebaseApp.FixDependenciesAsync().ContinueWith(task=>
                {
                    Debug.Log("Firebase_controller dependencies task done");
                    dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
                    if (dependencyStatus == Firebase.DependencyStatus.Available)
                    {
                        Debug.Log("Firebase_controller dependencies are available 1");
                        if (string.IsNullOrEmpty(googleIdToken) || string.IsNullOrEmpty(googleAccessToken))
                        {
                            if (!GPSConnect.DontAskForAuthAgain)
                            {
                                if (!GPSConnect.TryToReconnect())
                                {
                                    AuthAnon();
                                }
                            }
                            else
                            {
                                AuthAnon();
                            }
                        }
                        else
                        {
                            Auth(googleIdToken, googleAccessToken);
                        }
                    }
                    else
                    {
                        // Initialized is set but Ready is not, so callers waiting for Ready never
                        // see it and Authorized stays false.
                        Debug.LogError("Could not resolve all Firebase dependencies: " + dependencyStatus);
                        Initialized = true;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        else
        {
            Debug.Log("Firebase_controller dependencies are available 2");
            if (string.IsNullOrEmpty(googleIdToken) || string.IsNullOrEmpty(googleAccessToken))
            {
                AuthAnon();
            }
            else
            {
                Auth(googleIdToken, googleAccessToken);
            }
        }
    }

    /// <summary>
    /// An empty id goes straight to the anonymous fallback; otherwise a custom token is fetched for
    /// that id and used to sign in.
    /// </summary>
    public static void AuthToken(string userID)
    {
        if (string.IsNullOrEmpty(userID))
        {
            AuthAnon();
        }
        else
        {
            Debug.Log("request custom token for the user id=" + userID);
            Instance.StartCoroutine(requestToken(userID));
        }
    }

    /// <summary>
    /// The HTTP response body itself is taken as the custom token. A transport error is only
    /// logged; the decision rests on whether the text is empty, and empty text falls back to
    /// anonymous.
    /// </summary>
    private static IEnumerator requestToken(string userID)
    {
        WWW www = new WWW(functionBaseUrl + "getLocalData?uid=" + userID);
        yield return www;
        string token = www.text;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError(www.error);
        }
        if (string.IsNullOrEmpty(token))
        {
            AuthAnon();
        }
        else
        {
            FirebaseAuthToken(token);
        }
    }

    /// <summary>
    /// Clears the connection state before signing in, so until the task finishes ConnectionType is
    /// 0 and profile saves and loads are skipped. Cancellation or failure goes to the anonymous
    /// fallback.
    /// </summary>
    private static void FirebaseAuthToken(string token)
    {
        ConnectedToFirebase = false;
        ConnectionType = 0;
        user = null;
        Debug.Log("Firebase_controller with token auth");
        auth = FirebaseAuth.DefaultInstance;
        auth.SignInWithCustomTokenAsync(token).ContinueWith(task =>{
            if (task.IsCanceled)
            {
                Debug.LogError("Firebase_controller SignInWithCredentialAsync was canceled.");
                AuthAnon();
                return;
            }
            if (task.IsFaulted)
            {
                Debug.LogError("Firebase_controller SignInWithCredentialAsync encountered an error: " + task.Exception);
                AuthAnon();
                return;
            }
            user = task.Result;
            Debug.LogFormat("Firebase_controller User signed in successfully: {0} ({1})",
            user.DisplayName, user.UserId);
            // The accepted token is stored in PlayerPrefs under user_auth_token only after a
            // successful sign-in.
            PlayerPrefs.SetString("user_auth_token", token);
            Initialized = true;
            ConnectionType = 1;
            ConnectedToFirebase = true;
            Ready = true;
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Fallback used whenever a real sign-in is not possible: it marks the controller as
    /// initialized, connected and ready but with no user and ConnectionType 2, so database writes
    /// that need ConnectionType 1 are skipped while HTTP calls still run.
    /// </summary>
    private static void AuthAnon()
    {
        Debug.Log("Firebase_controller auth anon");
        Initialized = true;
        ConnectedToFirebase = true;
        ConnectionType = 2;
        user = null;
        Ready = true;
    }

    /// <summary>
    /// Same shape as FirebaseAuthToken but with a Google credential; on cancellation or failure it
    /// first asks GPSConnect.TryToReconnect and falls back to anonymous only when that returns
    /// false, leaving the state cleared meanwhile.
    /// </summary>
    private static void Auth(string googleIdToken, string googleAccessToken)
    {
        ConnectedToFirebase = false;
        ConnectionType = 0;
        user = null;
        Debug.Log("Firebase_controller auth");
        auth = FirebaseAuth.DefaultInstance;
        Credential credential =
            GoogleAuthProvider.GetCredential(googleIdToken, googleAccessToken);
        auth.SignInWithCredentialAsync(credential).ContinueWith(task=>{
            if (task.IsCanceled)
            {
                Debug.LogError("Firebase_controller SignInWithCredentialAsync was canceled.");
                if (!GPSConnect.TryToReconnect())
                {
                    AuthAnon();
                }
                return;
            }
            if (task.IsFaulted)
            {
                Debug.LogError("Firebase_controller SignInWithCredentialAsync encountered an error: " + task.Exception);
                if (!GPSConnect.TryToReconnect())
                {
                    AuthAnon();
                }
                return;
            }

            Initialized = true;
            ConnectionType = 1;
            ConnectedToFirebase = true;
            user = task.Result;
            Debug.LogFormat("Firebase_controller User signed in successfully: {0} ({1})",
            user.DisplayName, user.UserId);
            Ready = true;
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Debounces saves: each call cancels the pending one and restarts a 0.5 second wait, so calls
    /// at 0.0 s and 0.3 s produce a single write at about 0.8 s with the second call's data.
    /// Nothing happens while Instance is null.
    /// </summary>
    public static void WaitAndSaveProfileData(DataBase.PlayerData playerData)
    {
        if (Instance != null)
        {
            if (waitCoroutine != null)
            {
                Instance.StopCoroutine(waitCoroutine);
            }
            waitCoroutine = Instance.StartCoroutine(WaitAndSaveCor(playerData));
        }
    }

    private static IEnumerator WaitAndSaveCor(DataBase.PlayerData playerData)
    {
        Debug.Log("wait before save profile data");
        yield return new WaitForSeconds(0.5f);
        SaveProfileData(playerData);
    }

    /// <summary>
    /// Writes the whole player record as raw JSON to users/{id}, replacing what was stored there.
    /// It is skipped unless ConnectionType is 1; with no Firebase user, as after EditorMode, the id
    /// is UNITY_TEST_NAME.
    /// </summary>
    public static void SaveProfileData(DataBase.PlayerData playerData)
    {
        if (!ConnectedToFirebase || ConnectionType != 1) return;

        Debug.Log("SaveProfileData");
        string userId = string.Empty;
        if (user != null)
        {
            userId = user.UserId;
        }
        else
        {
            userId = UNITY_TEST_NAME;
        }
        if (!string.IsNullOrEmpty(userId))
        {
            if (playerData != null)
            {
                string json = JsonConvert.SerializeObject(playerData);
                Debug.Log(json);
                Debug.Log("Firebase_controller User id: " + userId);
                Task task = FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(userId).SetRawJsonValueAsync(json);
                if (Instance != null)
                {
                    // The write is not awaited here; waitForTaskResult polls it each frame only to
                    // log how it ended.
                    Instance.StartCoroutine(Instance.waitForTaskResult(task));
                }
            }
            else
            {
                Debug.Log("Firebase_controller playerData is null");
            }
        }
        else
        {
            Debug.Log("Firebase_controller User is null");
        }
    }

    /// <summary>
    /// Times the load out: after three seconds it marks the load as skipped and answers null, so a
    /// slow database cannot leave the caller waiting.
    /// </summary>
    private static IEnumerator waitForTimeout(Action<DataBase.PlayerData> callback)
    {
        Debug.Log("FirebaseController: Wait for skip");
        yield return new WaitForSeconds(3);
        Debug.Log("FirebaseController: SKIP");
        skipped = true;
        callback(null);
    }

    /// <summary>
    /// Reads users/{id} and hands the deserialized record to callback, or null when not connected
    /// with ConnectionType 1, on timeout, on failure, or on unparsable JSON. The timeout coroutine
    /// and the task continuation race; whichever runs first wins. The skipped flag and the stopped
    /// coroutine keep the callback from being called twice.
    /// </summary>
    public static void LoadProfileData(Action<DataBase.PlayerData> callback)
    {
        if (!ConnectedToFirebase || ConnectionType != 1)
        {
            callback(null);
            return;
        }
        Debug.Log("LoadProfileData");
        string userId = string.Empty;
        if (user != null)
        {
            userId = user.UserId;
        }
        else
        {
            userId = UNITY_TEST_NAME;
        }
        if (!string.IsNullOrEmpty(userId))
        {
            Debug.Log("Load profile data: " + userId);
            Debug.Log("DATABASE: " + (FirebaseDatabase.DefaultInstance.RootReference == null));

            skipped = false;
            // Instance must exist here, since the timeout coroutine runs on it.
            loadProfileCoroutine = Instance.StartCoroutine(waitForTimeout(callback));

            Task<DataSnapshot> task = FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(userId).GetValueAsync();
            task.ContinueWith(x =>
                {
                    // The timeout already answered null, so this late result is dropped.
                    if (skipped)
                    {
                        return;
                    }
                    if (loadProfileCoroutine != null)
                    {
                        Instance.StopCoroutine(loadProfileCoroutine);
                    }

                    Debug.Log("TASK: " + (x == null));
                    if (x == null)
                    {
                        callback(null);
                        return;
                    }
                    if (x.IsFaulted)
                    {
                        Debug.Log("TASK EXCEPTION: " + (x.Exception == null));
                        Debug.LogError("GetValueAsync is failed " + x.Exception.Message);
                        callback(null);
                        return;
                    }
                    if (x.IsCompleted)
                    {
                        Debug.Log("GetValueAsync is success");
                        DataSnapshot snapshot = x.Result;
                        DataBase.PlayerData resultProfileData = null;
                        Debug.Log("SNAPSHOT: " + (snapshot == null));
                        // A missing node or bad JSON is caught here and ends as a null callback
                        // rather than an exception.
                        try
                        {
                            string profileJson = snapshot.GetRawJsonValue();
                            Debug.Log(profileJson);
                            resultProfileData = JsonConvert.DeserializeObject<DataBase.PlayerData>(profileJson);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogWarning("Error while parsing player data=" + e.Message);
                        }
                        callback(resultProfileData);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }

    /// <summary>
    /// Posts a race record to the saveTrackRecord function as two form fields, mainJson and
    /// playerId. It needs a signed-in Firebase user and overwrites raceData.playerId with that
    /// user's id before serializing, so the caller's object is changed.
    /// </summary>
    public static void SaveTrackDataPost(RaceRecord raceData)
    {
        string userId = string.Empty;
        if (user != null)
        {
            userId = user.UserId;
        }
        if (!string.IsNullOrEmpty(userId))
        {
            Debug.Log("Firebase_controller: user != null");
            if (raceData != null)
            {

                Debug.Log("Firebase_controller: trackdata != null");
                raceData.playerId = userId;
                string json = JsonConvert.SerializeObject(raceData);
                Debug.Log("Firebase_controller User id: " + userId);

                WWWForm form = new WWWForm();
                form.AddField("mainJson", json);
                form.AddField("playerId", userId);

                WWW www = new WWW(functionBaseUrl + "saveTrackRecord", form);
                Instance.StartCoroutine(waitForResponse<SaveTrackResponse>(www, onSaveTrackRecord));
            }
            else
            {
                Debug.Log("Firebase_controller trackData is null");
            }
        }
        else
        {
            Debug.Log("Firebase_controller User is null");
        }
    }

    /// <summary>
    /// Same request as SaveTrackDataPost but with no user check and no id rewrite, so the record is
    /// sent under whatever playerId it already carries.
    /// </summary>
    public static void SaveFakeTrackDataPost(RaceRecord raceData)
    {
        Debug.Log("Firebase_controller: user != null");
        if (raceData != null)
        {

            Debug.Log("Firebase_controller: trackdata != null");
            string json = JsonConvert.SerializeObject(raceData);

            WWWForm form = new WWWForm();
            form.AddField("mainJson", json);
            form.AddField("playerId", raceData.playerId);

            WWW www = new WWW(functionBaseUrl + "saveTrackRecord", form);
            Instance.StartCoroutine(waitForResponse<SaveTrackResponse>(www, onSaveTrackRecord));
        }
        else
        {
            Debug.Log("Firebase_controller trackData is null");
        }
    }

    /// <summary>
    /// Only logs the status of the save response; null means the request failed, the body was empty
    /// or it could not be parsed.
    /// </summary>
    private static void onSaveTrackRecord(SaveTrackResponse response)
    {
        if (response != null)
        {
            Debug.Log(response.status);
        }
        else
        {
            Debug.Log("response is null");
        }
    }

    /// <summary>
    /// Polls once per frame until the task reaches a final state, then logs as an error only when
    /// the task carries an exception.
    /// </summary>
    IEnumerator waitForTaskResult(Task task)
    {
        while (!task.IsCanceled && !task.IsCompleted && !task.IsFaulted)
        {
            yield return null;
        }
        string exceptionMessage = task.Exception == null ? string.Empty : task.Exception.Message;
        if (string.IsNullOrEmpty(exceptionMessage))
        {
            Debug.Log("Task is finished: " + task.IsCompleted + " " + task.IsFaulted + " " + task.IsCanceled + " " + exceptionMessage);
        }
        else
        {
            Debug.LogError("Task is finished: " + task.IsCompleted + " " + task.IsFaulted + " " + task.IsCanceled + " " + exceptionMessage);
        }
    }

    /// <summary>
    /// Reads the currentVersionAndroid node and passes its value as text, answering 0.0.0 when the
    /// read fails.
    /// </summary>
    public static void GetCurrentVersion(Action<string> callback)
    {
        Task<DataSnapshot> task = FirebaseDatabase.DefaultInstance.RootReference.Child("currentVersionAndroid").GetValueAsync();
        task.ContinueWith(x =>
            {
                if (x == null)
                {
                    callback("0.0.0");
                    return;
                }
                if (x.IsFaulted)
                {
                    Debug.Log("TASK EXCEPTION: " + (x.Exception == null));
                    Debug.LogError("GetCurrentVersion is failed " + x.Exception.Message);
                    callback("0.0.0");
                    return;
                }
                if (x.IsCompleted)
                {
                    Debug.Log("GetCurrentVersion is success");
                    DataSnapshot snapshot = x.Result;
                    string response = snapshot.Value.ToString();
                    Debug.Log("GetCurrentVersion: " + response);
                    callback(response);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Loads the top 100 leaderboard entries for one mode and game type, ordered by the Score under
    /// a key such as _2_3 for mode 2 and game type 3, and marks the signed-in player's row as me.
    /// When the player is not among them the chain goes on to GetMineScore and
    /// GetTotalLeaderboardPlayers, which also fill totalPlayers and myPlace; when the player is
    /// among them the result is returned without those two fields. A failed or empty read answers
    /// null.
    /// </summary>
    public static void RequestLeaderboard(int mode, int gameType, Action<LeaderboardData> callback)
    {
        if (!ConnectedToFirebase)
        {
            callback(null);
            return;
        }
        Debug.Log("RequestLeaderboard mode="+mode);
        //start load leaderboard with 100 rows and my position
        string innerKey = "_" + mode + "_" + gameType;
        string playerId = string.Empty;
        if (user != null)
        {
            playerId = user.UserId;
        }
        else
        {
            playerId = string.Empty;
        }
        Debug.Log("Inner key=" + innerKey);
        Task<DataSnapshot> task = FirebaseDatabase.DefaultInstance.RootReference.Child("leaderboard").OrderByChild(innerKey + "/Score").LimitToLast(100).GetValueAsync();

        task.ContinueWith(taskRes=>{
            if (taskRes.IsFaulted)
            {
                Debug.Log("Failed to RequestLeaderboard");
                callback(null);
            }
            else if (taskRes.IsCompleted)
            {
                DataSnapshot snapshot = taskRes.Result;
                if (snapshot != null)
                {
                    Debug.Log("Leaderboard is loaded with " + snapshot.ChildrenCount + " rows");
                }
                else
                {
                    Debug.Log("Leaderboard is loaded with snapshot null");
                }
                if (snapshot != null && snapshot.ChildrenCount > 0)
                {
                    LeaderboardData result = new LeaderboardData();
                    result.mode = mode;
                    result.gameType = gameType;
                    List<LeaderboardScoreData> opponents = new List<LeaderboardScoreData>((int)snapshot.ChildrenCount);
                    foreach (DataSnapshot opponent in snapshot.Children)
                    {
                        // Entries without a score for this key are skipped, so rows can hold fewer
                        // items than ChildrenCount.
                        if (opponent.HasChild(innerKey))
                        {
                            LeaderboardScoreData opponentScore = JsonConvert.DeserializeObject<LeaderboardScoreData>(opponent.Child(innerKey).GetRawJsonValue());
                            opponents.Add(opponentScore);
                            if (!string.IsNullOrEmpty(playerId) && opponent.Key == playerId)
                            {
                                result.me = opponentScore;
                            }
                        }
                    }
                    result.rows = opponents;
                    if (result.me == null && !string.IsNullOrEmpty(playerId))
                    {
                        GetMineScore(mode, gameType, result, callback);
                    }
                    else
                    {
                        callback(result);
                    }
                }
                else
                {
                    Debug.LogWarning("Leaderboard is empty");
                    callback(null);
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Reads the player's own entry at leaderboard/{id}/{key} and, when it parses, stores it as me
    /// and goes on to fetch the player count. Every failure or empty value returns data unchanged.
    /// With no signed-in user nothing is requested and callback is never called.
    /// </summary>
    public static void GetMineScore(int mode, int gameType, LeaderboardData data, Action<LeaderboardData> callback)
    {
        Debug.Log("GetMineScore");
        string userId = string.Empty;
        if (user != null)
        {
            userId = user.UserId;
        }
        if (!string.IsNullOrEmpty(userId))
        {
            string innerKey = "_" + mode + "_" + gameType;
            Task<DataSnapshot> task = FirebaseDatabase.DefaultInstance.RootReference.Child("leaderboard").Child(userId).Child(innerKey).GetValueAsync();
            task.ContinueWith(taskRes=>{
                if (taskRes.IsFaulted)
                {
                    Debug.Log("Failed to GetMineScore");
                    callback(data);
                }
                else if (taskRes.IsCompleted)
                {
                    Debug.Log("GetMineScore is copleted");
                    DataSnapshot snapshot = taskRes.Result;
                    if (snapshot != null && !string.IsNullOrEmpty(snapshot.GetRawJsonValue()))
                    {
                        LeaderboardScoreData playerScore = JsonConvert.DeserializeObject<LeaderboardScoreData>(snapshot.GetRawJsonValue());
                        if (playerScore != null)
                        {
                            data.me = playerScore;
                            GetTotalLeaderboardPlayers(mode, gameType, data, callback);
                        }
                        else
                        {
                            callback(data);
                        }
                    }
                    else
                    {
                        callback(data);
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }

    /// <summary>
    /// Reads the player count for the key from leaderboard_counts. Only when the raw JSON parses as
    /// an integer are totalPlayers and myPlace set; otherwise data is passed on unchanged.
    /// </summary>
    public static void GetTotalLeaderboardPlayers(int mode, int gameType, LeaderboardData data, Action<LeaderboardData> callback)
    {
        Debug.Log("GetTotalLeaderboardPlayers");
        string innerKey = "_" + mode + "_" + gameType;
        Task<DataSnapshot> task = FirebaseDatabase.DefaultInstance.RootReference.Child("leaderboard_counts").Child(innerKey).GetValueAsync();
        task.ContinueWith(taskRes=>
            {
                if (taskRes.IsFaulted)
                {
                    Debug.Log("Failed to GetTotalLeaderboardPlayers");
                    callback(data);
                }
                else if (taskRes.IsCompleted)
                {
                    DataSnapshot snapshot = taskRes.Result;
                    if (snapshot != null)
                    {
                        int total = 0;
                        if (int.TryParse(snapshot.GetRawJsonValue(), out total))
                        {
                            data.totalPlayers = total;
                            data.myPlace = getPlayerPlace(data);
                        }
                        callback(data);
                    }
                    else
                    {
                        callback(data);
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Estimates the player's place from a quadratic fitted so that the 100th-place score maps to
    /// place 100 and the 10th-place score to place 10. The code takes rows[0] as the 100th-place
    /// score and rows[Count-10] as the 10th, which assumes rows arrived in ascending score order.
    /// With 1000 players, scores 200 and 100 and my score 50: slope 0.0495, intersection 0.09,
    /// distribution -0.0405, position 13.05, place ceil(1000 - 551.25) = 449. It returns 0 when
    /// fewer than 100 rows were loaded or me is null.
    /// </summary>
    static int getPlayerPlace(LeaderboardData data)
    {
        if (data.rows.Count >= 100 && data.me != null)
        {
            double worst10playerScore = data.rows[data.rows.Count - 10].Score;
            double worst100playerScore = data.rows[0].Score;
            double totalPlayers = data.totalPlayers;
            double meScore = data.me.Score;

            double avgSlope = (totalPlayers - 10) / ((worst10playerScore - worst100playerScore) * worst10playerScore);
            double avgIntersection = (totalPlayers - 100) / ((worst10playerScore - worst100playerScore) * worst100playerScore);

            double distribution = avgSlope - avgIntersection;
            double position = avgIntersection * worst10playerScore - avgSlope * worst100playerScore;
            double totalPlayerPlace = (Math.Ceiling(totalPlayers - (distribution * (meScore * meScore) + position * meScore)));
            return (int) totalPlayerPlace;
        }
        return 0;
    }

    /// <summary>
    /// Keeps only the best score: it reads the player's whole leaderboard node and writes the new
    /// entry only when no entry exists under the key or the stored Score is strictly lower, so an
    /// equal score is not rewritten. Username is taken from ProfileData before the read, so
    /// ProfileData.Instance and its PlayerData must exist.
    /// </summary>
    public static void SaveScoreToLeaderboard(int mode, int gameType, LeaderboardScoreData data)
    {
        if (!ConnectedToFirebase || ConnectionType != 1) return;

        if (user != null)
        {
            string userID = string.Empty;
            data.Username = ProfileData.Instance.PlayerData.PlayerName;
            userID = user.UserId;
            string innerKey = "_" + mode + "_" + gameType;
            Task<DataSnapshot> task = FirebaseDatabase.DefaultInstance.GetReference("leaderboard").Child(userID).GetValueAsync();
            // This continuation is given no scheduler, so it runs on the default task scheduler
            // rather than the captured context the other reads use.
            task.ContinueWith(dataTask =>
            {
                if (dataTask.IsFaulted)
                {
                    Debug.LogError("Failed to load my score");
                }
                else if (dataTask.IsCompleted)
                {
                    DataSnapshot snapshot = dataTask.Result;

                    if (snapshot != null)
                    {
                        Debug.Log("My score is loaded: " + snapshot);
                        if (snapshot.HasChild(innerKey))
                        {
                            LeaderboardScoreData lastPlayerData = JsonConvert.DeserializeObject<LeaderboardScoreData>(snapshot.Child(innerKey).GetRawJsonValue());
                            Debug.Log("Total score: " + lastPlayerData.Score);
                            if (lastPlayerData.Score < data.Score)
                            {
                                SaveTotalScore(innerKey, data.Score, data, userID);
                            }
                        }
                        else
                        {
                            SaveTotalScore(innerKey, data.Score, data, userID);
                        }
                    }
                    else
                    {
                        Debug.Log("My score is empty");
                        SaveTotalScore(innerKey, data.Score, data, userID);
                    }
                }
            });
        }
        else
        {
            Debug.Log("Firebase_controller User is null");
        }
    }

    /// <summary>
    /// Overwrites leaderboard/{playerId}/{innerKey} unconditionally after stamping score into data;
    /// any best-score check has to happen before the call.
    /// </summary>
    public static void SaveTotalScore(string innerKey, int score, LeaderboardScoreData data, string playerId)
    {
        if (!ConnectedToFirebase || ConnectionType != 1) return;

        data.Score = score;
        string jsonData = JsonConvert.SerializeObject(data);
        FirebaseDatabase.DefaultInstance.RootReference.Child("leaderboard").Child(playerId).Child(innerKey).SetRawJsonValueAsync(jsonData);
    }

    /// <summary>
    /// Same write as SaveTotalScore, with the key built from mode and trackId, such as _1_4.
    /// </summary>
    public static void SaveScore(int mode, int trackId, int score, LeaderboardScoreData data, string playerId)
    {
        if (!ConnectedToFirebase || ConnectionType != 1) return;

        data.Score = score;
        string jsonData = JsonConvert.SerializeObject(data);
        FirebaseDatabase.DefaultInstance.RootReference.Child("leaderboard").Child(playerId).Child("_" + mode + "_" + trackId).SetRawJsonValueAsync(jsonData);
    }

    /// <summary>
    /// Reads one-off data left for the player under usersDynamicData/{id}, applies it when not
    /// already taken, then deletes the node so it is delivered only once. It answers null when not
    /// connected with ConnectionType 1, with no signed-in user, on failure, or when the data was
    /// already taken.
    /// </summary>
    public static void CheckDynamicData(Action<UserDynamicData> callback)
    {
        if (!ConnectedToFirebase || ConnectionType != 1)
        {
            callback(null);
            return;
        }
        Debug.Log("LoadingDynamicUserData");
        // This default is replaced by the user id before the only query, and with no user the
        // method answers null without reading, so the test id never reaches the database here.
        string userId = UNITY_TEST_NAME;
        if (user != null)
        {
            userId = user.UserId;
            Debug.Log("DATABASE: " + (FirebaseDatabase.DefaultInstance.RootReference == null));
            Task<DataSnapshot> task = FirebaseDatabase.DefaultInstance.RootReference.Child("usersDynamicData").Child(userId).GetValueAsync();
            task.ContinueWith(x =>
                {
                    Debug.Log("TASK: " + (x == null));
                    if (x == null)
                    {
                        callback(null);
                        return;
                    }
                    if (x.IsFaulted)
                    {
                        Debug.Log("TASK EXCEPTION: " + (x.Exception == null));
                        Debug.LogError("GetValueAsync is failed " + x.Exception.Message);
                        if (x.Exception.InnerExceptions != null)
                        {
                            foreach (System.Exception e in x.Exception.InnerExceptions)
                            {
                                Debug.LogError(e.Message);
                            }
                        }
                        callback(null);
                        return;
                    }
                    if (x.IsCompleted)
                    {
                        Debug.Log("GetValueAsync is success");
                        DataSnapshot snapshot = x.Result;
                        UserDynamicData result = null;
                        Debug.Log("SNAPSHOT: " + (snapshot == null));
                        try
                        {
                            string resultJson = snapshot.GetRawJsonValue();
                            Debug.Log(resultJson);
                            result = JsonConvert.DeserializeObject<UserDynamicData>(resultJson);

                            if (result != null && !result.IsAlreadyTaken())
                            {
                                result.ApplyData();
                            }
                            else
                            {
                                result = null;
                            }

                            // The delete sits inside the try, so it is skipped when parsing or
                            // applying throws, and the node then remains for the next check.
                            FirebaseDatabase.DefaultInstance.RootReference.Child("usersDynamicData").Child(userId).RemoveValueAsync();
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogWarning("Error while parsing player data=" + e.Message);
                        }
                        callback(result);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        else
        {
            Debug.Log("Firebase_controller User is null");
            callback(null);
        }
    }

    /// <summary>
    /// Reports a tournament result by GET, sending winFlag as 1 or 0; playerId and playerName stay
    /// empty without a signed-in user, and playerName also stays empty without profile data. The
    /// float values are formatted by string.Format with the current culture.
    /// </summary>
    public static void CompleteTournamentGame(bool winFlag, int carId, float carStars, float opponentCarStars, Action<TournamentCompleteGameResponse> callback)
    {
        if (!ConnectedToFirebase)
        {
            callback(null);
            return;
        }

        string playerId = string.Empty;
        string playerName = string.Empty;
        if (user != null)
        {
            playerId = user.UserId;
            if (ProfileData.Instance != null && ProfileData.Instance.PlayerData != null)
            {
                playerName = ProfileData.Instance.PlayerData.PlayerName;
            }
        }
        Debug.Log("complete track");
        string url = string.Format("{0}completeTournamentTrack?playerId={1}&winFlag={2}&carId={3}&carStars={4}&playerName={5}&opponentCarStars={6}",
                         functionBaseUrl, playerId, winFlag ? 1 : 0, carId, carStars, playerName, opponentCarStars);
        WWW www = new WWW(url);
        Instance.StartCoroutine(waitForResponse<TournamentCompleteGameResponse>(www, callback));
    }

    /// <summary>
    /// Unlike the other requests, a missing user yields a response with status not_logged_in
    /// instead of null, so the caller can tell that apart from a failed request.
    /// </summary>
    public static void GetTournamentData(Action<TournamentCompleteGameResponse> callback)
    {
        if (!ConnectedToFirebase || user == null)
        {
            TournamentCompleteGameResponse response = new TournamentCompleteGameResponse();
            response.status = "not_logged_in";
            callback(response);
            return;
        }

        string playerId = string.Empty;
        if (user != null)
        {
            playerId = user.UserId;
        }
        Debug.Log("complete track");
        string url = string.Format("{0}getTournamentData?playerId={1}",
                         functionBaseUrl, playerId);
        WWW www = new WWW(url);
        Instance.StartCoroutine(waitForResponse<TournamentCompleteGameResponse>(www, callback));
    }

    /// <summary>
    /// Fetches the tournament leaderboards without any player id; it only needs
    /// ConnectedToFirebase, which the anonymous fallback also sets.
    /// </summary>
    public static void GetTournamentLeaderboards(Action<TournamentLeaderboards> callback)
    {
        if (!ConnectedToFirebase)
        {
            callback(null);
            return;
        }
        
        string url = string.Format("{0}getTournamentLeaderboard",
                         functionBaseUrl);
        WWW www = new WWW(url);
        Instance.StartCoroutine(waitForResponse<TournamentLeaderboards>(www, callback));
    }

    /// <summary>
    /// Shared HTTP tail: waits for the request, then calls back exactly once with the parsed body,
    /// or with default(T) on a transport error, an empty body or a parse failure. For reference
    /// types default(T) is null.
    /// </summary>
    private static IEnumerator waitForResponse<T>(WWW www, Action<T> callback)
    {
        Debug.Log("request " + www.url);
        yield return www;
        Debug.Log("request complete " + www.error + " " + www.text + " " + www.url);
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Error while loading: " + www.error);
            callback(default(T));
            yield break;
        }
        T res = default(T);
        if (!string.IsNullOrEmpty(www.text))
        {
            try
            {
                res = JsonConvert.DeserializeObject<T>(www.text);
            }
            catch (System.Exception e)
            {
                Debug.LogError("Error while parsing object: " + e.Message);
                callback(default(T));
                yield break;
            }
            callback(res);
        }
        else
        {
            Debug.LogError("Empty response");
            callback(default(T));
        }
    }

    /// <summary>
    /// Fetches the record to race against for the tournament; playerId is empty when no Firebase
    /// user is signed in.
    /// </summary>
    public static void RequestTournamentTrack(Action<RaceRecord> callback)
    {
        if (!ConnectedToFirebase)
        {
            callback(null);
            return;
        }
        string playerId = string.Empty;
        if (user != null)
        {
            playerId = user.UserId;
        }
        Debug.Log("tournament track");
        string url = string.Format("{0}getTournamentRecord?playerId={1}", 
                         functionBaseUrl, playerId);
        WWW www = new WWW(url);
        Instance.StartCoroutine(waitForResponse<RaceRecord>(www, callback));
    }

    /// <summary>
    /// Called from Start, so Instance is already set when it starts its coroutine.
    /// </summary>
    public static void GetWeekendOfferData()
    {
        string url = string.Format("{0}getWeekendOffer", functionBaseUrl);
        WWW www = new WWW(url);
        Instance.StartCoroutine(waitForResponse<WeekendOffer>(www, onLoadWeekendOffer));
    }

    /// <summary>
    /// Converts the offer's remaining milliseconds into a local end time, so 3600000 ends one hour
    /// from now, and publishes it to OffersButtonsController; offers with no remaining time are
    /// ignored.
    /// </summary>
    private static void onLoadWeekendOffer(WeekendOffer offer)
    {
        if (offer != null && offer.remainingTime > 0)
        {
            offer.endTime = DateTime.Now.AddMilliseconds(offer.remainingTime);
            OffersButtonsController.WeekendOfferData = offer;
        }
    }

    /// <summary>
    /// Sends the player's contract context (id, install date, level, best car rating, car count) to
    /// getContractData; without profile data the numbers are sent as 0 and the id as empty.
    /// </summary>
    public static void GetContractsData(Action<ContractsGlobalData> callback)
    {
        string playerId = getPlayerIdForContracts();
        int playerLevel = 0;
        float bestCarRating = 0;
        int carsCount = 0;
        long installDate = 0;
        if (ProfileData.Instance != null && ProfileData.Instance.PlayerData != null)
        {
            installDate = ProfileData.Instance.PlayerData.installDate;
            playerLevel = ProfileData.Instance.PlayerData.PlayerLevel;
            bestCarRating = ProfileData.Instance.PlayerData.GetBestCarRating();
            carsCount = ProfileData.Instance.PlayerData.GetCarsCount();
        }

        string url = string.Format("{0}getContractData?playerId={1}&installDate={2}&playerLevel={3}&bestCarRating={4}&carsCount={5}",
                         functionBaseUrl, playerId, installDate, playerLevel, bestCarRating, carsCount);
        WWW www = new WWW(url);
        Instance.StartCoroutine(waitForResponse<ContractsGlobalData>(www, callback));
    }

    /// <summary>
    /// The id and rating arrays are inserted into the query as JSON text, so ids 3 and 7 go out as
    /// [3,7].
    /// </summary>
    public static void StartContract(Action<BaseResponse> callback, int contractId, int[] carsIds, float[] carsRatings)
    {
        string playerId = getPlayerIdForContracts();
        long installDate = 0;
        if (ProfileData.Instance != null && ProfileData.Instance.PlayerData != null)
        {
            installDate = ProfileData.Instance.PlayerData.installDate;
        }
        string url = string.Format("{0}startContract?playerId={1}&installDate={2}&contractId={3}&carsIds={4}&carsRatings={5}",
                         functionBaseUrl, playerId, installDate, contractId, JsonConvert.SerializeObject(carsIds), JsonConvert.SerializeObject(carsRatings));
        WWW www = new WWW(url);
        Instance.StartCoroutine(waitForResponse<BaseResponse>(www, callback));
    }

    public static void SkipContract(Action<BaseResponse> callback, int contractId)
    {
        string playerId = getPlayerIdForContracts();
        long installDate = 0;
        if (ProfileData.Instance != null && ProfileData.Instance.PlayerData != null)
        {
            installDate = ProfileData.Instance.PlayerData.installDate;
        }
        string url = string.Format("{0}skipContract?playerId={1}&installDate={2}&contractId={3}",
                         functionBaseUrl, playerId, installDate, contractId);
        WWW www = new WWW(url);
        Instance.StartCoroutine(waitForResponse<BaseResponse>(www, callback));
    }

    /// <summary>
    /// Same parameters as GetContractsData plus the contract being switched, so the server has the
    /// player's context for picking a replacement.
    /// </summary>
    public static void SwitchContract(Action<SwitchContractResponse> callback, int contractId)
    {
        string playerId = getPlayerIdForContracts();
        int playerLevel = 0;
        float bestCarRating = 0;
        int carsCount = 0;
        long installDate = 0;
        if (ProfileData.Instance != null && ProfileData.Instance.PlayerData != null)
        {
            installDate = ProfileData.Instance.PlayerData.installDate;
            playerLevel = ProfileData.Instance.PlayerData.PlayerLevel;
            bestCarRating = ProfileData.Instance.PlayerData.GetBestCarRating();
            carsCount = ProfileData.Instance.PlayerData.GetCarsCount();
        }
        string url = string.Format("{0}switchContract?playerId={1}&installDate={2}&contractId={3}&playerLevel={4}&bestCarRating={5}&carsCount={6}",
                         functionBaseUrl, playerId, installDate, contractId, playerLevel, bestCarRating, carsCount);
        WWW www = new WWW(url);
        Instance.StartCoroutine(waitForResponse<SwitchContractResponse>(www, callback));
    }

    /// <summary>
    /// Sends the ids to remove as a JSON array in the query, like StartContract.
    /// </summary>
    public static void RemoveCompletedContracts(Action<BaseResponse> callback, int[] contractsIds)
    {
        string playerId = getPlayerIdForContracts();
        long installDate = 0;
        if (ProfileData.Instance != null && ProfileData.Instance.PlayerData != null)
        {
            installDate = ProfileData.Instance.PlayerData.installDate;
        }
        string url = string.Format("{0}removeCompletedContracts?playerId={1}&installDate={2}&contractsIds={3}",
            functionBaseUrl, playerId, installDate, JsonConvert.SerializeObject(contractsIds));
        WWW www = new WWW(url);
        Instance.StartCoroutine(waitForResponse<BaseResponse>(www, callback));
    }

    /// <summary>
    /// Chooses the id used for contracts: a stored generated id first, then the Firebase user id,
    /// and only when neither exists a new generated id that is saved into PlayerData so later calls
    /// reuse it. Without profile data it returns an empty string and stores nothing.
    /// </summary>
    private static string getPlayerIdForContracts()
    {
        if (ProfileData.Instance == null || ProfileData.Instance.PlayerData == null)
        {
            return string.Empty;
        }
        if (!string.IsNullOrEmpty(ProfileData.Instance.PlayerData.GeneratedPlayerId))
        {
            return ProfileData.Instance.PlayerData.GeneratedPlayerId;
        }
        if (user != null)
        {
            return user.UserId;
        }
        ProfileData.Instance.PlayerData.GeneratedPlayerId = generatePlayerFakeId();
        return ProfileData.Instance.PlayerData.GeneratedPlayerId;
    }

    /// <summary>
    /// Builds an id of the form generated_ followed by the current tick count, an underscore and 32
    /// hex digits.
    /// </summary>
    private static string generatePlayerFakeId()
    {
        return "generated_" + DateTime.Now.Ticks + "_" + generateRandomHex();
    }

    /// <summary>
    /// Sixteen random bytes become 32 lowercase hex digits once BitConverter's dashes are removed.
    /// </summary>
    private static string generateRandomHex()
    {
        byte[] data = new byte[16];
        RNGCryptoServiceProvider cryptoProvider = new RNGCryptoServiceProvider();
        cryptoProvider.GetBytes(data);
        return System.BitConverter.ToString(data).Replace("-", string.Empty).ToLower();
    }

    /// <summary>
    /// The body goes through the same JSON parsing as the other requests, so it must be JSON that
    /// converts to a string.
    /// </summary>
    public static void GetServerTime(Action<string> callback)
    {
        string url = string.Format("{0}getServerTime", functionBaseUrl);
        WWW www = new WWW(url);
        Instance.StartCoroutine(waitForResponse<string>(www, callback));
    }
}
