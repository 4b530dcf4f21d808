using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// Plays the Unity player's part: builds the boot scene (or, given the argument "sample", the ad
/// SDK's sample screen; given "library", the library example), runs frames in real time and reads
/// one command a line from standard input (see the README).
/// </summary>
public static class Program
{
    const float FrameTime = 1f / 30f;
    // The time a player's finger takes between two inputs, so that commands sent in one go are
    // not refused by the game's input throttle.
    const float FingerTime = 0.2f;

    public static void Main(string[] args)
    {
        Host.Reset();
        if (args.Length > 0 && args[0] == "sample")
        {
            Boot.Sample();
        }
        else if (args.Length > 0 && args[0] == "library")
        {
            Library.Scene();
        }
        else
        {
            Boot.Scene();
        }
        Host.Step(FrameTime);

        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        while (true)
        {
            string command;
            if (lines.TryTake(out command, (int)(FrameTime * 1000)))
            {
                if (!Run(command.Trim()))
                {
                    break;
                }
            }
            else if (lines.IsCompleted)
            {
                break;
            }

            float dt = (float)clock.Elapsed.TotalSeconds;
            clock.Restart();
            Host.Step(Math.Min(dt, 0.1f));
        }
        Host.Quit();
    }

    /// <summary>Runs one command; false when the player quits.</summary>
    static bool Run(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }

        switch (words[0])
        {
            case "show":
                Console.Write(Host.Dump());
                break;
            case "tap":
                Console.WriteLine(Host.Tap(Arg(words, 1)) ? "ok" : "not tapped: missing, or covered by another object");
                Wait(FingerTime);
                break;
            case "type":
                string[] parts = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                Console.WriteLine(Host.Type(Arg(words, 1), Arg(parts, 2)) ? "ok" : "no input field there");
                Wait(FingerTime);
                break;
            case "drag":
                Host.Drag(Number(words, 1), Number(words, 2), Number(words, 3), Number(words, 4));
                Console.WriteLine("ok");
                Wait(FingerTime);
                break;
            case "wait":
                Wait(Number(words, 1));
                Console.WriteLine("ok");
                break;
            case "pause":
                Host.Pause(true);
                break;
            case "resume":
                Host.Pause(false);
                break;
            case "focus":
                Host.Focus(Arg(words, 1) == "1");
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("commands: show, tap <path>, type <path> <text>, drag <x1> <y1> <x2> <y2>, wait <seconds>, pause, resume, focus 0|1, quit");
                break;
        }
        return true;
    }

    /// <summary>Lets that much time pass, frame by frame.</summary>
    static void Wait(float seconds)
    {
        for (float waited = 0f; waited < seconds; waited += FrameTime)
        {
            Thread.Sleep((int)(FrameTime * 1000));
            Host.Step(FrameTime);
        }
    }

    static string Arg(string[] words, int i)
    {
        return words.Length > i ? words[i] : string.Empty;
    }

    static float Number(string[] words, int i)
    {
        float value;
        return float.TryParse(Arg(words, i), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
    }
}
