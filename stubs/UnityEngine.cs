// Stand-in for the Unity engine: only the members that the ads module calls, and Engine.RunFrames,
// the host's one call that runs the engine's frames (the example and the tests are the host).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool m_destroyed;

        public string name { get; set; }

        public static GameObject Instantiate(GameObject original)
        {
            return new GameObject(original.name + "(Clone)");
        }

        /// <summary>
        /// Sends OnDisable and OnDestroy to each component and stops its coroutines.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (MonoBehaviour component in gameObject.m_components.ToArray())
                {
                    Destroy(component);
                }
            }
            else if (obj is MonoBehaviour behaviour && !behaviour.m_destroyed)
            {
                behaviour.gameObject.m_components.Remove(behaviour);
                Engine.Send(behaviour, "OnDisable");
                Engine.Send(behaviour, "OnDestroy");
                Engine.Forget(behaviour);
            }
            obj.m_destroyed = true;
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            return ReferenceEquals(a, b) || (a is null || a.m_destroyed) && (b is null || b.m_destroyed);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<MonoBehaviour> m_components = new List<MonoBehaviour>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// Creates the component with its constructor, then sends Awake and OnEnable; Start comes
        /// before the next frame.
        /// </summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            component.name = name;
            m_components.Add(component);
            Engine.Send(component, "Awake");
            Engine.Send(component, "OnEnable");
            Engine.s_toStart.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : MonoBehaviour
        {
            return m_components.OfType<T>().FirstOrDefault();
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// Runs the routine to its first yield at once, then frame by frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.s_coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.s_coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.s_coroutines.RemoveAll(coroutine => coroutine.m_routine == routine);
        }
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        private float m_resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }

        internal bool CanResume()
        {
            WaitWhile waitWhile = m_routine.Current as WaitWhile;
            return Time.time >= m_resumeTime && (waitWhile == null || !waitWhile.m_predicate());
        }

        internal void Step()
        {
            if (!m_routine.MoveNext())
            {
                Engine.s_coroutines.Remove(this);
                return;
            }
            WaitForSeconds wait = m_routine.Current as WaitForSeconds;
            m_resumeTime = wait == null ? 0f : Time.time + wait.m_seconds;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public class WaitWhile
    {
        internal readonly Func<bool> m_predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_predicate = predicate;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    /// <summary>
    /// The engine's player loop. Time moves on only by the frames that the host runs.
    /// </summary>
    public static class Engine
    {
        const float FRAME_TIME = 0.05f;

        internal static readonly List<MonoBehaviour> s_toStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();

        /// <summary>
        /// Runs frames until the given seconds have passed on the engine's clock; at least one.
        /// </summary>
        public static void RunFrames(float seconds)
        {
            float end = Time.time + seconds;
            do
            {
                Time.time += FRAME_TIME;
                foreach (MonoBehaviour behaviour in s_toStart.ToArray())
                {
                    s_toStart.Remove(behaviour);
                    Send(behaviour, "Start");
                }
                foreach (Coroutine coroutine in s_coroutines.ToArray())
                {
                    if (s_coroutines.Contains(coroutine) && coroutine.CanResume())
                    {
                        coroutine.Step();
                    }
                }
            }
            while (Time.time < end);
        }

        internal static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(behaviour, null);
        }

        internal static void Forget(MonoBehaviour behaviour)
        {
            s_toStart.Remove(behaviour);
            s_coroutines.RemoveAll(coroutine => coroutine.m_owner == behaviour);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    /// <summary>
    /// Kept in memory for the run.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> s_ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue)
        {
            return s_ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            s_ints[key] = value;
        }

        public static void DeleteAll()
        {
            s_ints.Clear();
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>
        /// A TextAsset comes from the Resources folder beside the program. A prefab is an engine
        /// asset that is not here: it comes back as a blank placeholder GameObject.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject))
            {
                return new GameObject(Path.GetFileName(path)) as T;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string[] found = Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileName(file) + ".*");
            return found.Length == 0 ? null : new TextAsset(File.ReadAllText(found[0])) as T;
        }
    }
}
