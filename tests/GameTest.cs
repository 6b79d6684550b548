using UnityEngine;
using Xunit;

// The engine stand-in's state is global: tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the example's scene and hosts a game, as a player starts it; input goes through the example's commands.
/// </summary>
public abstract class GameTest
{
    protected Game game;

    protected GameTest()
    {
        Debug.unityLogger.logEnabled = false;
    }

    protected Player player => game.player;

    protected Game Host(int seed = 42)
    {
        game = Scene.Load(seed);
        Program.Run("host");
        return game;
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Run(command);
        }
    }
}
