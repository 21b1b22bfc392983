// Stand-in for the Unity engine's Instantiate copy (engine not available here): clones a GameObject
// hierarchy with all its components, copying fields and remapping references into the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        // Creates the clone's GameObjects and components (fields not yet copied); map: original -> clone.
        internal static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<GameObject> order)
        {
            var g = new GameObject(src.name, src.tr.GetType(), true);
            g.tag = src.tag; g.layer = src.layer; g.activeSelfValue = src.activeSelfValue;
            map[src] = g; map[src.tr] = g.tr;
            order.Add(g);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                g.components.Add(n);
                map[c] = n;
            }
            foreach (var ch in src.tr.children)
            {
                if (ch.go.destroyed) continue;
                var cg = CloneTree(ch.go, map, order);
                cg.tr.parentTr = g.tr;
                g.tr.children.Add(cg.tr);
            }
            return g;
        }

        internal static void CopyAll(Dictionary<object, object> map)
        {
            foreach (var kv in new List<KeyValuePair<object, object>>(map))
            {
                if (kv.Key is Component src)
                {
                    var dst = (Component)kv.Value;
                    if (src is Behaviour sb) ((Behaviour)dst).enabledValue = sb.enabledValue;
                    CopyFields(src, dst, src.GetType(), typeof(Component), map, 0);
                }
            }
        }

        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        static List<FieldInfo> Fields(Type type, Type stop)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var l)) return l;
                l = new List<FieldInfo>();
                for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly) l.Add(f);
                fieldCache[type] = l;
                return l;
            }
        }

        static void CopyFields(object src, object dst, Type type, Type stop, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(type, stop))
            {
                object v = f.GetValue(src);
                if (v == null) { f.SetValue(dst, null); continue; }
                Type vt = v.GetType();
                if (IsPlainReference(vt) && !(v is Object))
                {
                    // A value Unity would not serialize keeps the clone's own initial value when it has one.
                    object own = f.GetValue(dst);
                    if (own != null) continue;
                    f.SetValue(dst, v);
                    continue;
                }
                f.SetValue(dst, Copy(v, map, depth));
            }
        }

        static bool IsPlainReference(Type t)
        {
            if (t.IsValueType || t == typeof(string) || t.IsArray) return false;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            if (IsSerializableClass(t)) return false;
            return true;
        }

        static bool IsSerializableClass(Type t) =>
            t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));

        internal static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            // Delegates are carried over here and pointed at the clone when their target was
            // cloned. Unity does not serialize delegates, so a clone made there keeps only what
            // its own initializer sets.
            if (v is Delegate d) return Remap(d, map);
            if (v is Events.UnityEventBase ev) return ev.CloneEmpty();
            if (depth > 8) return v;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(Copy(arr.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(Copy(e, map, depth + 1));
                return nl;
            }
            if (IsSerializableClass(t))
            {
                object n;
                try { n = Activator.CreateInstance(t, true); } catch { n = RuntimeHelpers.GetUninitializedObject(t); }
                CopyFields(v, n, t, typeof(object), map, depth + 1);
                return n;
            }
            return v;
        }

        internal static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            if (d == null) return null;
            var list = d.GetInvocationList();
            if (list.Length > 1)
            {
                Delegate r = null;
                foreach (var x in list) r = Delegate.Combine(r, Remap(x, map));
                return r;
            }
            if (d.Target is Object o && map.TryGetValue(o, out var m))
                return Delegate.CreateDelegate(d.GetType(), m, d.Method);
            return d;
        }
    }
}
