using System;
using System.IO;
using GooglePlayGames;
using UnityEngine;

/// <summary>
/// The start: --data DIR (the device's data folder), --cloud DIR (the saved-games cloud folder,
/// DIR/cloud by default) and --server URL (the game server; none: a loopback address where no
/// server answers, so the game boots from its bundled config). Builds the main scene and plays
/// the commands read from stdin.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string data = null, cloud = null, server = "http://127.0.0.1:9";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--data": data = args[i + 1]; break;
                case "--cloud": cloud = args[i + 1]; break;
                case "--server": server = args[i + 1]; break;
                default: return Usage();
            }
        }
        if (data == null || args.Length % 2 != 0) return Usage();

        Host.DataPath = data;
        PlayGamesPlatform.CloudFolder = Path.GetFullPath(cloud ?? Path.Combine(Host.DataPath, "cloud"));
        Directory.CreateDirectory(PlayGamesPlatform.CloudFolder);
        MainScene.Build(server);
        HostConsole.Run(Console.In, Console.Out);
        return 0;
    }

    static int Usage()
    {
        Console.Error.WriteLine("usage: start --data DIR [--cloud DIR] [--server http://127.0.0.1:PORT]");
        return 2;
    }
}
