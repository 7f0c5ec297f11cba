// Runs the host (the game's start) as its own process with a command script, and returns what it printed.
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Runtime.CompilerServices;
using Xunit;

public static class HostRun
{
    // The repository's root: the host is started there, so the game finds src/Assets/Resources.
    public static readonly string Root = Path.GetFullPath(Path.Combine(Here(), ".."));

    private static string Here([CallerFilePath] string file = null)
    {
        return Path.GetDirectoryName(file);
    }

    // From a new start into Dungeon's first floor.
    public const string EnterFloor = "wait 5; click AskMenuNo; click Menu_Play; wait 2; click Dungeon_Active; click 0/Floor_Unlocked; wait 4; ";

    // The joystick: a touch on the left half, then the finger moved by (dx, dy) on the screen for the seconds given, and lifted.
    public static string Move(int dx, int dy, float seconds)
    {
        return "touch 300 300; wait 0.1; touch " + (300 + dx) + " " + (300 + dy) + "; wait " + seconds.ToString(CultureInfo.InvariantCulture) + "; untouch; ";
    }

    // The screens a run printed, none with an error: [1] is the first `screen` (with the logs that followed it), [0] what came before.
    public static string[] Screens(string prefs, string commands, int seed = 1)
    {
        string shown = Play(prefs ?? NewPrefs(), commands, seed);
        Assert.DoesNotContain("Error", shown);
        return shown.Split("scene: ");
    }

    public static string NewPrefs()
    {
        string folder = Path.Combine(Path.GetTempPath(), "hostprefs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string Play(string prefs, string commands, int seed = 1, string scene = null)
    {
        string script = Path.GetTempFileName();
        File.WriteAllText(script, commands.Replace("; ", "\n") + "\nquit\n");
        ProcessStartInfo start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Root,
        };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--prefs", prefs, "--seed", seed.ToString(), script })
        {
            start.ArgumentList.Add(arg);
        }
        if (scene != null)
        {
            start.ArgumentList.Add("--scene");
            start.ArgumentList.Add(scene);
        }
        using Process process = Process.Start(start);
        System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        File.Delete(script);
        return output + errors.Result;
    }
}
