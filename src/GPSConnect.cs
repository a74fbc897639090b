/*
 * Connects the player to Google Play Games and passes the resulting ID token and server auth code
 * to FirebaseController.CheckDependencesAndAuth, saving fresh tokens in PlayerPrefs for later
 * runs. Connect configures and activates the Play Games platform and starts the Authenticate
 * coroutine on the static Instance. Authenticate also starts a twelve-second waitForAuth timer.
 * Whichever finishes first, the sign-in callback or the timer, hands tokens to Firebase, and the
 * static alreadyStarted and authProcessing flags make the other path stand down. If no usable
 * tokens come back, one sign-out-and-retry runs through TryToReconnect.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class GPSConnect : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so Connect and TryToReconnect throw if they are called before this component's
    /// Start has run.
    /// </summary>
    static GPSConnect Instance;
    Coroutine waitCor;
    private static bool alreadyStarted;
    private static bool authProcessing;

    private void Start()
    {
        Instance = this;
    }

    /// <summary>
    /// Only the presence of the key matters. The stored value 1 is never read, and clearing the
    /// flag deletes the key.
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

    /// <summary>
    /// Last ID token received from a successful sign-in. It reads as an empty string when nothing
    /// has been saved yet.
    /// </summary>
    private static string idTokenSaved {
        get { return PlayerPrefs.GetString("y34tn8c34y"); }
        set { PlayerPrefs.SetString("y34tn8c34y", value); }
    }
    private static string serverTokenSaved
    {
        get { return PlayerPrefs.GetString("trh4hy45y56"); }
        set { PlayerPrefs.SetString("trh4hy45y56", value); }
    }

    /// <summary>
    /// Resets alreadyStarted so that a sign-in callback arriving after this call is not ignored.
    /// When the player has opted out, Play Games is skipped entirely and the saved tokens, possibly
    /// empty, go straight to Firebase.
    /// </summary>
    public static void Connect()
    {
        Debug.Log("Authenticate GPSConnect connect");

        alreadyStarted = false;
        if (!DontAskForAuthAgain)
        {
            Debug.Log("Authenticate GPSConnect start connecting");
            // Requests both an ID token and a server auth code, because the callback treats
            // sign-in as usable only when both come back non-empty.
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration
                .Builder()
                .AddOauthScope("profile")
                .RequestServerAuthCode(false)
                .RequestIdToken()
                .Build();

            // InitializeInstance must run before Activate so the activated platform uses this
            // configuration.
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = false;
            PlayGamesPlatform.Activate();

            Instance.StartCoroutine(Instance.Authenticate());
        }
        else
        {
            Debug.Log("Authenticate GPSConnect Go without google play account");
            FirebaseController.CheckDependencesAndAuth(idTokenSaved, serverTokenSaved);
        }
    }

    /// <summary>
    /// Waits two frames, signs out of Play Games, waits two seconds, then runs the whole Connect
    /// flow again.
    /// </summary>
    IEnumerator tryToRecconect()
    {
        yield return null;
        yield return null;

        PlayGamesPlatform.Instance.SignOut();

        yield return new WaitForSeconds(2f);
        Connect();
    }

    bool alreadyReconnected;
    /// <summary>
    /// Allows only one reconnect per component instance and returns whether it started one. It
    /// stops the pending waitForAuth timer so the twelve-second fallback does not also fire during
    /// the retry.
    /// </summary>
    public static bool TryToReconnect()
    {
        if (!Instance.alreadyReconnected)
        {
            Instance.alreadyReconnected = true;
            if (Instance.waitCor != null)
                Instance.StopCoroutine(Instance.waitCor);
            Instance.StartCoroutine(Instance.tryToRecconect());
            return true;
        }
        return false;
    }

    IEnumerator Authenticate()
    {
        Debug.Log("Authenticate starts");
        // Three end-of-frame waits delay the sign-in call by a few frames after Connect.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Prevents a second overlapping sign-in. The flag is cleared by the callback or by the
        // timeout.
        if (!authProcessing)
        {
            authProcessing = true;
            if (waitCor != null)
                StopCoroutine(waitCor);
            // The timeout starts before the sign-in call, so it can fire even if the callback
            // never comes.
            waitCor = StartCoroutine(waitForAuth());

            Social.localUser.Authenticate((bool success) =>
            {
                authProcessing = false;
                if (waitCor != null)
                    StopCoroutine(waitCor);

                string idToken = PlayGamesPlatform.Instance.GetIdToken();
                Debug.Log("Authenticate. GetIdToken completed. idToken received: " + !string.IsNullOrEmpty(idToken));

                string accessToken = PlayGamesPlatform.Instance.GetServerAuthCode();
                Debug.Log("Authenticate. GetServerAuthCode completed. Server Auth Code received: " + !string.IsNullOrEmpty(accessToken));

                // Retries only on the first attempt, and only when fresh tokens and saved tokens
                // are both incomplete. Example: the first callback gives an empty idToken with
                // nothing saved, so TryToReconnect runs and this callback returns. If the second
                // attempt is also empty, this check is skipped and the code below sends the empty
                // saved strings to Firebase.
                if (!alreadyReconnected)
                {
                    if (string.IsNullOrEmpty(idToken) || string.IsNullOrEmpty(accessToken))
                    {
                        if (string.IsNullOrEmpty(idTokenSaved) || string.IsNullOrEmpty(serverTokenSaved))
                        {
                            Debug.LogError("Try to reauthenticate");
                            TryToReconnect();
                            return;
                        }
                    }
                }

                // The twelve-second timeout has already started Firebase without Google
                // credentials, so a late result is dropped.
                if (alreadyStarted)
                {
                    Debug.Log("Authenticate FirebaseController already started, dont use google account");
                    return;
                }

                if (success)
                {
                    Debug.Log("Authenticate. Social.localUser.Authenticate SUCCESS.");
                    if (string.IsNullOrEmpty(idToken) || string.IsNullOrEmpty(accessToken))
                    {
                        Debug.LogError("Authenticate. idToken or accessToken is null. Go with saved data");
                        Debug.Log("Authenticate. Saved data present: " + !string.IsNullOrEmpty(idTokenSaved));
                        Debug.Log("Authenticate. Saved data present: " + !string.IsNullOrEmpty(serverTokenSaved));

                        FirebaseController.CheckDependencesAndAuth(idTokenSaved, serverTokenSaved);
                    }
                    else
                    {
                        // Fresh tokens are saved only when both are present, so a partial result
                        // never overwrites a complete saved pair.
                        idTokenSaved = idToken;
                        serverTokenSaved = accessToken;

                        FirebaseController.CheckDependencesAndAuth(idToken, accessToken);
                    }
                }
                else
                {
                    Debug.LogError("Authenticate. Social.localUser.Authenticate fail, message:");
                    FirebaseController.CheckDependencesAndAuth(idTokenSaved, serverTokenSaved);
                }
            });
        }
        else
        {
            Debug.LogError("Authenticate GPSConnect already checking");
        }
    }

    IEnumerator waitForAuth()
    {
        Debug.Log("Authenticate wait for auth start");
        // After twelve seconds without a callback, Firebase starts with empty strings rather than
        // the saved tokens, and alreadyStarted makes any later callback return early.
        yield return new WaitForSeconds(12);
        alreadyStarted = true;
        authProcessing = false;
        Debug.Log("Authenticate start without google play account");
        FirebaseController.CheckDependencesAndAuth(string.Empty, string.Empty);
    }

    public static void UpdatePlayerName()
    {
        // Copies the Play Games display name into the profile only while a user is signed in.
        // Otherwise the stored name is left unchanged.
        if (Social.localUser.authenticated)
            ProfileData.Instance.PlayerData._PlayerName = Social.localUser.userName;
    }
}
