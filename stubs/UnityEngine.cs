// Stand-in for the Unity engine: objects, components, behaviours with their messages and coroutines, and a frame driver.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        bool destroyed;
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        /// <summary>
        /// Destruction, including OnDestroy, happens at once here, and destroying a GameObject
        /// leaves its components in place. Unity defers destruction to the end of the frame and
        /// destroys the components along with the object.
        /// </summary>
        public static void Destroy(Object o)
        {
            o.destroyed = true;
            if (o is Component component)
            {
                component.gameObject.components.Remove(component);
                component.Send("OnDestroy");
            }
        }
        // Calls a message such as Awake or Update, as the engine does, whatever its access.
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public GameObject() => transform = AddComponent<Transform>();
        public Transform transform { get; }
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.live.Add(behaviour);
            }
            component.Send("Awake");
            return component;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    }

    public class Transform : Component { }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> live = new();
        internal bool started;
        readonly List<IEnumerator> coroutines = new();
        // Runs to the first yield at once, as the engine does.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines.Add(routine);
            }
        }
        public void StopAllCoroutines() => coroutines.Clear();
        internal void StepCoroutines() => coroutines.RemoveAll(routine => !routine.MoveNext());
    }

    // Runs one frame: Start once, Update, coroutines, then the render phase, on every live behaviour.
    public static class PlayerLoop
    {
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            MonoBehaviour.live.RemoveAll(b => !b);
            Each(b => b.enabled && !b.started, b => { b.started = true; b.Send("Start"); });
            Each(b => b.enabled, b => b.Send("Update"));
            Each(b => true, b => b.StepCoroutines());
            Each(b => b.enabled, b => b.Send("OnPreRender"));
        }
        static void Each(System.Func<MonoBehaviour, bool> when, System.Action<MonoBehaviour> action)
        {
            foreach (var behaviour in MonoBehaviour.live.ToList())
            {
                if (behaviour && when(behaviour))
                {
                    action(behaviour);
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public record struct Color(float r, float g, float b, float a);

    public class Material
    {
        public Color color = new(1f, 1f, 1f, 1f);
    }

    public class Renderer : Component
    {
        /// <summary>
        /// Here each renderer simply holds its own Material object, whereas Unity's material
        /// property makes a per-renderer copy on first access.
        /// </summary>
        public Material material = new();
    }

    public static class Mathf
    {
        static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
        public static float MoveTowards(float current, float target, float maxDelta) =>
            System.Math.Abs(target - current) <= maxDelta ? target : current + System.Math.Sign(target - current) * maxDelta;
        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        event UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}
