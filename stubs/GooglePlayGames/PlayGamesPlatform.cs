// Stands in for the Google Play Games plug-in (GooglePlayGames, GooglePlayGames.BasicApi): Activate
// makes it the engine's social platform (Social.Active), and signing in signs in a local player
// (test hook: StandInSignInSucceeds). The id token and server auth code exist only after a
// sign-in that asked for them in the configuration.
using System;
using System.Threading;
using System.Threading.Tasks;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        internal bool IdToken;
        internal bool ServerAuthCode;

        public class Builder
        {
            PlayGamesClientConfiguration config;

            /// <summary>
            /// The scope is ignored in this stub, unlike the plug-in's builder, which adds it to
            /// the scopes requested at sign-in.
            /// </summary>
            public Builder AddOauthScope(string scope)
            {
                return this;
            }

            /// <summary>
            /// forceRefresh is ignored here, while the plug-in's builder keeps it in the
            /// configuration it builds.
            /// </summary>
            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                config.ServerAuthCode = true;
                return this;
            }

            public Builder RequestIdToken()
            {
                config.IdToken = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return config;
            }
        }
    }
}

namespace GooglePlayGames
{
    public sealed class PlayGamesPlatform : ISocialPlatform
    {
        public static bool StandInSignInSucceeds = true;

        static PlayGamesPlatform instance;
        static PlayGamesClientConfiguration configuration;
        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());

        public static void InitializeInstance(PlayGamesClientConfiguration config)
        {
            configuration = config;
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => user;

        public void SignOut()
        {
            user.SignedIn = false;
        }

        public string GetIdToken()
        {
            return user.SignedIn && configuration.IdToken ? "gpg-id:" + user.id : null;
        }

        public string GetServerAuthCode()
        {
            return user.SignedIn && configuration.ServerAuthCode ? "gpg-code:" + user.id : null;
        }

        sealed class PlayGamesLocalUser : ILocalUser
        {
            internal bool SignedIn;

            public bool authenticated => SignedIn;
            public string id => SignedIn ? "local_player" : "0";
            public string userName => SignedIn ? "Player" : string.Empty;

            public void Authenticate(Action<bool> callback)
            {
                Task.Factory.StartNew(() =>
                {
                    SignedIn = StandInSignInSucceeds;
                    callback?.Invoke(SignedIn);
                }, CancellationToken.None, TaskCreationOptions.None, Engine.MainScheduler);
            }
        }
    }
}
