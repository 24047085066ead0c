/*
 * Test helpers that start the plug-in the way the game would, with a freshly built asset bundle,
 * then drive the stub engine and build scene objects.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Landfall.TABS;
using MementoPueritiae;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the plug-in as the program does, with the test's assets in its bundle, and builds the
/// test's scene objects.
/// </summary>
static class Mod
{
    public const string Playground = "MEPU_OrigamiPlayground";

    public static Loader Start(params UnityEngine.Object[] assets)
    {
        AssetBundle.Build("mementopueritiaeassetsbundle", assets);
        Chainloader.LoadPlugins(Assembly.Load("MementoPueritiae"));
        Game.Start();
        Loader loader = UnityEngine.Object.FindObjectOfType<Loader>();
        // Runs up to 100 frames until the loader has its bundle, then returns the loader either
        // way.
        for (int i = 0; i < 100 && !loader.assetsBundle; i++) Engine.RunFrame();
        return loader;
    }

    public static void Frames(float seconds, float deltaTime = 0.02f)
    {
        // Rounding keeps float error from losing or adding a frame; for example, 4.9 s at 0.02 s
        // gives 245 frames.
        for (int i = 0; i < Math.Round(seconds / deltaTime); i++) Engine.RunFrame(deltaTime);
    }

    public static void LoadScene(string scene = Playground)
    {
        SceneManager.LoadScene(scene);
        Engine.RunFrame();
    }

    public static GameObject Make(string name, params Type[] components)
    {
        var go = new GameObject(name);
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    public static Unit MakeUnit(Vector3 position)
    {
        GameObject go = Make("Unit", typeof(Rigidbody), typeof(Collider), typeof(DataHandler), typeof(HealthHandler), typeof(Unit));
        go.transform.position = position;
        return go.GetComponent<Unit>();
    }

    public static GameObject MakeWatcher(out DelayEvent pupil)
    {
        GameObject watcher = Make("SchoolWatcher", typeof(AudioSource), typeof(ShootPosition));
        pupil = Make("Pupil", typeof(ForcePoint), typeof(DelayEvent)).GetComponent<DelayEvent>();
        pupil.transform.parent = watcher.transform;
        return watcher;
    }

    // The scene objects of that name.
    public static Transform[] Named(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == name).ToArray();

    /// <summary>
    /// 1000 samples at 1000 Hz make a clip 1 s long.
    /// </summary>
    public static AudioClip Clip(string name) => AudioClip.Create(name, 1000, 1, 1000, false);

    public static string Log(Action action)
    {
        // Captures what the stub Debug writes to the console during the action; the old writer is
        // restored even if the action throws.
        var writer = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return writer.ToString();
    }
}

/// <summary>
/// Each test plays in a new game: nothing is left of the test before.
/// </summary>
public abstract class GameTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this reset runs before each one.
    /// </summary>
    protected GameTest()
    {
        Engine.Reset();
        Loader.enableDebug = false;
    }
}
