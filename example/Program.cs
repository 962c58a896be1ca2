// The start: what the engine's player does for the game, on the engine stand-in. It points the
// engine at the game's data and a save folder, points the game at the server stand-in, builds the
// scene's root objects and runs frames, driven by commands typed (or piped) one per line:
//   wait SECONDS    run the game for that long (60 frames a second; none while paused)
//   click PATH      tap the button at PATH: its onClick runs when the object is active and not on
//                   a hidden panel, the button is enabled and interactable, and /EventSystem is
//                   active; what its handler throws is logged (one line) and the game goes on
//   touch X Y       put a finger down at screen pixel (X, Y) (1280 x 720, origin bottom-left)
//   release         lift it
//   back            the Android back key (Escape)
//   type PATH TEXT  enter TEXT in the input field at PATH (its text, then onEndEdit)
//   show [PATH]     print the objects under PATH (all roots by default) that are on the screen
//                   (active, not on a hidden panel), with their texts
//   pause / resume  send the app to the background and bring it back
//   quit            quit the app
// A path names objects from a root ("/Game/Ready/Inside/Start/Go"); "Name[n]" is the n-th child
// of that name, as show prints it. Lines starting with # are skipped. Debug.Log lines and scene
// changes go to standard output.
//
// Usage: Example [saveFolder]   (default ./save)
// Settings: GAME_SERVER (the server stand-in's address, default http://127.0.0.1:GAME_SERVER_PORT,
// port default 8080); GAME_API_KEY (the backend key, if not the game's own).
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public class Program
    {
        static ManagerScript.Scene _scene = ManagerScript.Scene.NULL;
        static bool _paused;

        public static int Main(string[] args)
        {
            string saveFolder = args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "save");
            string server = Environment.GetEnvironmentVariable("GAME_SERVER")
                ?? "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "8080");
            string apiKey = Environment.GetEnvironmentVariable("GAME_API_KEY");

            start(saveFolder, server, apiKey);

            bool echo = Console.IsInputRedirected;
            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (echo)
                {
                    Console.WriteLine("> " + line);
                }
                run(line);
            }
            if (!EngineHost.QuitRequested)
            {
                EngineHost.ApplicationQuit();
            }
            return 0;
        }

        /// <summary>
        /// The engine's part at start: data and save folders, the server's address, the scene.
        /// </summary>
        public static void start(string saveFolder, string server, string apiKey)
        {
            EngineHost.Configure(saveFolder);
            logic.Common.basicAPIServer = server + "/prod";
            logic.Common.cdnServer = server;
            if (apiKey != null)
            {
                logic.Common.basicAPIKey = apiKey;
            }
            _scene = ManagerScript.Scene.NULL;
            _paused = false;

            Scene.build();
            frame();
            // The engine's player tells the scripts that the app has the focus when it starts.
            EngineHost.ApplicationFocus(true);
        }

        public static void run(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string arg = words.Length > 1 ? words[1] : null;
            float x, y, seconds;
            switch (words[0])
            {
            case "wait":
                if (arg == null || !float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    break;
                }
                // The player runs no frames while the app is in the background.
                for (int i = (int)Math.Round(seconds / Time.deltaTime); i > 0 && !_paused && !EngineHost.QuitRequested; --i)
                {
                    frame();
                }
                return;
            case "click":
                if (arg == null)
                {
                    break;
                }
                click(arg);
                return;
            case "touch":
                if (words.Length < 3 || !float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                {
                    break;
                }
                EngineHost.Touch(x, y);
                frame();
                return;
            case "release":
                EngineHost.Release();
                frame();
                return;
            case "back":
                EngineHost.PressKey(KeyCode.Escape);
                frame();
                return;
            case "type":
                if (words.Length < 3)
                {
                    break;
                }
                type(arg, words[2]);
                return;
            case "show":
                show(arg);
                return;
            case "pause":
                EngineHost.ApplicationFocus(false);
                EngineHost.ApplicationPause(true);
                _paused = true;
                return;
            case "resume":
                _paused = false;
                EngineHost.ApplicationPause(false);
                EngineHost.ApplicationFocus(true);
                frame();
                return;
            case "quit":
                EngineHost.ApplicationQuit();
                return;
            }
            Console.WriteLine("? commands: wait SECONDS | click PATH | touch X Y | release | back | type PATH TEXT | show [PATH] | pause | resume | quit");
        }

        /// <summary>
        /// Runs one frame and reports the scene the manager has entered, if it changed.
        /// </summary>
        static void frame()
        {
            EngineHost.RunFrame();
            if (ManagerScript.This != null && ManagerScript.This.CurrentScene != _scene)
            {
                _scene = ManagerScript.This.CurrentScene;
                if (_scene != ManagerScript.Scene.NULL)
                {
                    Console.WriteLine("[scene] " + _scene);
                }
            }
        }

        /// <summary>
        /// What the event system lets a tap reach: an active object on a panel that is shown,
        /// while /EventSystem is active.
        /// </summary>
        static GameObject target(string path, string command)
        {
            GameObject obj = EngineHost.Find(path);
            GameObject eventSystem = EngineHost.Find("/EventSystem");
            Transform panel = obj == null ? null : hiddenPanel(obj.transform);
            string refused = obj == null ? "no object " + path
                : !obj.activeInHierarchy ? path + " is not active"
                : panel != null ? path + " is on the hidden panel " + panel.name
                : eventSystem == null || !eventSystem.activeInHierarchy ? "the EventSystem is off"
                : null;
            if (refused != null)
            {
                Console.WriteLine(command + ": " + refused);
                return null;
            }
            return obj;
        }

        static void click(string path)
        {
            GameObject obj = target(path, "click");
            if (obj == null)
            {
                return;
            }
            Button button = obj.GetComponent<Button>();
            if (!button.enabled || !button.interactable)
            {
                Console.WriteLine("click: " + path + " is not interactable");
                return;
            }
            // The engine's event system logs what a click's handler throws, and the game goes on.
            try
            {
                button.onClick.Invoke();
            }
            catch (Exception e)
            {
                Console.WriteLine("click: " + path + ": its handler threw " + e.GetType().Name + " (" + e.Message + ")");
            }
            frame();
        }

        static void type(string path, string text)
        {
            GameObject obj = target(path, "type");
            if (obj == null)
            {
                return;
            }
            InputField field = obj.GetComponent<InputField>();
            field.text = text;
            field.onEndEdit.Invoke(text);
            frame();
        }

        static void show(string path)
        {
            if (path == null)
            {
                foreach (GameObject root in EngineHost.Roots)
                {
                    show(root.transform, 0);
                }
                return;
            }
            GameObject obj = EngineHost.Find(path);
            if (obj == null)
            {
                Console.WriteLine("show: no object " + path);
                return;
            }
            show(obj.transform, 0);
        }

        /// <summary>
        /// A name that its siblings share is shown with its place among them, "Item[2]", which
        /// the paths of the commands take too.
        /// </summary>
        static void show(Transform t, int depth)
        {
            if (!t.gameObject.activeInHierarchy || isHidden(t))
            {
                return;
            }
            Text component;
            string text = t.gameObject.TryGetComponent(out component) ? component.text : null;
            Console.WriteLine(new string(' ', depth * 2) + t.name + place(t)
                + (string.IsNullOrEmpty(text) ? string.Empty : " \"" + text.Replace("\n", "\\n") + "\""));
            foreach (Transform child in t)
            {
                show(child, depth + 1);
            }
        }

        static string place(Transform t)
        {
            if (t.parent == null)
            {
                return string.Empty;
            }
            int count = 0, index = 0;
            foreach (Transform sibling in t.parent)
            {
                if (sibling.name == t.name)
                {
                    ++count;
                    if (sibling == t)
                    {
                        index = count;
                    }
                }
            }
            return count > 1 ? "[" + index + "]" : string.Empty;
        }

        /// <summary>
        /// A panel that its animator has hidden: the engine stand-in's panels end their hide
        /// animation in the state "Finish" (sliding panels in "Off"), and are then off the screen.
        /// </summary>
        static bool isHidden(Transform t)
        {
            Animator animator;
            if (!t.gameObject.TryGetComponent(out animator))
            {
                return false;
            }
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
            return state.IsName("Finish") || state.IsName("Off");
        }

        static Transform hiddenPanel(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                if (isHidden(t))
                {
                    return t;
                }
            }
            return null;
        }
    }
}
