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
        public void Invoke(string methodName, float time) => World.AddInvoke(this, methodName, time);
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

    // Downloads are not made: the request is done one frame after it was created and its texture is blank.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly int frame;
        Texture2D tex;
        public WWW(string url) { frame = World.frame; }
        public bool isDone => World.frame > frame;
        public Texture2D texture => tex ?? (tex = new Texture2D(2, 2));
        public override bool keepWaiting => !isDone;
        public void Dispose() { }
    }
}
