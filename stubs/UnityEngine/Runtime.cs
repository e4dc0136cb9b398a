// A stand-in for Unity's engine: time, input, cursor, drawing and capture, and the host's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Time {
        public static float timeSinceLevelLoad { get; internal set; }
    }

    public enum KeyCode { F1, F2 }

    // Keys and axes are those the host presses for the current frame; key names are lower case ("f2", "escape").
    public static class Input {
        internal static readonly HashSet<string> keys = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key.ToString().ToLower());
        public static bool GetKey(string name) => keys.Contains(name);
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Application {
        public static bool isQuitting { get; internal set; }
        public static void Quit() => isQuitting = true;
    }

    // No renderer: drawn lines are kept for the current frame.
    public static class Debug {
        public static readonly List<(Vector3 start, Vector3 end, Color color, float duration)> lines = new List<(Vector3, Vector3, Color, float)>();
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) => lines.Add((start, end, color, duration));
    }

    // No renderer: the named file is written with no picture in it.
    public static class ScreenCapture {
        public static void CaptureScreenshot(string filename, int superSize) {
            File.WriteAllBytes(filename, new byte[0]);
            Console.WriteLine("  (screenshot file written: " + filename + ")");
        }
    }

    public class WaitForSeconds {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public abstract class PropertyAttribute : Attribute { }

    /// <summary>
    /// The host's part, which Unity's player loop plays in the game: each frame it runs Start once on
    /// new MonoBehaviours, then FixedUpdate and Update on the active ones (private methods, found by
    /// name), resumes coroutines whose wait is over, and advances time.
    /// </summary>
    public static class Host {
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly List<(IEnumerator routine, float resumeAt)> waiting = new List<(IEnumerator, float)>();

        public static void Press(string key) => Input.keys.Add(key);
        public static void Hold(string axis) => Input.axes[axis] = 1;

        public static void Frame(float deltaTime = 0.02f) {
            Debug.lines.Clear();
            MonoBehaviour[] active = GameObject.live.Where(g => g.activeSelf)
                .SelectMany(g => g.GetComponents<MonoBehaviour>()).Where(b => b.enabled).ToArray();
            foreach (MonoBehaviour b in active) {
                if (started.Add(b)) Call(b, "Start");
            }
            foreach (MonoBehaviour b in active) Call(b, "FixedUpdate");
            foreach (MonoBehaviour b in active) Call(b, "Update");
            foreach (var wait in waiting.Where(w => w.resumeAt <= Time.timeSinceLevelLoad).ToList()) {
                waiting.Remove(wait);
                Resume(wait.routine);
            }
            Input.keys.Clear();
            Input.axes.Clear();
            Time.timeSinceLevelLoad += deltaTime;
        }

        public static void Frames(float seconds) {
            for (float end = Time.timeSinceLevelLoad + seconds; Time.timeSinceLevelLoad < end;) Frame();
        }

        static void Call(MonoBehaviour behaviour, string method) {
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
        }

        // Runs the coroutine to its next yield, as StartCoroutine does, and keeps it until its wait is over.
        internal static void Resume(IEnumerator routine) {
            if (routine.MoveNext()) {
                waiting.Add((routine, Time.timeSinceLevelLoad + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
            }
        }

        // A new scene: no objects, no time, no input, the cursor free.
        public static void Reset() {
            GameObject.live.Clear();
            started.Clear();
            waiting.Clear();
            Input.keys.Clear();
            Input.axes.Clear();
            Debug.lines.Clear();
            Time.timeSinceLevelLoad = 0;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Application.isQuitting = false;
        }
    }
}
