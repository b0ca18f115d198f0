// The start: does the engine's part that Unity would do (DESIGN.md "The start"): points Resources at the
// output folder, registers the scene builder, loads LoadingScene, runs frames at 60 per second until
// Application.Quit(), and reads the device's commands (click, type, key, wait, show, quit) from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

public static class Program
{
    static readonly BlockingCollection<string> commands = new();

    public static int Main(string[] args)
    {
        EngineHost.resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        EngineHost.sceneBuilder = SceneBuilder.build;
        SceneManager.LoadScene("LoadingScene");
        // the first frame builds the scene, the second starts its objects: the device begins after them
        EngineHost.RunFrame();
        EngineHost.RunFrame();

        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
                commands.Add(line.Trim());
            commands.Add("quit");
        }) { IsBackground = true };
        reader.Start();

        bool paced = Environment.GetEnvironmentVariable("PLAYER_UNPACED") != "1";
        var clock = Stopwatch.StartNew();
        long frame = 0;
        int waitFrames = 0;
        KeyCode? releaseKey = null;
        while (!EngineHost.quitRequested)
        {
            if (releaseKey != null)
            {
                EngineHost.SetKey(releaseKey.Value, false);
                releaseKey = null;
            }
            if (waitFrames > 0)
                waitFrames--;
            else if (commands.TryTake(out var command))
                releaseKey = apply(command, ref waitFrames);

            EngineHost.RunFrame();
            frame++;
            if (paced)
            {
                long due = frame * 1000 / 60 - clock.ElapsedMilliseconds;
                if (due > 0)
                    Thread.Sleep((int)due);
            }
        }
        return 0;
    }

    static KeyCode? apply(string command, ref int waitFrames)
    {
        Console.WriteLine("> " + command);
        int space = command.IndexOf(' ');
        string verb = space < 0 ? command : command.Substring(0, space);
        string rest = space < 0 ? "" : command.Substring(space + 1).Trim();
        switch (verb)
        {
            case "click":
                var element = UIDevice.FindClickable(rest);
                if (element == null)
                    Console.WriteLine("device: nothing to click named " + rest);
                else
                    UIDevice.Click(element);
                break;
            case "type":
                int split = rest.IndexOf(' ');
                string name = split < 0 ? rest : rest.Substring(0, split);
                if (!UIDevice.Type(name, split < 0 ? "" : rest.Substring(split + 1)))
                    Console.WriteLine("device: no text field named " + name);
                break;
            case "key":
                if (Enum.TryParse<KeyCode>(rest, out var key))
                {
                    EngineHost.SetKey(key, true);
                    return key;
                }
                Console.WriteLine("device: no key " + rest);
                break;
            case "wait":
                int.TryParse(rest, out waitFrames);
                break;
            case "show":
                Console.Write(UIDevice.Show());
                break;
            case "quit":
                Application.Quit();
                break;
            case "":
                break;
            default:
                Console.WriteLine("device: unknown command " + verb);
                break;
        }
        return null;
    }
}
