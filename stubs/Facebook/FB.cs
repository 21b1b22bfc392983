// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): FB, FB.Mobile, AccessToken,
// result interfaces, delegates, HttpMethod and Utilities.TryGetValue, with only the members the
// game calls. Answers come from the social graph file (Graph.cs) and always arrive on a later
// frame through UnityEngine.Host.Post. Results hold MiniJSON-typed values
// (Dictionary<string,object>, List<object>, string, long, bool).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }
    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppInviteResult : IResult { }
    public interface IAppRequestResult : IResult { }

    internal class Result : ILoginResult, IGraphResult, IShareResult, IAppInviteResult, IAppRequestResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        /// <summary>Null while logged out.</summary>
        public static AccessToken CurrentAccessToken { get { return FB.token; } }
    }

    public static class Utilities
    {
        /// <summary>True only when the key exists and its value is a T.</summary>
        public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value)
        {
            object o;
            if (dictionary != null && dictionary.TryGetValue(key, out o) && o is T)
            {
                value = (T)o;
                return true;
            }
            value = default(T);
            return false;
        }
    }

    public static class FB
    {
        static bool initialized, initPending;
        static string account;               // logged-in account id; null when logged out
        internal static AccessToken token;

        static FB()
        {
            Host.Resetting += delegate
            {
                initialized = initPending = false;
                account = null;
                token = null;
            };
        }

        public static bool IsInitialized { get { return initialized; } }
        public static bool IsLoggedIn { get { return account != null; } }

        static void SignIn(string id)
        {
            account = id;
            token = new AccessToken("fbtoken-" + id + "-" + Host.DeviceId, id);
        }

        /// <summary>For the Firebase stand-in: the account a token belongs to, if it is the current one.</summary>
        internal static string AccountForToken(string tokenString)
        {
            return token != null && tokenString == token.TokenString ? account : null;
        }

        /// <summary>
        /// onHideUnity and authResponse are ignored, so onHideUnity is never called, whereas the
        /// SDK calls it when its dialogs cover the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            if (initialized || initPending)
            {
                Host.Write("[FB] FB.Init() has already been called. You only need to call this once and only once.");
                return;
            }
            initPending = true;
            // Answers two frames on, as the SDK takes its time: listeners made on the calling
            // frame have run their Start by then.
            Host.Post(delegate { Host.Post(delegate
            {
                initPending = false;
                initialized = true;
                string id;
                if (Graph.Load().sessions.TryGetValue(Host.DeviceId, out id) && id != null) SignIn(id);
                if (onInitComplete != null) onInitComplete();
            }); });
        }

        public static void ActivateApp()
        {
            // Only logged; the SDK reports an app activation event to Facebook.
            Host.Write("[FB] ActivateApp");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // The permissions are ignored and no login dialog is shown: the account comes from the
            // graph file's devices map for this device.
            Host.Post(delegate
            {
                Result r = new Result();
                Graph g = Graph.Load();
                string id;
                if (g.devices.TryGetValue(Host.DeviceId, out id) && id != null)
                {
                    g.sessions[Host.DeviceId] = id;
                    g.Save();
                    SignIn(id);
                    r.ResultDictionary["user_id"] = id;
                    r.ResultDictionary["access_token"] = token.TokenString;
                }
                else
                {
                    r.Error = "no account";
                }
                if (callback != null) callback(r);
            });
        }

        public static void LogOut()
        {
            account = null;
            token = null;
            Graph g = Graph.Load();
            if (g.sessions.Remove(Host.DeviceId)) g.Save();
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Host.Post(delegate
            {
                Result r = Answer(query, method);
                if (callback != null) callback(r);
            });
        }

        static Result Answer(string query, HttpMethod method)
        {
            Result r = new Result();
            IDictionary<string, object> d = r.ResultDictionary;
            if (account == null)
            {
                r.Error = "not logged in";
                return r;
            }
            Graph g = Graph.Load();
            // Everything after '?' is dropped, so fields, limit and other parameters change
            // nothing, unlike the Graph API.
            string path = query.Split('?')[0].Trim('/');
            string[] parts = path.Split('/');
            string id = parts[0] == "me" ? account : parts[0];

            if (method == HttpMethod.DELETE)
            {
                if (g.requests.RemoveAll(q => q.id == path && q.to == account) == 0)
                {
                    r.Error = "unknown request " + path;
                }
                else
                {
                    g.Save();
                    d["success"] = true;
                }
                return r;
            }
            // Only GET of an account in the graph and DELETE of a request are answered; POST fails
            // here and formData is never read, while the Graph API accepts POST.
            if (method != HttpMethod.GET || (id != account && !g.accounts.ContainsKey(id)))
            {
                r.Error = "unsupported query " + method + " " + query;
                return r;
            }

            if (parts.Length == 1)
            {
                d["id"] = id;
                d["name"] = g.NameOf(id);
            }
            else if (parts.Length == 2 && parts[1] == "picture")
            {
                d["data"] = new Dictionary<string, object>
                {
                    { "url", "file://" + Path.Combine(Host.SocialPath, "pictures", id + ".png") },
                    { "is_silhouette", false }
                };
            }
            else if (parts.Length == 2 && parts[1] == "friends")
            {
                List<object> list = new List<object>();
                // All graph friends are listed without paging; the Graph API lists only friends
                // who also use the app.
                foreach (string f in g.FriendsOf(id))
                {
                    list.Add(new Dictionary<string, object> { { "id", f }, { "name", g.NameOf(f) } });
                }
                d["data"] = list;
            }
            else if (parts.Length == 2 && parts[1] == "apprequests")
            {
                List<object> list = new List<object>();
                foreach (GraphRequest q in g.requests.Where(q => q.to == id))
                {
                    Dictionary<string, object> item = new Dictionary<string, object>
                    {
                        { "id", q.id },
                        { "from", new Dictionary<string, object> { { "id", q.from }, { "name", g.NameOf(q.from) } } },
                        { "message", q.message ?? "" }
                    };
                    if (q.data != null) item["data"] = q.data;
                    list.Add(item);
                }
                d["data"] = list;
            }
            else
            {
                r.Error = "unsupported query " + query;
            }
            return r;
        }

        /// <summary>
        /// Adds one request per recipient. With no "to" list the SDK shows a friend picker; here
        /// every friend is picked.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            List<string> recipients = to == null ? null : to.ToList();
            List<string> excluded = excludeIds == null ? new List<string>() : excludeIds.ToList();
            Host.Post(delegate
            {
                Result r = new Result();
                if (account == null)
                {
                    r.Error = "not logged in";
                }
                else
                {
                    Graph g = Graph.Load();
                    List<string> ids = (recipients ?? g.FriendsOf(account)).Where(x => !excluded.Contains(x)).ToList();
                    if (maxRecipients.HasValue) ids = ids.Take(maxRecipients.Value).ToList();
                    if (ids.Count == 0)
                    {
                        r.Error = "no recipients";
                    }
                    else
                    {
                        List<object> sentTo = new List<object>();
                        foreach (string x in ids)
                        {
                            GraphRequest q = new GraphRequest { id = g.NextRequestId(), from = account, to = x, data = data, message = message, title = title };
                            if (!r.ResultDictionary.ContainsKey("request")) r.ResultDictionary["request"] = q.id;
                            g.requests.Add(q);
                            sentTo.Add(x);
                        }
                        g.Save();
                        r.ResultDictionary["to"] = sentTo;
                    }
                }
                if (callback != null) callback(r);
            });
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "",
            Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            // No share dialog: photoURL is ignored and the callback always gets a result with no
            // Error, as if the user shared, while the SDK lets the user cancel.
            Host.Write("[FB] ShareLink " + contentURL + " \"" + contentTitle + "\" \"" + contentDescription + "\"");
            Host.Post(delegate { if (callback != null) callback(new Result()); });
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string text = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
            // Only logged; the SDK sends the event to Facebook.
            Host.Write("[FB] LogAppEvent " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "") + " {" + text + "}");
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                // No invite dialog: previewImageUrl is ignored and the callback always gets a
                // result with no Error.
                Host.Write("[FB] AppInvite " + appLinkUrl);
                Host.Post(delegate { if (callback != null) callback(new Result()); });
            }
        }
    }
}
