// Stand-in for the Firebase Unity SDK's core, its task extensions and Auth (namespaces Firebase,
// Firebase.Extensions, Firebase.Auth): sign-in with a Facebook credential succeeds when the token is
// the one the Facebook stand-in issued for the account logged in now
// (Facebook.Unity.AccessToken.TokenString); otherwise the task faults with a FirebaseException.
// As in the SDK, a plain ContinueWith on the task runs on a thread-pool thread, and
// ContinueWithOnMainThread runs on the main thread on a later frame.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public class FirebaseException : Exception
    {
        public FirebaseException(string message) : base(message) { }
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            var done = new TaskCompletionSource<bool>();
            task.ContinueWith(t => UnityEngine.Host.Post(delegate
            {
                try { continuation(t); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            }), TaskContinuationOptions.ExecuteSynchronously);
            return done.Task;
        }
    }
}

namespace Firebase.Auth
{
    public class Credential
    {
        internal readonly string Token;
        internal Credential(string token) { Token = token; }
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken) { return new Credential(accessToken); }
    }

    public class FirebaseUser
    {
        internal FirebaseUser(string userId)
        {
            UserId = userId;
        }
        public string UserId { get; private set; }
    }

    public class FirebaseAuth
    {
        static FirebaseAuth instance;

        public static FirebaseAuth DefaultInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FirebaseAuth();
                    UnityEngine.Host.Resetting += delegate { instance.CurrentUser = null; };
                }
                return instance;
            }
        }

        public FirebaseUser CurrentUser { get; private set; }

        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            string account = credential == null ? null : Facebook.Unity.FB.AccountForToken(credential.Token);
            if (account == null)
            {
                return Task.FromException<FirebaseUser>(new FirebaseException("The supplied auth credential is malformed or has expired."));
            }
            CurrentUser = new FirebaseUser("firebase-" + account);
            return Task.FromResult(CurrentUser);
        }

        public void SignOut()
        {
            CurrentUser = null;
        }
    }
}
