// A stand-in for the Unity engine: the player loop, script messages, coroutines, time, logging and
// the application, in plain form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static class Engine
{
    internal const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    internal static readonly List<GameObject> objects = new();
    internal static readonly List<Object> doomed = new();
    static readonly List<(MonoBehaviour owner, IEnumerator routine, float at)> routines = new();
    internal static HashSet<string> logged = new(), loggedBefore = new();
    internal static float time;
    internal static bool loading;

    // A frame at 60 a second: the physics step, Update, coroutines, then a scene load.
    public static void Frame()
    {
        // Unlike Unity, where deltaTime is the measured frame time, every frame here lasts exactly
        // timeScale/60 seconds, so at timeScale 0 no physics step runs and coroutine time stands
        // still.
        Time.deltaTime = Time.timeScale / 60f;
        time += Time.deltaTime;
        if (Time.deltaTime > 0)
        {
            Scripts().ForEach(Start);
            Physics.Step(Time.deltaTime);
            Flush();
        }
        Scripts().ForEach(Start);
        Scripts().ForEach(s => Send(s, "Update"));
        Flush();
        foreach (var r in routines.Where(r => !r.owner || r.at <= time).ToList())
        {
            routines.Remove(r);
            if (r.owner)
                Resume(r.owner, r.routine);
        }
        Flush();
        SceneManager.Apply();
        (loggedBefore, logged) = (logged, loggedBefore);
        logged.Clear();
    }

    // Makes a prefab of an object: it takes no part in the world until instantiated.
    public static void MakeAsset(GameObject prefab)
    {
        foreach (Transform t in prefab.GetComponentsInChildren<Transform>())
            t.gameObject.asset = true;
    }

    static List<MonoBehaviour> Scripts() => Object.FindObjectsOfType<MonoBehaviour>().Where(s => s.awake).ToList();

    static void Start(MonoBehaviour script)
    {
        if (script.started)
            return;
        script.started = true;
        Send(script, "Start");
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

    internal static void SendAll(GameObject target, string message, object argument) =>
        target.components.OfType<MonoBehaviour>().ToList().ForEach(s => Send(s, message, argument));

    static void Send(MonoBehaviour script, string message, object argument = null)
    {
        MethodInfo method = script.GetType().GetMethod(message, AnyMember);
        Guard(script, message, () => method?.Invoke(script, method.GetParameters().Length == 0 ? null : new[] { argument }));
    }

    internal static void Resume(MonoBehaviour owner, IEnumerator routine) => Guard(owner, "coroutine", () =>
    {
        if (routine.MoveNext())
            routines.Add((owner, routine, time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f)));
    });

    // A script's exception is printed and the frame goes on.
    static void Guard(MonoBehaviour script, string step, Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Console.WriteLine($"Exception in {script.GetType().Name}.{step}: {e.GetBaseException().Message}");
        }
    }

    internal static void Flush()
    {
        foreach (Object o in doomed.ToList())
        {
            o.destroyed = true;
            if (o is Component component)
                component.gameObject.components.Remove(component);
            if (o is GameObject gameObject)
            {
                gameObject.transform.parent?.children.Remove(gameObject);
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
        // Unity prints every call; here a repeat within the same frame is dropped too, not only
        // one that was logged the frame before.
        if (Engine.logged.Add(message.ToString()) && !Engine.loggedBefore.Contains(message.ToString()))
            Console.WriteLine(message);
    }

    /// <summary>
    /// Draws nothing in this stub, where Unity draws the line in the Scene view.
    /// </summary>
    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
}

public static class Application
{
    public static event Action quitting;

    /// <summary>
    /// Only raises quitting here; Unity's Quit ends the player and is ignored in the editor.
    /// </summary>
    public static void Quit() => quitting?.Invoke();
}
