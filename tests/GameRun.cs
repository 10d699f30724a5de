// Runs the game in-process as the host does: a fresh save folder, the program's static state as at a
// new start, the Title scene, and the host's typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameRun
{
    static readonly List<(FieldInfo, object)> initialStatics = new List<(FieldInfo, object)>();

    static GameRun()
    {
        foreach (Type t in typeof(PlayerData).Assembly.GetTypes())
        {
            if (t.IsGenericTypeDefinition) continue;
            RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!f.IsLiteral && !f.IsInitOnly) initialStatics.Add((f, f.GetValue(null)));
            }
        }
    }

    readonly StringWriter output = new StringWriter();
    readonly GameHost host;
    public readonly string SaveFolder;

    /// <summary>A first start on a new machine; Random seeded so a run repeats.</summary>
    public GameRun(int seed = 1)
    {
        SaveFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", SaveFolder);
        host = new GameHost(output);
        Start(seed);
    }

    /// <summary>Quits and starts the program again on the same saves.</summary>
    public void Restart(int seed = 1)
    {
        Do("quit");
        Start(seed);
    }

    void Start(int seed)
    {
        foreach ((FieldInfo f, object value) in initialStatics) f.SetValue(null, value);
        UnityEngine.Random.InitState(seed);
        host.Start();
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    public string Do(params string[] commands)
    {
        output.GetStringBuilder().Clear();
        foreach (string c in commands) host.Exec(c);
        return output.ToString();
    }

    public string Show() { return Do("show"); }

    /// <summary>Starts a mode from the title, reading through the story the first time, and waits in the town.</summary>
    public void EnterTown(string mode = "OnClickStoyMode")
    {
        Do("wait 1", "tap TitleManager." + mode, "wait 3");
        while (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Title" && Engine.Time < 120)
        {
            Do("tap TitleManager.OnClickSkip", "wait 3");
        }
        Do("wait 3");
    }

    public T Find<T>(int index = 0) where T : Component
    {
        return (T)Engine.ActiveComponents(typeof(T).Name)[index];
    }

    /// <summary>What the run writes to standard output and standard error (logs, opened URLs).</summary>
    public static string Logged(Action run)
    {
        TextWriter output = Console.Out, error = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        Console.SetError(log);
        try { run(); } finally { Console.SetOut(output); Console.SetError(error); }
        return log.ToString();
    }

    /// <summary>A field of a game object, as the scene sees it.</summary>
    public static T Field<T>(object target, string name) { return (T)FieldOf(target, name).GetValue(target); }

    public static FieldInfo FieldOf(object target, string name) { return Scenes.FieldOf(target, name) ?? throw new ArgumentException(name); }
}
