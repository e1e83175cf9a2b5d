using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A fresh scene built by the example, fresh PlayerPrefs, seeded random numbers and the console
/// captured, so that the stand-ins' prints can be read back.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected Scene s;
    protected Player player;
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter console = Console.Out;

    protected GameTest()
    {
        Console.SetOut(output);
        PlayerPrefs.DeleteAll();
        Reload();
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }

    /// <summary>Loads the scene again, keeping PlayerPrefs, as a new start of the game.</summary>
    protected void Reload()
    {
        UnityEngine.Random.InitState(1);
        s = Scene.Load();
        player = new Player(s);
        Engine.Frame();
    }

    protected string Output { get { return output.ToString(); } }

    protected void Act(params string[] actions)
    {
        foreach (string action in actions)
        {
            Assert.True(player.Act(action), action);
        }
    }

    protected static T Find<T>(string name) where T : Component
    {
        return UnityEngine.Object.FindObjectsOfType<T>().First(c => c.name == name);
    }

    protected static string TextOf(string name)
    {
        return Find<Text>(name).text;
    }

    protected List<List<int>> Grid { get { return Level.BallsGrid; } }

    protected LevelInfo Level { get { return (LevelInfo)Scene.Get(s.level, "levelInfo"); } }

    protected Bubble Loaded(string field = "playerBall")
    {
        var ball = (GameObject)Scene.Get(s.level, field);
        return ball == null ? null : ball.GetComponent<Bubble>();
    }

    /// <summary>Plays a level made for the test from the given top lines, padded to 70 lines of 8.</summary>
    protected void PlayGrid(LevelMode mode, int target, params string[] lines)
    {
        var text = new List<string> { "MODE " + (int)mode + "/" + target, "SIZE 8/70", "LIMIT 0/10", "COLOR LIMIT 3", "STARS 100/200/300" };
        text.AddRange(lines);
        text.AddRange(Enumerable.Repeat("0 0 0 0 0 0 0 0", 70 - lines.Length));
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Levels", "900.txt"), string.Join("\n", text));
        s.main.ShowLevelInfo(900);
        s.main.PlayCurrentLevel();
        Engine.Frame();
    }

    /// <summary>Lands a ball of the given type at the cell's position, as a contact with the grid does.</summary>
    protected void Land(BallType type, int line, int col)
    {
        var ball = UnityEngine.Object.Instantiate((GameObject)Scene.Get(s.level, "ballPrefab"), s.level.transform);
        ball.GetComponent<Bubble>().ballType = type;
        ball.transform.position = Scene.GridStart + s.ballsContainer.position
            + new Vector3(col * Scene.StepX + (line % 2 == 0 ? 0 : Scene.StepX / 2), -line * Scene.StepY, 0);
        s.level.SetBallOnGrid(ball, null);
    }
}
