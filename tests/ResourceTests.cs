/*
 * Parses the shipped level files and blood facts with only Engine.Reset and a new Storage, without
 * a scene.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ResourceTests
{
    [Fact]
    public void EveryLevelFileParsesToAPlayableGrid()
    {
        Engine.Reset();
        Storage storage = new GameObject("Storage").AddComponent<Storage>();
        for (int level = 1; level <= 50; level++)
        {
            LevelInfo info = storage.GetLevelInfo(level);
            Assert.Equal(70, info.BallsGrid.Count);
            Assert.All(info.BallsGrid, row => Assert.Equal(8, row.Count));
            // Blood is counted as the values from Blood1 to Blood8. Each target must lie between 1
            // and that count, and the star thresholds must rise strictly. Fact N is line N, at
            // index N-1.
            int blood = info.BallsGrid.Sum(row => row.Count(v => v >= (int)BallType.Blood1 && v <= (int)BallType.Blood8));
            Assert.InRange(info.ModeLimit, 1, blood);
            Assert.True(info.BallLimit > 0 && info.Star1 > 0 && info.Star1 < info.Star2 && info.Star2 < info.Star3);
        }
    }

    [Fact]
    public void BloodFactOfLevelNIsLineN()
    {
        string[] lines = File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Content", "BloodFacts.txt"));
        Assert.Equal(50, lines.Length);
        Assert.Equal(lines[0], TextManager.GetBloodFact(1));
        Assert.Equal(lines[49], TextManager.GetBloodFact(50));
    }
}
