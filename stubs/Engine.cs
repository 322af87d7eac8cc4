// A plain stand-in for the Unity engine, not the engine: the frame loop, scenes, input and time,
// driven by the host program.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The host's side: it registers scene builders and runs frames.
    /// </summary>
    public static class Engine
    {
        internal class Invocation {
            public MonoBehaviour target;
            public string method;
            public double next;
            public float rate;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> destroyed = new List<GameObject>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static KeyCode[] keys = new KeyCode[0];
        internal static double time;
        internal static string sceneToLoad;
        private static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        public static string scene { get; private set; }
        public static bool quit;

        public static void RegisterScene(string _name, Action _build) {
            scenes[_name] = _build;
        }

        /// <summary>
        /// One frame: Start where it is due, Update, the repeating calls that are due, then the
        /// destroying and the scene load that the frame asked for.
        /// </summary>
        public static void Frame(float _step, params KeyCode[] _keys) {
            Time.deltaTime = _step;
            time += _step;
            keys = _keys;
            foreach (MonoBehaviour behaviour in Running()) {
                if (!behaviour.started) {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
            }
            foreach (MonoBehaviour behaviour in Running()) {
                behaviour.Send("Update");
            }
            foreach (Invocation invocation in invokes.ToArray()) {
                // A small margin keeps a rate equal to the step from slipping a frame on rounding.
                while (invokes.Contains(invocation) && invocation.next <= time + 1e-6) {
                    invocation.next += invocation.rate;
                    invocation.target.Send(invocation.method);
                }
            }
            keys = new KeyCode[0];

            foreach (GameObject gameObject in destroyed) {
                Remove(gameObject);
            }
            destroyed.Clear();
            if (sceneToLoad != null) {
                foreach (GameObject gameObject in objects.ToArray()) {
                    if (gameObject.transform.parent == null) {
                        Remove(gameObject);
                    }
                }
                invokes.Clear();
                scene = sceneToLoad;
                sceneToLoad = null;
                scenes[scene]();
            }
        }

        private static List<MonoBehaviour> Running() {
            List<MonoBehaviour> running = new List<MonoBehaviour>();
            foreach (GameObject gameObject in objects) {
                foreach (Component component in gameObject.components) {
                    if (component is MonoBehaviour behaviour && behaviour.enabled && gameObject.activeInHierarchy) {
                        running.Add(behaviour);
                    }
                }
            }
            return running;
        }

        private static void Remove(GameObject _object) {
            if (!objects.Contains(_object)) {
                return;
            }
            while (_object.transform.childCount > 0) {
                Remove(_object.transform.GetChild(0).gameObject);
            }
            foreach (Component component in _object.components) {
                if (component is MonoBehaviour behaviour && behaviour.enabled && _object.activeInHierarchy) {
                    behaviour.Send("OnDisable");
                }
            }
            _object.transform.SetParent(null);
            objects.Remove(_object);
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public enum KeyCode { Space, B, H }

    public static class Input
    {
        /// <summary>
        /// True only in the frame in which the host pressed the key.
        /// </summary>
        public static bool GetKeyDown(KeyCode _key) {
            return Array.IndexOf(Engine.keys, _key) >= 0;
        }
    }

    public static class Application
    {
        public static void Quit() {
            Engine.quit = true;
        }
    }

    public static class Debug
    {
        public static void Log(object _message) {
            Console.Error.WriteLine(_message);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Loads at the end of the frame, replacing every object of the scene.
        /// </summary>
        public static void LoadScene(string _sceneName) {
            Engine.sceneToLoad = _sceneName;
        }
    }
}
