// Test helper: the game as the host starts it, with the save file in a folder of the test run's own.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    public static readonly string SaveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

    static Play()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", SaveDir);
    }

    /// <summary>Starts the game at its title, with no save file unless keepSave.</summary>
    public static Host Start(bool keepSave = false)
    {
        Directory.CreateDirectory(SaveDir);
        if (!keepSave) File.Delete(Path.Combine(SaveDir, "savedata.bin"));
        var host = new Host();
        host.Start();
        return host;
    }

    public static void Do(this Host host, params string[] commands)
    {
        foreach (var c in commands) host.Run(c);
    }

    public static int Count(string line) => Engine.Log.Count(l => l == line);

    public static bool Logged(string start) => Engine.Log.Any(l => l != null && l.StartsWith(start));
}
