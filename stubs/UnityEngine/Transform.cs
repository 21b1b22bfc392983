// Stand-in for the Unity engine's Transform and RectTransform: hierarchy, sibling order and TRS maths
// (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTr;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        internal Vector3 localPos = Vector3.zero;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 position
        {
            get { return parentTr == null ? localPos : parentTr.TransformPoint(localPos); }
            set { localPos = parentTr == null ? value : parentTr.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentTr == null ? localRot : parentTr.rotation * localRot; }
            set { localRot = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale => parentTr == null ? localScl : Vector3.Scale(parentTr.lossyScale, localScl);
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Transform parent { get { return parentTr; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.parentTr != null) t = t.parentTr; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        public int GetSiblingIndex()
        {
            if (parentTr != null) return parentTr.children.IndexOf(this);
            return World.RootIndex(this);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentTr) if (t == p) return true;
            return false;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTr)) return;
            if (p != null && p.IsChildOf(this)) return;
            bool wasActive = go.activeInHierarchy;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            if (parentTr != null) parentTr.children.Remove(this);
            parentTr = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScl = p == null ? ws : Div(ws, p.lossyScale);
            }
            World.ActiveChanged(go, wasActive);
        }

        // Local space of this transform -> its parent's space.
        internal Vector3 LocalToParent(Vector3 p) => localPos + localRot * Vector3.Scale(localScl, p);
        // Parent's space -> local space; a zero scale component maps to 0.
        internal Vector3 ParentToLocal(Vector3 p) => Div(Quaternion.Inverse(localRot) * (p - localPos), localScl);
        static float D(float a, float b) => b == 0f ? 0f : a / b;
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(D(a.x, b.x), D(a.y, b.y), D(a.z, b.z));

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 r = LocalToParent(p);
            return parentTr == null ? r : parentTr.TransformPoint(r);
        }
        public Vector3 InverseTransformPoint(Vector3 p) => ParentToLocal(parentTr == null ? p : parentTr.InverseTransformPoint(p));

        public void Rotate(float x, float y, float z) { localRot = localRot * Quaternion.Euler(new Vector3(x, y, z)); }

        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in cur.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public IEnumerator GetEnumerator() => new ChildEnumerator(this);
        sealed class ChildEnumerator : IEnumerator
        {
            readonly Transform t; int i = -1;
            public ChildEnumerator(Transform t) { this.t = t; }
            public object Current => t.GetChild(i);
            public bool MoveNext() => ++i < t.childCount;
            public void Reset() { i = -1; }
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Unlike Unity, anchoredPosition here is just the local x and y, with no anchors. In Unity
        /// it is measured from the anchors' reference point, so the two agree only when that point
        /// sits at the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPos.x, localPos.y); }
            set { localPos = new Vector3(value.x, value.y, localPos.z); }
        }
        /// <summary>
        /// The size here is sizeDelta alone. In Unity, sizeDelta is added to the span between the
        /// anchors, so this matches Unity only when the anchors meet at one point.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
