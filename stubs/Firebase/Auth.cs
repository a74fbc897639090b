// Stands in for Firebase Authentication (Firebase.Auth): signs in a local user whose id is derived
// from the custom token or the credential, so the same token always gives the same user.
// Custom tokens are the ones the back-end stand-in issues ("custom:<uid>"); others are refused.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public sealed class FirebaseUser
    {
        internal FirebaseUser(string userId, string displayName)
        {
            UserId = userId;
            DisplayName = displayName;
        }

        public string UserId { get; }
        public string DisplayName { get; }
    }

    public sealed class Credential
    {
        internal string Provider;
        internal string IdToken;
    }

    public static class GoogleAuthProvider
    {
        public static Credential GetCredential(string idToken, string accessToken)
        {
            return new Credential { Provider = "google.com", IdToken = idToken };
        }
    }

    public sealed class FirebaseAuth
    {
        public const string CustomTokenPrefix = "custom:";

        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();

        public Task<FirebaseUser> SignInWithCustomTokenAsync(string token)
        {
            return signIn(() =>
            {
                // Here a custom token is only the prefix followed by a uid and is checked locally,
                // whereas Firebase verifies a signed token with its servers.
                if (token == null || !token.StartsWith(CustomTokenPrefix) || token.Length == CustomTokenPrefix.Length)
                    throw new InvalidOperationException("The custom token format is incorrect.");
                return new FirebaseUser(token.Substring(CustomTokenPrefix.Length), string.Empty);
            });
        }

        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            return signIn(() =>
            {
                if (credential == null || string.IsNullOrEmpty(credential.IdToken))
                    throw new InvalidOperationException("The supplied auth credential is malformed.");
                // Here the user id is a hash of the provider and the id token, so a fresh id token
                // for the same account gives a different user, unlike Firebase, which keeps one
                // user per account.
                return new FirebaseUser(derivedId(credential.Provider + ":" + credential.IdToken), string.Empty);
            });
        }

        Task<FirebaseUser> signIn(Func<FirebaseUser> make)
        {
            return Task.Factory.StartNew(make, CancellationToken.None, TaskCreationOptions.None, UnityEngine.Engine.MainScheduler);
        }

        static string derivedId(string source)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                return BitConverter.ToString(hash).Replace("-", string.Empty).Substring(0, 28);
            }
        }
    }
}
