// A stand-in for the Unity engine: the player loop, script messages, coroutines, time, logging,
// scenes and the application, in plain form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's handle on the player loop: one call to Frame runs one frame.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, float at)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static HashSet<string> logged = new HashSet<string>(), loggedBefore = new HashSet<string>();
        internal static float time;
        internal static bool loading;

        /// <summary>
        /// Runs one frame at 60 frames a second: the physics step, Update, coroutines, then the
        /// scene load asked for.
        /// </summary>
        public static void Frame()
        {
            Time.deltaTime = Time.timeScale / 60f;
            time += Time.deltaTime;
            if (Time.deltaTime > 0)
            {
                StartScripts();
                Physics.Step(Time.deltaTime);
                Flush();
            }
            StartScripts();
            foreach (MonoBehaviour script in Scripts())
                Send(script, "Update");
            Flush();
            foreach (var r in routines.ToList())
                if (!r.owner || r.at <= time)
                {
                    routines.Remove(r);
                    if (r.owner)
                        Resume(r.owner, r.routine);
                }
            Flush();
            SceneManagement.SceneManager.Apply();
            (loggedBefore, logged) = (logged, loggedBefore);
            logged.Clear();
        }

        /// <summary>
        /// Makes a prefab of an object built in a scene: it and its children take no part in the
        /// world until instantiated.
        /// </summary>
        public static void MakeAsset(GameObject prefab)
        {
            foreach (Transform t in prefab.GetComponentsInChildren<Transform>())
                t.gameObject.asset = true;
        }

        internal static List<GameObject> Live() => objects.Where(g => !g.asset && g.activeInHierarchy).ToList();

        static List<MonoBehaviour> Scripts() => Live().SelectMany(g => g.components).OfType<MonoBehaviour>().Where(s => s.awake).ToList();

        static void StartScripts()
        {
            foreach (MonoBehaviour script in Scripts())
                if (!script.started)
                {
                    script.started = true;
                    Send(script, "Start");
                }
        }

        // Awake and OnEnable, once, for the scripts of an active object in the world.
        internal static void Wake(GameObject root)
        {
            if (loading || root.asset || !root.activeInHierarchy)
                return;
            foreach (MonoBehaviour script in root.GetComponentsInChildren<MonoBehaviour>())
                if (!script.awake && script.gameObject.activeInHierarchy)
                {
                    script.awake = true;
                    Send(script, "Awake");
                    Send(script, "OnEnable");
                }
        }

        internal static void SendAll(GameObject target, string message, object argument)
        {
            foreach (MonoBehaviour script in target.components.OfType<MonoBehaviour>().ToList())
                Send(script, message, argument);
        }

        // Calls the message on the script when its class defines it, private or not. An exception
        // is printed and the frame goes on.
        static void Send(MonoBehaviour script, string message, object argument = null)
        {
            Type type = script.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
                methods[(type, message)] = method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(script, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Report(type, message, e.InnerException);
            }
        }

        static void Report(Type type, string message, Exception e) =>
            Console.WriteLine($"Exception in {type.Name}.{message}: {e.GetType().Name}: {e.Message}");

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            try
            {
                if (routine.MoveNext())
                    routines.Add((owner, routine, time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f)));
            }
            catch (Exception e)
            {
                Report(owner.GetType(), "coroutine", e);
            }
        }

        // Removes what Destroy was asked for, once the current pass is over.
        internal static void Flush()
        {
            foreach (Object o in doomed.ToList())
            {
                o.destroyed = true;
                if (o is Component component)
                    component.gameObject.components.Remove(component);
                else if (o is GameObject gameObject)
                {
                    gameObject.transform.parent?.children.Remove(gameObject.transform);
                    foreach (Transform t in gameObject.GetComponentsInChildren<Transform>())
                    {
                        objects.Remove(t.gameObject);
                        t.gameObject.destroyed = true;
                        t.gameObject.components.ForEach(c => c.destroyed = true);
                    }
                }
            }
            doomed.Clear();
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float timeScale = 1f;

        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        // The same message on following frames is printed once.
        public static void Log(object message)
        {
            string text = message?.ToString();
            if (Engine.logged.Add(text) && !Engine.loggedBefore.Contains(text))
                Console.WriteLine(text);
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }
    }

    public static class Application
    {
        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static int active = -1, pending = -1;

        public static int sceneCountInBuildSettings => scenes.Count;

        /// <summary>
        /// Adds a scene to the build, in build order; build makes its objects.
        /// </summary>
        public static void AddToBuild(string name, Action build) => scenes.Add((name, build));

        public static Scene GetActiveScene() => new Scene { name = active < 0 ? "" : scenes[active].name };

        public static void LoadScene(string sceneName)
        {
            int index = scenes.FindIndex(s => s.name == sceneName);
            if (index < 0)
                Console.WriteLine($"Scene '{sceneName}' couldn't be loaded: it is not in the build");
            else
                pending = index;
        }

        public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;

        // Destroys the objects of the last scene and builds the one asked for.
        internal static void Apply()
        {
            if (pending < 0)
                return;
            active = pending;
            pending = -1;
            Engine.doomed.AddRange(Engine.objects.Where(g => g.transform.parent is null));
            Engine.Flush();
            Engine.loading = true;
            try
            {
                scenes[active].build();
            }
            finally
            {
                Engine.loading = false;
            }
            foreach (GameObject root in Engine.objects.Where(g => g.transform.parent is null).ToList())
                Engine.Wake(root);
            Console.WriteLine("Scene loaded: " + scenes[active].name);
        }
    }
}
