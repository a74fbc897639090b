// Stands in for the Firebase Unity SDK's app core (Firebase.FirebaseApp, Firebase.DependencyStatus)
// and its editor helper (Firebase.Unity.Editor.FirebaseEditorExtensions): the dependencies are
// always present on this machine, and the database address is not needed (the tree is local).
using System.Threading;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }

    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        public static DependencyStatus CheckDependencies()
        {
            return DependencyStatus.Available;
        }

        public static Task FixDependenciesAsync()
        {
            return Task.Factory.StartNew(() => { }, CancellationToken.None, TaskCreationOptions.None, UnityEngine.Engine.MainScheduler);
        }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url)
        {
        }
    }
}
