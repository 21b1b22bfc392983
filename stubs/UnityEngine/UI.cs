// Stand-in for the Unity engine's UnityEngine.Events (UnityEvent, UnityAction) and UnityEngine.UI
// (Selectable, Button, Toggle, Slider, Image, RawImage, Text) (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> calls = new List<Delegate>();
        // Instantiate copies an event without its AddListener calls (they are runtime-only, as in Unity).
        internal UnityEventBase CloneEmpty()
        {
            var c = (UnityEventBase)MemberwiseClone();
            c.calls = new List<Delegate>();
            return c;
        }
        internal void Fire(Action<Delegate> call)
        {
            // As in the engine, a listener whose target is a destroyed object is skipped.
            foreach (var d in calls.ToArray())
                if (!(d.Target is Object o) || o != null) call(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() => Fire(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        /// <summary>
        /// Unlike Unity's UnityEvent&lt;T0&gt;, this stub has no RemoveListener.
        /// </summary>
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) => Fire(d => ((UnityAction<T0>)d)(arg0));
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        Graphic target;
        // Unset in code-built objects: the Graphic on the same object, as the editor would set it.
        public Graphic targetGraphic { get { return target != null ? target : GetComponent<Graphic>(); } set { target = value; } }
        public Image image { get { return targetGraphic as Image; } set { target = value; } }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn
        {
            get { return on; }
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        float val;
        public float value
        {
            get { return val; }
            set
            {
                // This stub clamps to a fixed 0 to 1. Unity's Slider clamps to its minValue and
                // maxValue, which only default to that range, and it also rounds when wholeNumbers
                // is set.
                float v = Mathf.Clamp01(value);
                if (v == val) return;
                val = v; onValueChanged.Invoke(v);
            }
        }
    }
}
