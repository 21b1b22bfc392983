// Stand-in for the Unity engine's MonoBehaviour, coroutines and yield instructions
// (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!Host.IsMainThread) throw new UnityException("StartCoroutine can only be called from the main thread.");
            if (destroyed || go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            World.StartCoroutine(co);
            return co;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var r = World.CallMessage(this, methodName, value == null ? null : new[] { value }) as IEnumerator;
            return r != null ? StartCoroutine(r) : null;
        }
        public void StopCoroutine(Coroutine c) { if (c != null && c.owner == this) World.StopCoroutine(c); }
        public void StopCoroutine(IEnumerator routine) => World.StopCoroutines(this, routine);
        public void StopCoroutine(string methodName) => World.StopCoroutinesNamed(this, methodName);

        public void Invoke(string methodName, float time) => World.AddInvoke(this, methodName, time, -1f);
        public void CancelInvoke() => World.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => World.CancelInvoke(this, methodName);
        public bool IsInvoking() => World.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => World.IsInvoking(this, methodName);

    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal int waitKind;           // 0 none, 1 next frame, 2 seconds, 3 end of frame, 4 child, 5 async op
        internal int yieldFrame;
        internal double until;
        internal Coroutine child;
        internal AsyncOperation op;
        internal Coroutine parent;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double end;
        public WaitForSecondsRealtime(float time) { end = World.time + time; }
        public override bool keepWaiting => World.time < end - 1e-6;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    // Downloads are not made: the request is done one frame after it was created and its texture is blank.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly int frame;
        Texture2D tex;
        public WWW(string url) { this.url = url; frame = World.frame; }
        public string url { get; }
        public bool isDone => World.frame > frame;
        public float progress => isDone ? 1f : 0f;
        public string error => null;
        public string text => "";
        public byte[] bytes => new byte[0];
        public Texture2D texture => tex ?? (tex = new Texture2D(2, 2));
        public override bool keepWaiting => !isDone;
        public void Dispose() { }
    }
}
