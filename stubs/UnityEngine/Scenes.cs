// A stand-in for the Unity engine's scene management: the scenes of the build, built in code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name { get; internal set; }
}

public static class SceneManager
{
    static readonly List<(string name, Action build)> scenes = new();
    static int active = -1, pending = -1;

    public static int sceneCountInBuildSettings => scenes.Count;

    public static void AddToBuild(string name, Action build) => scenes.Add((name, build));

    /// <summary>
    /// Before any scene has loaded, active is -1 and this throws, unlike Unity, which always has an
    /// active scene.
    /// </summary>
    public static Scene GetActiveScene() => new Scene { name = scenes[active].name };

    public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;

    public static void LoadScene(string sceneName) => pending = scenes.FindIndex(s => s.name == sceneName);

    internal static void Apply()
    {
        if (pending < 0)
            return;
        (active, pending) = (pending, -1);
        Engine.doomed.AddRange(Engine.objects.Where(g => g.transform.parent is null));
        Engine.Flush();
        Engine.loading = true;
        scenes[active].build();
        Engine.loading = false;
        Engine.objects.Where(g => g.transform.parent is null).ToList().ForEach(Engine.Wake);
        Console.WriteLine("Scene loaded: " + scenes[active].name);
    }
}
