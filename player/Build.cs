// Part of the stand-in for the engine's player: small builders for the objects the player puts in
// scenes and prefabs. The art is not here: every sprite is a blank placeholder of a given size,
// every sound a silent clip.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EnginePlayer
{
    /// <summary>
    /// A button's wired call as a scene or prefab stores it: target component, method name and an
    /// optional int argument. The target is a reference inside the object's hierarchy, so an
    /// instantiated copy calls its own copy of the target.
    /// </summary>
    public sealed class ClickCall : MonoBehaviour
    {
        public Component Target;
        public string Method;
        public bool HasArgument;
        public int Argument;

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(Run);
        }

        void Run()
        {
            try
            {
                if (HasArgument) Target.GetType().GetMethod(Method, new[] { typeof(int) }).Invoke(Target, new object[] { Argument });
                else Target.GetType().GetMethod(Method, Type.EmptyTypes).Invoke(Target, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    static class B
    {
        /// <summary>A blank sprite of the given size in pixels, at 10 pixels a unit (a board cell is 1.16).</summary>
        public static Sprite Sprite(int width = 12, int height = 12)
        {
            return UnityEngine.Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 10f);
        }

        public static Sprite[] Sprites(int count)
        {
            Sprite[] sprites = new Sprite[count];
            for (int i = 0; i < count; i++) sprites[i] = Sprite();
            return sprites;
        }

        public static List<Sprite> SpriteList(int count)
        {
            return new List<Sprite>(Sprites(count));
        }

        public static AudioClip Clip(string name)
        {
            return AudioClip.Create(name, 4410, 1, 44100, false);
        }

        /// <summary>A plain object, under parent when one is given.</summary>
        public static GameObject Go(string name, GameObject parent = null)
        {
            GameObject go = new GameObject(name);
            if (parent) go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>A UI object (with a RectTransform), under parent when one is given.</summary>
        public static GameObject Ui(string name, GameObject parent = null)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            if (parent) go.transform.SetParent(parent.transform, false);
            return go;
        }

        public static GameObject Inactive(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        public static T Add<T>(string name, GameObject parent) where T : Component
        {
            return Go(name, parent).AddComponent<T>();
        }

        public static T AddUi<T>(string name, GameObject parent) where T : Component
        {
            return Ui(name, parent).AddComponent<T>();
        }

        public static TextMeshProUGUI Tmp(string name, GameObject parent, string text = "")
        {
            TextMeshProUGUI t = AddUi<TextMeshProUGUI>(name, parent);
            t.SetText(text);
            return t;
        }

        public static SpriteRenderer Renderer(string name, GameObject parent, Sprite sprite = null)
        {
            SpriteRenderer r = Add<SpriteRenderer>(name, parent);
            r.sprite = sprite;
            return r;
        }

        /// <summary>A button whose click calls target.method() or target.method(argument).</summary>
        public static Button Btn(string name, GameObject parent, Component target, string method, int? argument = null)
        {
            return BtnOn(Ui(name, parent), target, method, argument);
        }

        /// <summary>A button on an existing object.</summary>
        public static Button BtnOn(GameObject go, Component target, string method, int? argument = null)
        {
            if (target.GetType().GetMethod(method, argument.HasValue ? new[] { typeof(int) } : Type.EmptyTypes) == null)
            {
                throw new ArgumentException(target.GetType().Name + " has no " + method);
            }
            Image image = go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            button.image = image;
            ClickCall click = go.AddComponent<ClickCall>();
            click.Target = target;
            click.Method = method;
            click.HasArgument = argument.HasValue;
            click.Argument = argument ?? 0;
            return button;
        }

        /// <summary>
        /// Fills every public field of c that is null and holds a transform, object, animator,
        /// renderer, text, slider or particle system with a new child named after the field (for
        /// the customers and effects, whose fields are parts of their own object).
        /// </summary>
        public static void Parts(Component c)
        {
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.GetValue(c) as UnityEngine.Object != null) continue;
                Type t = f.FieldType;
                object value = null;
                if (t == typeof(GameObject)) value = Go(f.Name, c.gameObject);
                else if (t == typeof(Transform)) value = Go(f.Name, c.gameObject).transform;
                else if (t == typeof(RectTransform)) value = Ui(f.Name, c.gameObject).GetComponent<RectTransform>();
                else if (t == typeof(TextMeshProUGUI) || t == typeof(Slider)) value = Ui(f.Name, c.gameObject).AddComponent(t);
                else if (t == typeof(Animator) || t == typeof(SpriteRenderer) || t == typeof(TextMeshPro) || t == typeof(ParticleSystem)) value = Go(f.Name, c.gameObject).AddComponent(t);
                if (value != null) f.SetValue(c, value);
            }
        }
    }
}
