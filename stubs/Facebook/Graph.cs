// Stand-in for Facebook's servers behind the Facebook SDK (Graph API, app requests, login):
// a small social graph kept in the JSON file <UnityEngine.Host.SocialPath>/facebook.json,
// apart from the device's data. The file is read on each call and written on each change.
//
// Schema (every member optional; a missing file is an empty graph):
// {
//   "accounts": { "<accountId>": { "name": "Ann", "friends": ["<accountId>", ...] } },
//   "devices":  { "<deviceId>": "<accountId>" },   // the account a login on this device signs in
//   "sessions": { "<deviceId>": "<accountId>" },   // who is logged in on a device (login adds, LogOut removes)
//   "requests": [ { "id": "1", "from": "<accountId>", "to": "<accountId>",
//                   "data": "SENDLIFE", "message": "...", "title": "..." } ]
// }
// Friendship is mutual: A and B are friends when either lists the other.
// <deviceId> is UnityEngine.Host.DeviceId.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Facebook.Unity
{
    internal class GraphAccount
    {
        public string name;
        public List<string> friends = new List<string>();
    }

    internal class GraphRequest
    {
        public string id, from, to, data, message, title;
    }

    internal class Graph
    {
        public Dictionary<string, GraphAccount> accounts = new Dictionary<string, GraphAccount>();
        public Dictionary<string, string> devices = new Dictionary<string, string>();
        public Dictionary<string, string> sessions = new Dictionary<string, string>();
        public List<GraphRequest> requests = new List<GraphRequest>();

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        static string FilePath { get { return Path.Combine(UnityEngine.Host.SocialPath, "facebook.json"); } }

        public static Graph Load()
        {
            Graph g = File.Exists(FilePath) ? JsonSerializer.Deserialize<Graph>(File.ReadAllText(FilePath), Options) : null;
            g = g ?? new Graph();
            g.accounts = g.accounts ?? new Dictionary<string, GraphAccount>();
            g.devices = g.devices ?? new Dictionary<string, string>();
            g.sessions = g.sessions ?? new Dictionary<string, string>();
            g.requests = g.requests ?? new List<GraphRequest>();
            return g;
        }

        public void Save()
        {
            Directory.CreateDirectory(UnityEngine.Host.SocialPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, Options));
        }

        public string NameOf(string id)
        {
            GraphAccount a;
            return accounts.TryGetValue(id, out a) && a != null && a.name != null ? a.name : id;
        }

        public List<string> FriendsOf(string id)
        {
            List<string> result = new List<string>();
            GraphAccount me;
            accounts.TryGetValue(id, out me);
            foreach (KeyValuePair<string, GraphAccount> a in accounts)
            {
                if (a.Key == id || a.Value == null) continue;
                bool mine = me != null && me.friends != null && me.friends.Contains(a.Key);
                bool theirs = a.Value.friends != null && a.Value.friends.Contains(id);
                if (mine || theirs) result.Add(a.Key);
            }
            return result;
        }

        public string NextRequestId()
        {
            long max = 0;
            foreach (GraphRequest r in requests)
            {
                long n;
                if (long.TryParse(r.id, out n) && n > max) max = n;
            }
            return (max + 1).ToString();
        }
    }
}
