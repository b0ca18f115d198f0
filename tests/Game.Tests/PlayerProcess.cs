using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public class PlayerRun
{
    public string output;
    public string errors;
    public int exitCode;

    // The n-th printed UI tree of a run (0 is the first `show`).
    public string shown(int n)
    {
        var parts = output.Split("> show\n");
        string tree = parts[n + 1];
        int next = tree.IndexOf("\n> ");
        return next < 0 ? tree : tree.Substring(0, next);
    }
}

/// <summary>
/// Starts the Player as a user does: its own HOME with a Documents folder, device commands on standard input.
/// </summary>
public static class PlayerProcess
{
    public static string newHome()
    {
        var home = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        return home;
    }

    // the Player with its own HOME, unpaced, its standard streams redirected
    public static ProcessStartInfo start(string home, params string[] operation)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = home,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        if (operation.Length > 0)
        {
            start.ArgumentList.Add("--");
            foreach (var arg in operation)
                start.ArgumentList.Add(arg);
        }
        start.Environment["HOME"] = home;
        start.Environment["PLAYER_UNPACED"] = "1";
        return start;
    }

    public static PlayerRun run(string home, string input, params string[] operation)
    {
        using var process = Process.Start(start(home, operation));
        Task<string> output = process.StandardOutput.ReadToEndAsync();
        Task<string> errors = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        if (!process.WaitForExit(120_000))
        {
            process.Kill(true);
            throw new TimeoutException("the Player did not end: " + output.Result);
        }
        return new PlayerRun { output = output.Result, errors = errors.Result, exitCode = process.ExitCode };
    }
}
