// Stand-in for the Unity engine's RemoteSettings and the remote settings server (neither available
// here): the server's values are a flat object of key -> whole number in the JSON file
// <Host.SocialPath>/remote.json; a missing file or key gives the caller's default. As the engine does
// once its fetch at start-up completes, Updated is raised once, on a later frame after the game
// subscribes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();
        static UpdatedEventHandler updated;
        static bool fetching;
        static Dictionary<string, object> values = new Dictionary<string, object>();

        static RemoteSettings()
        {
            Host.Resetting += delegate { updated = null; fetching = false; values = new Dictionary<string, object>(); };
        }

        public static event UpdatedEventHandler Updated
        {
            add
            {
                updated += value;
                if (!fetching) { fetching = true; Host.Post(Fetch); }
            }
            remove { updated -= value; }
        }

        static void Fetch()
        {
            string path = Path.Combine(Host.SocialPath, "remote.json");
            values = (File.Exists(path) ? MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null) ?? values;
            updated?.Invoke();
        }

        public static int GetInt(string key, int defaultValue)
        {
            object value;
            return values.TryGetValue(key, out value) ? Convert.ToInt32(value) : defaultValue;
        }
    }
}
