// Shared by the tests: the engine stand-in is one static world, so tests run one at a time, and each
// launches the game through the start's own code (example/Program.cs, example/Scenes.cs).
using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Launch
{
    // Starts the game on new saves (or on DATA) with the given level content, and runs it into level 001.
    public static string Game(Action content = null, string data = null)
    {
        // Must be set before Program.Launch builds the scenes; null selects the default content.
        Scenes.Content = content ?? Scenes.DefaultContent;
        data = Program.Launch(data);
        Until("Alive");
        return data;
    }

    // Runs input-file commands (one per string, words split by spaces) as the start does; fails on one that cannot run.
    public static void Run(params string[] commands)
    {
        // Words are split on single spaces, so a double space yields an empty word.
        foreach (var c in commands)
            Assert.True(Program.Run(c.Split(' ')), c);
    }

    // Runs frames until the start's condition (a GameState name, "ingame" or "map") holds; fails after MAX frames.
    public static void Until(string what, int max = 600)
    {
        // The result of "until" is not checked here; the condition is tested again below, so
        // running out of frames fails with the condition's name.
        Program.Run("until", what, max.ToString());
        Assert.True(Program.Condition(what)(), what + " not reached");
    }
}
