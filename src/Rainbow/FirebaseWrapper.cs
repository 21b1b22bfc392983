/*
 * Links Firebase sign-in to the Facebook login and keeps game progress in the Realtime Database,
 * under a node keyed by the player's Facebook id. Sign-in exchanges the Facebook access token for
 * a Firebase credential and reports the result through EventManager events. The save and load
 * methods are coroutines that poll their tasks with WaitUntil, so callers must run them through
 * StartCoroutine. Loaded snapshots go to GameManager, which turns them into game or friend data.
 */
using Firebase.Analytics;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;

namespace Rainbow
{
    public class FirebaseWrapper
    {

        /// <summary>
        /// Does nothing, and raises no event, when Facebook is not logged in.
        /// ContinueWithOnMainThread runs the result handler on Unity's main thread, so EventManager
        /// listeners can touch scene objects.
        /// </summary>
        public static void SignInWithFacebookCredential()
        {
            if (FacebookWrapper.IsLoggedIn())
            {
                FirebaseAuth auth = FirebaseAuth.DefaultInstance;
                Credential credential = FacebookAuthProvider.GetCredential(FacebookWrapper.ClientToken());

                // Failure or cancellation is reported as a login error.
                auth.SignInWithCredentialAsync(credential).ContinueWithOnMainThread(delegate (Task<FirebaseUser> task)
                {
                    if (task.IsCanceled)
                    {
                        UnityEngine.Debug.LogWarning("[FIREBASE] Sign in canceled");
                        Singleton<EventManager>.Instance.TriggerEvent("EventFecebookLoginError");
                        return;
                    }
                    if (task.IsFaulted)
                    {
                        UnityEngine.Debug.LogWarning("[FIREBASE] Sign in error " + task.Exception);
                        Singleton<EventManager>.Instance.TriggerEvent("EventFecebookLoginError");
                        return;
                    }

                    Singleton<EventManager>.Instance.TriggerEvent("EventFirebaseIsLoggedIn");
                });
            }
        }

        public static void SignOut()
        {
            FirebaseAuth auth = FirebaseAuth.DefaultInstance;
            auth.SignOut();
        }

        public static FirebaseUser CurrentUser()
        {
            FirebaseAuth auth = FirebaseAuth.DefaultInstance;
            return auth.CurrentUser;
        }

        private static DatabaseReference CreateDatabaseReference()
        {
            return FirebaseDatabase.DefaultInstance.RootReference;
        }

        /// <summary>
        /// Replaces the whole node at the player's Facebook id with the output of GameDataToObject.
        /// The upload is skipped when the id is null or empty or Facebook is logged out. Failures
        /// are logged rather than thrown, so the caller's coroutine carries on either way.
        /// </summary>
        public static IEnumerator SaveToDatabase()
        {
            if (Singleton<GameManager>.Instance.FacebookId != string.Empty && Singleton<GameManager>.Instance.FacebookId != null && FacebookWrapper.IsLoggedIn())
            {
                DatabaseReference gameDatabaseReference = FirebaseWrapper.CreateDatabaseReference().Child(Singleton<GameManager>.Instance.FacebookId);
                Dictionary<string, object> data = Singleton<GameManager>.Instance.GameDataToObject();

                Task task = gameDatabaseReference.SetValueAsync(data);

                yield return new WaitUntil(() => task.IsCompleted);

                if (task.IsFaulted || task.IsCanceled)
                {
                    UnityEngine.Debug.LogWarning("[DATABASE] Upload data error " + task.Exception);
                }
            }

            yield return null;
        }

        /// <summary>
        /// Uses the same guard as SaveToDatabase, and when the guard fails no event fires. A failed
        /// download still fires the completion event, with SnapShot keeping its previous value.
        /// </summary>
        public static IEnumerator LoadFromDatabase()
        {
            if (Singleton<GameManager>.Instance.FacebookId != string.Empty && Singleton<GameManager>.Instance.FacebookId != null && FacebookWrapper.IsLoggedIn())
            {
                DatabaseReference gameDatabaseReference = FirebaseWrapper.CreateDatabaseReference().Child(Singleton<GameManager>.Instance.FacebookId);

                Task task = gameDatabaseReference.GetValueAsync();

                yield return new WaitUntil(() => task.IsCompleted);

                if (task.IsFaulted || task.IsCanceled)
                {
                    UnityEngine.Debug.LogError("[DATABASE] Download error " + task.Exception);
                }
                else
                {
                    // GetValueAsync returns Task<DataSnapshot>, so this cast recovers the snapshot
                    // from the task held as a plain Task.
                    DataSnapshot snapshot = ((Task<DataSnapshot>)task).Result;
                    Singleton<GameManager>.Instance.SnapShot = snapshot;
                }

                Singleton<EventManager>.Instance.TriggerEvent("EventLoadFirebaseSnapshotComplete");
            }

            yield return null;
        }

        /// <summary>
        /// Only an empty id is turned away, and no login check is made. The snapshot goes to
        /// SnapshotToFriendInfo together with friendId, and failures are only logged.
        /// </summary>
        public static IEnumerator LoadFriendInfoFromDatabase(string friendId)
        {
            if (friendId == string.Empty)
            {
                yield break;
            }

            DatabaseReference friendReference = FirebaseWrapper.CreateDatabaseReference().Child(friendId);

            Task task = friendReference.GetValueAsync();

            yield return new WaitUntil(() => task.IsCompleted);

            if (task.IsFaulted || task.IsCanceled)
            {
                UnityEngine.Debug.LogWarning("[DATABASE][FRIEND] Download error " + task.Exception);
            }
            else
            {
                DataSnapshot snapshot = ((Task<DataSnapshot>)task).Result;
                Singleton<GameManager>.Instance.SnapshotToFriendInfo(friendId, snapshot);
            }

            yield return null;
        }

    }
}
