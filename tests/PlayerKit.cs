using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Launches the game as the player does (Player.Start: the loader scene, then the title), in a
/// fresh data folder, and drives it with the player's typed commands.
/// </summary>
static class PlayerKit
{
    public static string data;

    public static void Launch(GameType gameType = GameType.PopSpinner, string dataFolder = null)
    {
        Prepare(gameType, dataFolder);
        Player.Start(data);
    }

    /// <summary>All of Launch but the start: a clean engine, quiet, with the game's resources.</summary>
    public static void Prepare(GameType gameType = GameType.PopSpinner, string dataFolder = null)
    {
        Engine.Reset();
        Engine.Log = TextWriter.Null;
        Engine.ResourcesPath = Path.Combine(Repository(), "Assets", "Resources");
        ServerData.gameType = gameType;
        data = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Path.GetRandomFileName());
    }

    static string Repository([CallerFilePath] string self = "")
    {
        return Path.GetDirectoryName(Path.GetDirectoryName(self));
    }

    /// <summary>Runs the commands in order and returns what `screen` shows after them.</summary>
    public static string Run(params string[] commands)
    {
        foreach (string command in commands) Player.Run(command);
        return Player.Screenshot();
    }
}
