// Stand-in for Dark Tonic's Pool Boss (DarkTonic.PoolBoss; library not available here): spawns pooled clones
// of prefabs the player registers (RegisterItem is host-side, not the library's API), reuses despawned ones.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.PoolBoss
{
    public static class PoolBoss
    {
        sealed class Pool { public string name; public Transform prefab; public readonly List<Transform> free = new List<Transform>(); }

        static readonly Dictionary<string, Pool> byName = new Dictionary<string, Pool>();
        static readonly Dictionary<Transform, Pool> byPrefab = new Dictionary<Transform, Pool>();
        static readonly Dictionary<Transform, Pool> owner = new Dictionary<Transform, Pool>();
        static GameObject holder;

        static PoolBoss()
        {
            Host.Resetting += () => { byName.Clear(); byPrefab.Clear(); owner.Clear(); holder = null; };
        }

        public static void RegisterItem(string itemName, Transform prefab)
        {
            var p = new Pool { name = itemName, prefab = prefab };
            byName[itemName] = p;
            byPrefab[prefab] = p;
        }

        static Transform Holder()
        {
            if (holder == null)
            {
                holder = new GameObject("PoolBoss");
                Object.DontDestroyOnLoad(holder);
            }
            return holder.transform;
        }

        public static Transform Spawn(string itemName, Vector3 position, Quaternion rotation, Transform parentTransform)
        {
            if (itemName == null || !byName.TryGetValue(itemName, out Pool p))
            {
                Host.Write("PoolBoss: no item named '" + itemName + "' in the pool; nothing spawned.");
                return null;
            }
            return SpawnFrom(p, position, rotation, parentTransform);
        }

        public static Transform Spawn(Transform transToSpawn, Vector3 position, Quaternion rotation, Transform parentTransform)
        {
            if (transToSpawn == null) { Host.Write("PoolBoss: no prefab given; nothing spawned."); return null; }
            if (!byPrefab.TryGetValue(transToSpawn, out Pool p))
            {
                p = new Pool { name = transToSpawn.name, prefab = transToSpawn };
                byPrefab[transToSpawn] = p;
            }
            return SpawnFrom(p, position, rotation, parentTransform);
        }

        public static Transform SpawnInPool(string itemName, Vector3 position, Quaternion rotation) =>
            Spawn(itemName, position, rotation, Holder());

        static Transform SpawnFrom(Pool p, Vector3 position, Quaternion rotation, Transform parent)
        {
            p.free.RemoveAll(t => t == null);
            Transform inst;
            if (p.free.Count > 0)
            {
                inst = p.free[0];
                p.free.RemoveAt(0);
                inst.position = position;
                inst.rotation = rotation;
                inst.SetParent(parent);
                inst.gameObject.SetActive(true);
            }
            else
            {
                // With no free clone a new one is always made: there is no preload quantity or
                // per-item hard limit as in Pool Boss.
                if (p.prefab == null) { Host.Write("PoolBoss: the prefab of '" + p.name + "' is gone; nothing spawned."); return null; }
                var go = (GameObject)Object.Instantiate(p.prefab.gameObject, position, rotation, parent);
                go.name = p.name;
                inst = go.transform;
                owner[inst] = p;
                go.SetActive(true);
            }
            return inst;
        }

        public static void Despawn(Transform transToDespawn)
        {
            if (transToDespawn == null) return;
            transToDespawn.gameObject.SetActive(false);
            transToDespawn.SetParent(Holder());
            if (owner.TryGetValue(transToDespawn, out Pool p))
            {
                if (!p.free.Contains(transToDespawn)) p.free.Add(transToDespawn);
            }
            else Host.Write("PoolBoss: '" + transToDespawn.name + "' is not a pooled item; deactivated only.");
        }
    }
}
