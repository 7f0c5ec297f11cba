// Runs the host (the game's start) as its own process with a command script, and returns what it printed.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

public static class HostRun
{
    // The repository's root: the host is started there, so the game finds src/Assets/Resources.
    public static readonly string Root = Path.GetFullPath(Path.Combine(Here(), ".."));

    private static string Here([CallerFilePath] string file = null)
    {
        return Path.GetDirectoryName(file);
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
