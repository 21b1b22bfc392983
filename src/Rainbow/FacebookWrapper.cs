/*
 * Wraps the Facebook SDK calls the game uses: init and login, profile and picture fetches, the
 * friend list, sharing, invites and app requests. Results are never returned. Each callback stores
 * its data on the GameManager singleton and announces completion through named EventManager
 * events. Downloads run as coroutines hosted by GameManager, since every member here is static and
 * the class is not a MonoBehaviour. Failures in login, profile, picture and request-list calls
 * raise EventFecebookLoginError, while share, invite, request-send, delete and friend-list
 * failures are only logged.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rainbow
{
    public class FacebookWrapper
    {

        /// <summary>
        /// The read permissions requested at login; user_friends is what lets /me/friends return
        /// friends who also use the app.
        /// </summary>
        static readonly List<string> readPermissions = new List<string>()
        {
            "public_profile",
            "user_friends"
        };

        /// <summary>
        /// Appended after a node path, this asks the Graph API for a 100x100 picture, and
        /// redirect=false makes it answer with JSON holding the image URL under data.url instead of
        /// the image itself; both picture methods read data["url"] from that body.
        /// </summary>
        static readonly string pictureQuery = "/picture?&width=100&height=100&redirect=false";

        /// <summary>
        /// When the SDK is already initialized, this only logs an app activation. Otherwise
        /// initialization runs first, and activation and the login-state event wait for
        /// OnInitComplete.
        /// </summary>
        public static void Init()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(OnInitComplete);
            }
        }

        /// <summary>
        /// Raises one of two events, depending on whether the SDK reports a logged-in user once
        /// init has finished.
        /// </summary>
        private static void OnInitComplete()
        {
            FB.ActivateApp();

            if (IsLoggedIn())
            {
                Singleton<EventManager>.Instance.TriggerEvent("EventFacebookIsLoggedIn");
            }
            else
            {
                Singleton<EventManager>.Instance.TriggerEvent("EventFacebookIsNotLoggedIn");
            }
        }

        public static bool IsLoggedIn()
        {
            return FB.IsLoggedIn;
        }

        /// <summary>
        /// The callback runs only when the login succeeds. A result that is neither logged in nor
        /// carries an error raises no event, so the caller hears nothing.
        /// </summary>
        public static void PromptForLogin(Action callback = null)
        {
            FB.LogInWithReadPermissions(readPermissions, delegate (ILoginResult result)
            {
                if (FB.IsLoggedIn)
                {
                    Singleton<EventManager>.Instance.TriggerEvent("EventFacebookIsLoggedIn");

                    if (callback != null)
                    {
                        callback();
                    }
                }
                else if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogError("[FACEBOOK] " + result.Error);
                    Singleton<EventManager>.Instance.TriggerEvent("EventFecebookLoginError");
                }
            });
        }

        /// <summary>
        /// The logout is local to the SDK and synchronous: the logged-out event fires before the
        /// optional callback runs.
        /// </summary>
        public static void LogOut(Action callback = null)
        {
            FB.LogOut();
            Singleton<EventManager>.Instance.TriggerEvent("EventFacebookIsLoggedOut");
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Fills GameManager.FacebookName and FacebookId from the /me response. A missing field
        /// leaves its old value in place, yet the completion event still fires.
        /// </summary>
        public static void GetPlayerInfo()
        {
            FB.API("/me?fields=id,name", HttpMethod.GET, delegate (IGraphResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogWarning("[FACEBOOK][GET PLAYER INFO] " + result.Error);
                    Singleton<EventManager>.Instance.TriggerEvent("EventFecebookLoginError");
                    return;
                }

                string name;
                if (Utilities.TryGetValue(result.ResultDictionary, "name", out name))
                {
                    Singleton<GameManager>.Instance.FacebookName = name;
                }

                string id;
                if (Utilities.TryGetValue(result.ResultDictionary, "id", out id))
                {
                    Singleton<GameManager>.Instance.FacebookId = id;
                }

                Singleton<EventManager>.Instance.TriggerEvent("EventLoadFacebookInfoComplete");
            });
        }

        public static void GetPlayerPicture()
        {
            FB.API("/me" + pictureQuery, HttpMethod.GET, delegate (IGraphResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogWarning("[FACEBOOK] [GET PLAYER PICTURE]" + result.Error);
                    Singleton<EventManager>.Instance.TriggerEvent("EventFecebookLoginError");
                    return;
                }

                IDictionary data = result.ResultDictionary["data"] as IDictionary;
                // The value is read with an as-cast, so a non-string url counts as empty and takes
                // the logging branch.
                string photoUrl = data["url"] as string;

                if (string.IsNullOrEmpty(photoUrl))
                {
                    Debug.LogWarning("[FACEBOOK] [GET PLAYER PICTURE]: No Texture returned");
                }
                else
                {
                    // The profile-complete event fires before the picture arrives, so listeners
                    // cannot assume FacebookProfilePicture is set yet.
                    Singleton<GameManager>.Instance.StartCoroutine(FetchPlayerPicture(photoUrl));
                }

                Singleton<EventManager>.Instance.TriggerEvent("EventLoadFacebookProfileComplete");
            });
        }

        /// <summary>
        /// Yields until the request finishes, stores its texture on GameManager, and disposes the
        /// request only after the texture has been read.
        /// </summary>
        static IEnumerator FetchPlayerPicture(string url)
        {
            WWW www = new WWW(url);

            yield return www;

            Singleton<GameManager>.Instance.FacebookProfilePicture = www.texture;
            www.Dispose();
        }

        /// <summary>
        /// FirebaseWrapper turns this token into a Facebook credential. It needs a current access
        /// token, so callers check IsLoggedIn first, as SignInWithFacebookCredential does.
        /// </summary>
        public static string ClientToken()
        {
            return AccessToken.CurrentAccessToken.TokenString;
        }

        /// <summary>
        /// Returns an empty string instead of reading the access token when logged out.
        /// </summary>
        public static string UserId()
        {
            if (IsLoggedIn())
            {
                return AccessToken.CurrentAccessToken.UserId;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// On failure this only logs, leaving MyFriends unchanged and firing no friend event.
        /// </summary>
        public static void GetMyFriend()
        {
            FB.API("/me/friends", HttpMethod.GET, delegate (IGraphResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogWarning("[FACEBOOK] [GET MY FRIEND] " + result.Error);
                    return;
                }

                List<object> data;
                if (Utilities.TryGetValue(result.ResultDictionary, "data", out data))
                {
                    Singleton<GameManager>.Instance.StartCoroutine(StartLoadFriendInfoAndPicture(data));
                }
            });
        }

        /// <summary>
        /// Friends are loaded one at a time. Each iteration waits until its picture callback sets
        /// loaded, so MyFriends fills in response order and the completion event fires only after
        /// every entry is handled. The list is cleared first, so anyone reading it during the load
        /// sees a partial list.
        /// </summary>
        private static IEnumerator StartLoadFriendInfoAndPicture(List<object> data)
        {
            Singleton<GameManager>.Instance.MyFriends.Clear();
            foreach (object entry in data)
            {
                // Each entry is expected to be a string-keyed dictionary carrying id and name.
                Dictionary<string, object> friendData = (Dictionary<string, object>)entry;

                Friend friend = new Friend();

                friend.FacebookId = friendData["id"].ToString();
                friend.FacebookName = friendData["name"].ToString();

                bool loaded = false;

                LoadFriendPicture(friend.FacebookId, delegate (Texture2D pictureTexture, bool status)
                {
                    // A null texture leaves the friend without a picture, but the friend is still
                    // added below.
                    if (pictureTexture != null)
                    {
                        friend.FacebookProfilePicture = pictureTexture;
                    }
                    loaded = status;
                });

                // Every path in LoadFriendPicture passes true as the status, so the wait also ends
                // when the picture request fails.
                yield return new WaitUntil(() => loaded);

                Singleton<GameManager>.Instance.MyFriends.Add(friend);
            }

            Singleton<EventManager>.Instance.TriggerEvent("EventLoadFacebookFriendComplete");

            yield return null;
        }

        /// <summary>
        /// Errors and missing URLs reach the callback as (null, true), so a caller waiting on the
        /// status flag is released in those cases too, and a null texture marks the failure.
        /// </summary>
        public static void LoadFriendPicture(string facebookId, Action<Texture2D, bool> callback)
        {
            FB.API("/" + facebookId + pictureQuery, HttpMethod.GET, delegate (IGraphResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogWarning("[FACEBOOK][LOAD FRIEND PICTURE] ID " + facebookId + "/" + result.Error);
                    callback(null, true);
                    return;
                }

                IDictionary data = result.ResultDictionary["data"] as IDictionary;
                string url = data["url"] as string;

                if (string.IsNullOrEmpty(url))
                {
                    Debug.LogWarning("[FACEBOOK][LOAD FRIEND PICTURE] : No Texture returned ");
                    callback(null, true);
                    return;
                }

                Singleton<GameManager>.Instance.StartCoroutine(FetchFriendPicture(url, callback));
            });
        }

        /// <summary>
        /// Hands the finished texture to the callback before disposing the request.
        /// </summary>
        static IEnumerator FetchFriendPicture(string url, Action<Texture2D, bool> callback)
        {
            WWW www = new WWW(url);

            yield return www;

            callback(www.texture, true);
            www.Dispose();
        }
      
        public static void ShareLink(int star = 0, int score = 0)
        {
            string gameName = "Juice Dash";
            int level = Singleton<GameManager>.Instance.PlayingLevel;

            Uri link = new Uri("https://games-studio.example/juicedash/sharing/share.php");
            string title = "Checkout my score.";
            string caption = "I am on a roll! " + "I earned " + star + " stars" + " when completing" + " level " + level + " in " + gameName + ".";
            Uri picture = new Uri("https://games-studio.example/juicedash/sharing/share.jpg");

            FB.ShareLink(link, title, caption, picture, delegate (IShareResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogWarning("[FACEBOOK][SHARE] " + result.Error);
                    return;
                }
            });
        }

        /// <summary>
        /// Sends a mobile app invite with a fixed link and picture; errors are only logged.
        /// </summary>
        public static void AppInvite()
        {
            Uri link = new Uri("https://games-studio.example/juicedash/sharing/invite.php");
            Uri picture = new Uri("https://games-studio.example/juicedash/sharing/share.jpg");

            FB.Mobile.AppInvite(link, picture, delegate (IAppInviteResult result)
             {
                 if (!string.IsNullOrEmpty(result.Error))
                 {
                     Debug.LogWarning("[FACEBOOK][INVITE] " + result.Error);
                     return;
                 }
             });
        }

        /// <summary>
        /// The RequestType name goes into the request's data field, which GetAppRequest parses back
        /// with Enum.TryParse to tell life asks from life gifts. Any type other than ASKFOR or
        /// SENDLIFE is sent with an empty message and title.
        /// </summary>
        public static void AppRequest(RequestType type, List<string> to = null)
        {
            string message = string.Empty;
            List<object> filters = null;
            string data = type.ToString();
            string title = string.Empty;

            if (type == RequestType.ASKFOR)
            {
                message = Singleton<GameManager>.Instance.FacebookName + " has asked you to send them a free life.";
                title = "Ask for life";
            }
            else if (type == RequestType.SENDLIFE)
            {
                message = Singleton<GameManager>.Instance.FacebookName + " has sent you a free life.";
                title = "Send life";
            }

            FB.AppRequest(message, to, filters, null, null, data, title, delegate (IAppRequestResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogWarning("[FACEBOOK][REQUEST] " + result.Error);
                    return;
                }
            });
        }

        /// <summary>
        /// Returns without firing any event when logged out. The silent flag only chooses between
        /// the plain completion event and the UiUpdate one. MyRequests is cleared only when the
        /// response holds a data list, so a response without one keeps the previous list.
        /// </summary>
        public static void GetAppRequest(bool silent)
        {
            if (!FB.IsLoggedIn)
            {
                return;
            }

            FB.API("/me/apprequests", HttpMethod.GET, delegate (IGraphResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogWarning("[FACEBOOK][GET REQUEST] " + result.Error);
                    Singleton<EventManager>.Instance.TriggerEvent("EventFecebookLoginError");
                    return;
                }

                List<object> results;

                if (Utilities.TryGetValue(result.ResultDictionary, "data", out results))
                {
                    Singleton<GameManager>.Instance.MyRequests.Clear();

                    foreach (object entry in results)
                    {
                        Dictionary<string, object> requestData = (Dictionary<string, object>)entry;

                        Request request = new Request();

                        request.RequestId = requestData["id"].ToString();
                        // A request whose data is missing or is not a RequestType name, for
                        // example one sent by another client, is skipped.
                        object data;
                        RequestType requestType;
                        if (!requestData.TryGetValue("data", out data) || data == null || !Enum.TryParse(data.ToString(), out requestType))
                        {
                            continue;
                        }
                        request.Type = requestType;

                        // The from entry must be a dictionary holding the sender's name and id.
                        Dictionary<string, object> fromDictionary = (Dictionary<string, object>)requestData["from"];

                        request.FromName = fromDictionary["name"].ToString();
                        request.FromId = fromDictionary["id"].ToString();

                        Singleton<GameManager>.Instance.MyRequests.Add(request);
                    }
                }

                if (silent)
                {
                    Singleton<EventManager>.Instance.TriggerEvent("EventLoadFacebookAppRequestComplete");
                }
                else
                {
                    Singleton<EventManager>.Instance.TriggerEvent("EventLoadFacebookAppRequestCompleteUiUpdate");
                }
            });
        }

        /// <summary>
        /// The request id itself serves as the Graph path, so DELETE removes that request object.
        /// Errors are only logged, and MyRequests is left as it is.
        /// </summary>
        public static void DeleteAppRequest(string requestId)
        {
            FB.API(requestId, HttpMethod.DELETE, delegate (IGraphResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogWarning("[FACEBOOK][DELETE REQUEST]  " + result.Error);
                    return;
                }
            });
        }

    }
}
