// Stand-in for the Unity engine, which hosts the plugin in the game and is not rebuilt here.
// The host program drives the player loop: it adds behaviours, runs the frames and presses the keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component
    {
        /// <summary>
        /// The scene's children of this object, as the host builds them.
        /// </summary>
        public readonly List<Component> children = new List<Component>();

        public T GetComponentInChildren<T>() where T : Component
        {
            if (this is T)
                return (T)this;
            foreach (var child in children)
            {
                T found = child.GetComponentInChildren<T>();
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class MonoBehaviour : Component
    {
        class Invocation
        {
            public string methodName;
            public float nextTime;
            public float rate;
        }

        class Routine
        {
            public IEnumerator enumerator;
            public int frame;
            public float resumeTime;
        }

        readonly List<Invocation> m_Invocations = new List<Invocation>();
        readonly List<Routine> m_Routines = new List<Routine>();

        public static void print(object message)
        {
            Debug.Log(message);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_Invocations.Add(new Invocation { methodName = methodName, nextTime = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke(string methodName)
        {
            m_Invocations.RemoveAll(i => i.methodName == methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return m_Invocations.Exists(i => i.methodName == methodName);
        }

        /// <summary>
        /// Runs the routine up to its first yield at once, then steps it once a frame when what it
        /// waits for is done.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Step(new Routine { enumerator = routine });
        }

        void Step(Routine routine)
        {
            m_Routines.Remove(routine);
            try
            {
                if (!routine.enumerator.MoveNext())
                    return;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return;
            }
            routine.frame = Time.frameCount;
            var seconds = routine.enumerator.Current as WaitForSeconds;
            if (seconds != null)
                routine.resumeTime = Time.time + seconds.seconds;
            m_Routines.Add(routine);
        }

        static bool IsDue(Routine routine)
        {
            object wait = routine.enumerator.Current;
            if (wait == null)
                return Time.frameCount > routine.frame;
            if (wait is WaitForSeconds)
                return Time.time >= routine.resumeTime;
            if (wait is AsyncOperation)
                return ((AsyncOperation)wait).isDone;
            return true;
        }

        internal void RunInvokesAndCoroutines()
        {
            foreach (var invocation in m_Invocations.ToArray())
            {
                if (invocation.nextTime <= Time.time && m_Invocations.Contains(invocation))
                {
                    invocation.nextTime += invocation.rate;
                    Call(invocation.methodName);
                }
            }
            foreach (var routine in m_Routines.ToArray())
            {
                if (IsDue(routine))
                    Step(routine);
            }
        }

        internal void StopAll()
        {
            m_Invocations.Clear();
            m_Routines.Clear();
        }

        /// <summary>
        /// Calls a method of the behaviour by name, as Unity calls Awake, Update and OnDestroy; an
        /// exception is logged and the loop goes on.
        /// </summary>
        internal void Call(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
                return;
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public static class PlayerLoop
    {
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

        /// <summary>
        /// Call after setting the behaviour's public fields, as the scene does.
        /// </summary>
        public static void Add(MonoBehaviour behaviour)
        {
            s_Behaviours.Add(behaviour);
            behaviour.Call("Awake");
        }

        public static void Destroy(MonoBehaviour behaviour)
        {
            s_Behaviours.Remove(behaviour);
            behaviour.StopAll();
            behaviour.Call("OnDestroy");
        }

        public static void RunFrame(float deltaTime, params KeyCode[] keysDown)
        {
            Time.frameCount++;
            Time.time += deltaTime;
            Time.deltaTime = deltaTime;
            s_KeysDown.UnionWith(keysDown);
            foreach (var behaviour in s_Behaviours.ToArray())
                behaviour.Call("Update");
            foreach (var behaviour in s_Behaviours.ToArray())
                behaviour.RunInvokesAndCoroutines();
            s_KeysDown.Clear();
        }

        internal static bool IsKeyDown(KeyCode key)
        {
            return s_KeysDown.Contains(key);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// In this stub, time and frameCount are internal fields, so code outside this assembly
        /// cannot read them. In Unity, Time.time and Time.frameCount are public read-only
        /// properties.
        /// </summary>
        internal static float time;
        internal static int frameCount;
    }

    /// <summary>
    /// This stub's KeyCode has only these two members, numbered from zero. Unity's has many more
    /// and gives Return and KeypadEnter other values.
    /// </summary>
    public enum KeyCode
    {
        Return,
        KeypadEnter
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return PlayerLoop.IsKeyDown(key);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame
    {
    }

    public class AsyncOperation
    {
        volatile bool m_IsDone;

        public bool isDone
        {
            get { return m_IsDone; }
            internal set { m_IsDone = value; }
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
}
