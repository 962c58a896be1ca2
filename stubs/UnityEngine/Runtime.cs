// Stand-in for the Unity engine's runtime services: Time, Application, Debug, PlayerPrefs,
// Input and Screen. The clock moves by a fixed 1/60 s a frame; PlayerPrefs are kept in a file
// under Application.persistentDataPath, written through on each set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameTime = 1f / 60f;

        /// <summary>
        /// deltaTime is always the fixed 1/60 s here, however long a frame really takes and
        /// whatever targetFrameRate is set to; Unity reports the measured duration of the last
        /// frame instead.
        /// </summary>
        public static float deltaTime { get { return FrameTime; } }
        internal static float time { get; private set; }
        internal static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            time = frameCount * FrameTime;
        }

        internal static void Reset()
        {
            frameCount = 0;
            time = 0f;
        }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }
        public static string version { get { return EngineHost.AppVersion; } }

        public static void Quit()
        {
            EngineHost.ApplicationQuit();
        }

        /// <summary>
        /// There is no browser: the address is only logged.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        internal static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }

    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store _store;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Data
        {
            get
            {
                if (_store == null)
                {
                    _store = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath))
                        : new Store();
                }
                return _store;
            }
        }

        /// <summary>
        /// Forgets what was read, so that the next access reads the file again (a restart).
        /// </summary>
        internal static void Unload() { _store = null; }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Data.ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Data.strings.Remove(key);
            Data.ints[key] = value;
            Write();
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Data.strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Data.ints.Remove(key);
            Data.strings[key] = value ?? "";
            Write();
        }

        static void Write()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
        }
    }

    public enum TouchPhase { Began, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public enum KeyCode { Escape = 27 }

    /// <summary>
    /// One finger and the keys, as the host sets them: a touch is Began for its first frame,
    /// then Stationary until released, then Ended for one frame; a key is down for one frame.
    /// </summary>
    public static class Input
    {
        static readonly List<Touch> _touches = new List<Touch>();
        static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();

        public static int touchCount { get { return _touches.Count; } }
        public static Touch GetTouch(int index) { return _touches[index]; }
        public static bool GetKeyDown(KeyCode key) { return _keysDown.Contains(key); }

        internal static void Press(Vector2 position)
        {
            _touches.Clear();
            _touches.Add(new Touch { fingerId = 0, position = position, phase = TouchPhase.Began });
        }

        internal static void Lift()
        {
            for (int i = 0; i < _touches.Count; i++)
            {
                Touch t = _touches[i];
                t.phase = TouchPhase.Ended;
                _touches[i] = t;
            }
        }

        internal static void PressKey(KeyCode key) { _keysDown.Add(key); }

        internal static void EndFrame()
        {
            _touches.RemoveAll(t => t.phase == TouchPhase.Ended);
            for (int i = 0; i < _touches.Count; i++)
            {
                Touch t = _touches[i];
                t.phase = TouchPhase.Stationary;
                _touches[i] = t;
            }
            _keysDown.Clear();
        }

        internal static void Reset()
        {
            _touches.Clear();
            _keysDown.Clear();
        }
    }
}
