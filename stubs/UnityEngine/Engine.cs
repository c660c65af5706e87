// Stand-in for the engine (not the engine itself): the frame loop, coroutines, time, input and
// output that the scripts call. Engine is the host's side: it holds the scene and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        private static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static Stopwatch clock = Stopwatch.StartNew();
        private static double due;

        public static int FrameCount;
        public static bool Quitting;

        /// <summary>Empties the scene and starts time, input and output afresh.</summary>
        public static void Reset()
        {
            objects.Clear();
            routines.Clear();
            GUI.shown.Clear();
            Physics.colliders = null;
            Hold(new KeyCode[0], Vector3.zero);
            Input.previous.Clear();
            FrameCount = 0;
            Time.time = 0;
            Quitting = false;
            clock.Restart();
            due = 0;
        }

        /// <summary>Takes a prefab out of the scene: it is only a template for Instantiate.</summary>
        public static GameObject Prefab(GameObject obj)
        {
            objects.Remove(obj);
            return obj;
        }

        /// <summary>The keys and mouse buttons held down from the next frame on.</summary>
        public static void Hold(IEnumerable<KeyCode> keys, Vector3 mousePosition)
        {
            Input.held = new HashSet<KeyCode>(keys);
            Input.mousePosition = mousePosition;
        }

        /// <summary>One frame: Start, Update, bodies, coroutines, OnGUI; then it waits for the frame's
        /// real time to pass.</summary>
        public static void Frame()
        {
            // Time.time here is the frame count times a fixed step, so it advances exactly 1/60 s
            // per frame whatever real time passes; Unity's comes from measured frame times.
            Time.time = (float)(FrameCount * (double)Time.deltaTime);
            GameObject[] scene = objects.ToArray();
            foreach (GameObject go in scene)
                for (int i = 0; i < go.components.Count; i++)
                    if (go.activeSelf && !go.destroyed && go.components[i] is MonoBehaviour mb && mb.enabled && !mb.started)
                    {
                        mb.started = true;
                        Send(mb, "Start");
                    }
            Send(scene, "Update");
            foreach (GameObject go in scene)
                if (go.activeSelf && go.GetComponent<Rigidbody>() is Rigidbody body && !body.isKinematic)
                    go.transform.position += body.velocity * Time.deltaTime;
            foreach (Coroutine c in routines.ToArray())
                if (c.Ready()) c.Step();
            routines.RemoveAll(c => c.done);
            Send(scene, "OnGUI");
            Input.previous = Input.held;
            FrameCount++;
            due += Time.deltaTime;
            double now = clock.Elapsed.TotalSeconds;
            if (now < due)
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(due - now));
            else if (now > due + Time.deltaTime)
                due = now;
        }

        private static void Send(GameObject[] scene, string message)
        {
            foreach (GameObject go in scene)
                for (int i = 0; i < go.components.Count; i++)
                    if (go.activeSelf && !go.destroyed && go.components[i] is MonoBehaviour mb && mb.enabled && mb.started)
                        Send(mb, message);
        }

        private static void Send(MonoBehaviour mb, string message)
        {
            MethodInfo method;
            if (!messages.TryGetValue((mb.GetType(), message), out method))
                messages[(mb.GetType(), message)] = method = mb.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null) method.Invoke(mb, null);
        }
    }

    public sealed class Coroutine
    {
        private IEnumerator routine;
        private float resumeAt;
        private int frame;
        internal bool done;

        internal Coroutine(IEnumerator routine) { this.routine = routine; }

        /// <summary>Resumes in a later frame than it yielded, once what it waits on is over.</summary>
        internal bool Ready()
        {
            if (done || frame == Engine.FrameCount) return false;
            if (routine.Current is WaitForSeconds) return Time.time >= resumeAt;
            if (routine.Current is Coroutine inner) return inner.done;
            return true;
        }

        internal void Step()
        {
            frame = Engine.FrameCount;
            if (!routine.MoveNext()) done = true;
            else if (routine.Current is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Yielding this resumes in the next frame, like a plain yield, where Unity resumes at the end
    /// of the same frame.
    /// </summary>
    public class WaitForEndOfFrame { }

    public static class Time
    {
        public static float time;
        public const float deltaTime = 1f / 60;
    }

    /// <summary>
    /// Only ten keys, with numbers of their own rather than Unity's KeyCode values.
    /// </summary>
    public enum KeyCode { W, A, S, D, UpArrow, DownArrow, LeftArrow, RightArrow, Escape, Mouse0 }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        public static Vector3 mousePosition;

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !previous.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
    }

    public static class Application
    {
        public static void Quit() { Engine.Quitting = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed size, where Unity reports the real window.
        /// </summary>
        public const int width = 1024, height = 768;
    }
}
