/*
 * Runs the game for a fixed span of game time, prints the screen as text and leaves; the save
 * folder comes from --saves, else GAME_SAVES, else a saves folder in the working directory.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

// The start: `dotnet run --project host -- [seconds of game time] [--saves FOLDER]` (or GAME_SAVES=FOLDER).
public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = 120f;
        string saves = Environment.GetEnvironmentVariable("GAME_SAVES") ?? Path.Combine(Directory.GetCurrentDirectory(), "saves");
        for (int i = 0; i < args.Length; i++)
        {
            // --saves takes the next argument as the folder; any other argument is read as seconds
            // in invariant culture, and the last one wins.
            if (args[i] == "--saves") saves = args[++i];
            else seconds = float.Parse(args[i], CultureInfo.InvariantCulture);
        }
        GameStart.Boot(saves);
        EngineLoop.RunFor(seconds);
        Console.WriteLine("== Screen");
        Console.Write(GameStart.Screen());
        GameStart.Leave();
        return 0;
    }
}
