// Stand-in for the Unity player: starts the game and feeds it the commands typed on standard input.
using System;
using UnityEngine;

static class Program
{
    static void Main(string[] args)
    {
        Scenes.register();
        Commands.load(args.Length > 0 ? args[0] : "MainMenu");
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            if (!Commands.execute(line))
                break;
        }
    }
}
