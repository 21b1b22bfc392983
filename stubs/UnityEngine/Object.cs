// Stand-in for the Unity engine's object model: Object (fake null, Destroy, Instantiate), GameObject,
// Component, Behaviour and the inspector attributes (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        internal int instanceId = nextId++;
        internal bool destroyed;
        string objectName = "";

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) { objectName = value ?? ""; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null), bn = ReferenceEquals(b, null);
            if (an && bn) return true;
            if (bn) return a.destroyed;
            if (an) return b.destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && destroyed);
        public override int GetHashCode() => instanceId;
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => World.Destroy(obj);
        public static void DontDestroyOnLoad(Object target) => World.DontDestroyOnLoad(target);

        public static Object Instantiate(Object original) => World.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => World.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => World.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => World.Instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => World.Instantiate(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)World.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)World.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)World.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)World.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)World.Instantiate(original, parent, true, position, rotation);

        // Copy of a plain asset (sprite, texture, clip...).
        internal virtual Object CloneAsset()
        {
            var c = (Object)MemberwiseClone();
            c.instanceId = nextId++;
            c.destroyed = false;
            return c;
        }

    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool activeSelfValue = true;
        internal bool isAsset;
        internal bool dontDestroy;
        string goName;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            goName = name ?? "";
            Type trType = typeof(Transform);
            if (components != null)
                foreach (var t in components) if (t != null && typeof(Transform).IsAssignableFrom(t)) trType = t;
            World.AttachTransform(this, trType);
            World.Register(this);
            if (components != null)
                foreach (var t in components)
                    if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        // Shell used by Instantiate: transform only, registered later.
        internal GameObject(string name, Type transformType, bool shell)
        {
            goName = name ?? "";
            World.AttachTransform(this, transformType);
        }

        internal override string GetName() => goName;
        internal override void SetName(string value) { goName = value ?? ""; }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && !isAsset && InHierarchyActive();
        internal bool InHierarchyActive()
        {
            for (Transform t = tr; t != null; t = t.parentTr)
                if (!t.gameObject.activeSelfValue) return false;
            return true;
        }
        /// <summary>
        /// Every object reports the active scene here, while Unity gives the scene the object
        /// actually belongs to, such as the DontDestroyOnLoad scene for kept objects.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            World.ActiveChanged(this, was);
        }


        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => World.AddComponent(this, type);

        public T GetComponent<T>()
        {
            foreach (var c in components) if (!c.destroyed && c is T t) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public static GameObject Find(string name) => World.Find(name);
        public static GameObject FindGameObjectWithTag(string tag) => World.FindWithTag(tag);
    }

    public class Component : Object
    {
        internal GameObject go;
        internal override string GetName() => go != null ? go.name : "";
        internal override void SetName(string value) { if (go != null) go.name = value; }
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledValue = true;
        /// <summary>
        /// The setter only stores the flag; in Unity, switching enabled on an active MonoBehaviour
        /// also calls its OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } }
}
