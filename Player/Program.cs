// The start: does the engine's part that Unity would do (DESIGN.md "The start"): points Resources at the
// output folder, registers the scene builder, loads LoadingScene, runs frames at 60 per second until
// Application.Quit(), and reads the device's commands (click, type, key, hold, scroll, look, wait, show, quit) from
// standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

public static class Program
{
    /// <summary>
    /// Thread-safe queue: the reader thread adds trimmed lines, and the frame loop takes at most
    /// one per frame.
    /// </summary>
    static readonly BlockingCollection<string> commands = new();
    /// <summary>
    /// Frames left until the key in releaseKey is let go. apply sets it and the frame loop counts
    /// it down.
    /// </summary>
    static int holdFrames;

    public static int Main(string[] args)
    {
        EngineHost.resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        // Whenever the host builds a scene, the names of its root objects are printed, inactive
        // ones included.
        EngineHost.sceneBuilder = scene =>
        {
            SceneBuilder.build(scene);
            Console.WriteLine("scene " + scene + ": " + string.Join(", ", UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include,
                FindObjectsSortMode.None).Where(go => go.transform.parent == null).Select(go => go.name)));
        };
        SceneManager.LoadScene("LoadingScene");
        // the first frame builds the scene, the second starts its objects: the device begins after them
        EngineHost.RunFrame();
        EngineHost.RunFrame();

        // ReadLine blocks, so it runs on its own thread and frames keep running. As a background
        // thread, it doesn't keep the process alive after the loop ends.
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
                commands.Add(line.Trim());
            // End of input queues quit, so closing stdin ends the program.
            commands.Add("quit");
        }) { IsBackground = true };
        reader.Start();

        // PLAYER_UNPACED=1 turns off sleeping, so frames run as fast as they can.
        bool paced = Environment.GetEnvironmentVariable("PLAYER_UNPACED") != "1";
        var clock = Stopwatch.StartNew();
        long frame = 0;
        int waitFrames = 0;
        // The key pressed by the last key or hold command, still to be released.
        KeyCode? releaseKey = null;
        while (!EngineHost.quitRequested)
        {
            // After key, holdFrames is 1, so the next iteration releases the key after one frame
            // down. After hold Space 5, the key is down for 5 frames and released at the start of
            // the sixth iteration, which can also take the next command.
            if (releaseKey != null && --holdFrames <= 0)
            {
                EngineHost.SetKey(releaseKey.Value, false);
                releaseKey = null;
            }
            // While waiting, frames still run but no command is taken.
            if (waitFrames > 0)
                waitFrames--;
            else if (commands.TryTake(out var command))
                releaseKey = apply(command, ref waitFrames);

            EngineHost.RunFrame();
            frame++;
            if (paced)
            {
                // Frame n is due at n*1000/60 ms after start. Frame 60 is due at 1000 ms, so if
                // 990 ms have elapsed it sleeps 10. When behind, it doesn't sleep, so later frames
                // catch up rather than drift.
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
        // The verb is the text before the first space, and the rest is trimmed. For example, "hold
        // Space 3" gives hold and "Space 3".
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
                if (!UIDevice.Type(rest))
                    Console.WriteLine("device: no text field for " + rest);
                break;
            case "key":
                if (Enum.TryParse<KeyCode>(rest, out var key))
                {
                    EngineHost.SetKey(key, true);
                    UIDevice.Key(key);
                    // Returning the key lets the loop release it on the next iteration.
                    holdFrames = 1;
                    return key;
                }
                Console.WriteLine("device: no key " + rest);
                break;
            case "hold":
                var holdArgs = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (holdArgs.Length == 2 && Enum.TryParse<KeyCode>(holdArgs[0], out var heldKey) && int.TryParse(holdArgs[1], out holdFrames) && holdFrames > 0)
                {
                    EngineHost.SetKey(heldKey, true);
                    // Keeps the loop from taking another command until the key is released. With 5
                    // frames, this waits 4.
                    waitFrames = holdFrames - 1;
                    return heldKey;
                }
                Console.WriteLine("device: hold needs a key and a number of frames: " + rest);
                break;
            case "scroll":
                // A number that doesn't parse leaves notches at 0.
                float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float notches);
                EngineHost.mouseScrollDelta = new Vector2(0, notches);
                break;
            case "look":
                var delta = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (delta.Length == 2 && float.TryParse(delta[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float dx)
                    && float.TryParse(delta[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float dy))
                    EngineHost.mouseDelta = new Vector2(dx, dy);
                else
                    Console.WriteLine("device: look needs dx and dy: " + rest);
                break;
            case "wait":
                // wait 30 skips taking commands for the next 30 iterations, and a non-number gives
                // 0, meaning no wait.
                int.TryParse(rest, out waitFrames);
                break;
            case "show":
                Console.Write(UIDevice.Show());
                break;
            case "quit":
                // The loop still runs this iteration's frame and then stops.
                Application.Quit();
                break;
            // Blank input lines trim to empty and are ignored.
            case "":
                break;
            default:
                Console.WriteLine("device: unknown command " + verb);
                break;
        }
        return null;
    }
}
