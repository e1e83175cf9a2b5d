/*
 * Checks single rules behind the jobs. It writes small level files, lands balls straight away with
 * Land, and calls Win, Lose, ShowPopup or ProcessPurchase directly instead of playing through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules that the jobs rest on, related cases grouped.</summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// Lets expected rows be written inline, and xUnit compares the array with the grid's
    /// List&lt;int&gt; item by item.
    /// </summary>
    private static int[] Row(params int[] cells)
    {
        return cells;
    }

    [Fact]
    public void LevelFileLinesAreReadByKind()
    {
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Levels", "901.txt");
        // Keyword lines set the mode, limits and stars. Every other non-empty line becomes a grid
        // line split on spaces, so the blank line is skipped and the double space still gives two
        // cells.
        File.WriteAllText(file, "MODE 1/4\nSIZE 8/70\nLIMIT 3/25\nCOLOR LIMIT 5\nSTARS 10/20/30\n1 2 3\n\n4  5\n");
        LevelInfo info = Storage.Instance.GetLevelInfo(901);
        Assert.Equal(LevelMode.FreeTheBlood, info.Mode);
        Assert.Equal(4, info.ModeLimit);
        Assert.Equal(25, info.BallLimit);
        Assert.Equal(5, info.BallTypeLimit);
        Assert.Equal(new[] { 10, 20, 30 }, new[] { info.Star1, info.Star2, info.Star3 });
        Assert.Equal(new[] { new List<int> { 1, 2, 3 }, new List<int> { 4, 5 } }, info.BallsGrid);

        // A MODE with no target reads as ClearTheTop with a target of 0, and a file with no grid
        // lines gives an empty grid.
        File.WriteAllText(file, "MODE 1\nLIMIT 0/7\n");
        info = Storage.Instance.GetLevelInfo(901);
        Assert.Equal(LevelMode.ClearTheTop, info.Mode);
        Assert.Equal(0, info.ModeLimit);
        Assert.Empty(info.BallsGrid);
    }

    [Fact]
    public void AGroupOfThreePopsTwoDoNotAndMarkedNeighboursOfANuclearNeverJoin()
    {
        // Two 1s plus the landed Ap make three, so they pop. A single 1 plus the landed ball makes
        // two, so both stay.
        PlayGrid(LevelMode.ClearTheTop, 1, "1 1 0 2 2 2 2 2");
        Land(BallType.Ap, 0, 2);
        Assert.Equal(Row(0, 0, 0, 2, 2, 2, 2, 2), Grid[0]);

        PlayGrid(LevelMode.ClearTheTop, 1, "1 0 2 2 2 2 2 2");
        Land(BallType.Ap, 0, 1);
        Assert.Equal(Row(1, 1, 2, 2, 2, 2, 2, 2), Grid[0]);

        PlayGrid(LevelMode.ClearTheTop, 1, "1 1 16 2 2 2 2 2");
        Land(BallType.Ap, 1, 0);
        Assert.Equal(Row(1, 1, 16, 2, 2, 2, 2, 2), Grid[0]);
        Assert.Equal(1, Grid[1][0]);
        Assert.Contains(new GridCell(0, 1), (List<GridCell>)Scene.Get(s.level, "radioactiveBubbles"));
    }

    [Fact]
    public void CutOffBubblesFallAndFreeTheBloodAlsoDropsBloodWithNoOrdinaryNeighbour()
    {
        PlayGrid(LevelMode.ClearTheTop, 1, "1 1 0 2 2 2 2 2", "3 0 0 0 0 0 0 0");
        Bubble cutOff = Array.Find(s.ballsContainer.GetComponentsInChildren<Bubble>(), b => b.transform.position.y < 3.9f);
        Land(BallType.Ap, 0, 2);
        Assert.Equal(0, Grid[1][0]);
        Assert.Equal(BallState.Fall, cutOff.ballState);

        // The same layout is played in both modes. In FreeTheBlood the 8 under the 9 is cleared
        // once the 1s pop; in ClearTheTop it stays.
        PlayGrid(LevelMode.FreeTheBlood, 2, "2 2 9 1 1 0 0 0", "0 0 8 0 0 0 0 0");
        Land(BallType.Ap, 0, 5);
        Assert.Equal(Row(2, 2, 9, 0, 0, 0, 0, 0), Grid[0]);
        Assert.Equal(0, Grid[1][2]);

        PlayGrid(LevelMode.ClearTheTop, 2, "2 2 9 1 1 0 0 0", "0 0 8 0 0 0 0 0");
        Land(BallType.Ap, 0, 5);
        Assert.Equal(8, Grid[1][2]);

        // A nuclear bubble is no blood: cut off, it falls and the target count stays.
        PlayGrid(LevelMode.ClearTheTop, 2, "2 2 0 0 0 0 0 0", "3 8 0 0 0 0 0 0", "16 0 0 0 0 0 0 0");
        Bubble nuclear = Array.Find(s.ballsContainer.GetComponentsInChildren<Bubble>(), b => b.ballType == BallType.Nuclear);
        Land(BallType.An, 0, 2);
        Assert.Equal(BallState.Fall, nuclear.ballState);
        Assert.Equal(1, (int)Scene.Get(s.level, "currentModeCount"));
    }

    [Fact]
    public void ABallLandsInItsRoundedCellWhenFreeAndAttachedElseInTheClosestSuchCell()
    {
        PlayGrid(LevelMode.ClearTheTop, 1, "1 1 2 2 2 2 0 0");
        Land(BallType.ABp, 0, 6);
        Assert.Equal(3, Grid[0][6]);
        Land(BallType.ABp, 0, 0);
        Assert.Equal(Row(3, 0, 0, 0, 0, 0, 0, 0), Grid[1]);

        // A level of fewer lines than 70 is searched only as far as it goes.
        PlayGrid(LevelMode.ClearTheTop, 1, "1 1 2 2 2 2 0 0");
        Grid.RemoveRange(2, Grid.Count - 2);
        Land(BallType.ABp, 0, 0);
        Assert.Equal(Row(3, 0, 0, 0, 0, 0, 0, 0), Grid[1]);
    }

    [Fact]
    public void AUniversalBallTakesTheColourOfANeighbourWhoseGroupWouldPop()
    {
        PlayGrid(LevelMode.ClearTheTop, 1, "2 1 1 3 3 0 0 0");
        Land(BallType.On, 1, 0);
        Assert.Equal(Row(2, 0, 0, 3, 3, 0, 0, 0), Grid[0]);
        Assert.Equal(0, Grid[1][0]);
    }

    [Fact]
    public void ScoreGrowsWithTheGroupAndStarsFollowTheThresholds()
    {
        Act("tap 1", "play");
        var score = (ScoreController)Scene.Get(s.level, "scoreController");
        // The sums fit 10 × n × 1.1^n, rounded: 3 balls give 40, reaching the first threshold, and
        // 1 ball gives 11, for 51. The next 40 gives 91, past 80, for two stars. The last 40 gives
        // 131, equal to the third threshold, for three stars.
        score.InitializeScore(40, 80, 131);
        score.AddScore(3, Vector3.zero);
        Assert.Equal(40, score.score);
        Assert.Equal(1, score.starsCount);
        score.AddScore(1, Vector3.zero);
        Assert.Equal(51, score.score);
        score.AddScore(3, Vector3.zero);
        Assert.Equal(2, score.starsCount);
        score.AddScore(3, Vector3.zero);
        Assert.Equal(3, score.starsCount);
        Assert.Equal("Stars3", Find<Image>("StarsBar").sprite.name);
        Assert.Equal("131", TextOf("ScoreText"));
    }

    [Fact]
    public void OnlyABetterScoreIsSavedAndUnlockingStopsAt50()
    {
        // A lower score is not saved, and its stars are not saved either. A higher score saves its
        // stars even when they are fewer. Winning level 50 leaves the stored level at 50.
        s.main.Win(false, 100, 2);
        s.main.Win(false, 90, 3);
        Assert.Equal(100, Storage.Instance.GetLevelScore(1));
        Assert.Equal(2, Storage.Instance.GetLevelStars(1));
        s.main.Win(false, 150, 1);
        Assert.Equal(1, Storage.Instance.GetLevelStars(1));
        Assert.Equal(2, Storage.Instance.Level);
        Storage.Instance.Level = 50;
        s.main.currentLevel = 50;
        s.main.Win();
        Assert.Equal(50, Storage.Instance.Level);
    }

    [Fact]
    public void AWinWithTheLastShotBeatsRunningOutOfShots()
    {
        Act("tap 1", "play");
        Level.BallLimit = 1;
        Act("shoot -1.9 3");
        Assert.True(s.winScreen.activeSelf);
        Assert.False(s.loseScreen.activeSelf);
    }

    [Fact]
    public void AnAdEveryThirdFinishedGameAndNoneAfterNoAds()
    {
        // GameCount starts at 0, so of five losses only the third shows an ad. The sixth loss
        // would show one, but NoAds stops it.
        for (int i = 0; i < 5; i++)
        {
            s.main.Lose();
        }
        Assert.Single(Output.Split('\n'), l => l.StartsWith("Interstitial ad shown"));
        Storage.Instance.NoAds = true;
        s.main.Lose();
        Assert.Single(Output.Split('\n'), l => l.StartsWith("Interstitial ad shown"));
    }

    [Fact]
    public void OnlyOnePopupIsRememberedAndTheMenuClearsTheHistory()
    {
        // Hiding donate brings back the cookie popup with the filter. Hiding cookie then leaves no
        // popup to restore, while the shop, shown first, stays active.
        s.main.ShowPopup(s.shopPopup);
        s.main.ShowPopup(s.cookiePopup);
        s.main.ShowPopup(s.donatePopup);
        s.main.HidePopup();
        Assert.True(s.popupFilter.activeSelf);
        s.main.HidePopup();
        Assert.False(s.cookiePopup.activeSelf || s.popupFilter.activeSelf);
        Assert.True(s.shopPopup.activeSelf);

        Act("show win", "show lose", "menu", "back");
        Assert.True(s.menuScreen.activeSelf);
    }

    [Fact]
    public void ACompletedPurchaseGrantsItsProduct()
    {
        // The four coin packs add 10, 30, 50 and 100, which makes 190. Each booster bought adds 3
        // to the starting 3.
        Func<string, PurchaseEventArgs> bought = name => new PurchaseEventArgs(new UnityEngine.Purchasing.Product(
            new ProductDefinition("com.example.bubbles." + name, ProductType.Consumable)));
        foreach (string coins in new[] { "coins10", "coins30", "coins50", "coins100" })
        {
            Assert.Equal(PurchaseProcessingResult.Complete, s.purchaser.ProcessPurchase(bought(coins)));
        }
        Assert.Equal(190, Storage.Instance.Coins);
        s.purchaser.ProcessPurchase(bought("noads"));
        Assert.True(Storage.Instance.NoAds);
        Assert.False(s.menuScreen.transform.Find("NoAdsButton").gameObject.activeSelf);
        foreach (string charity in new[] { "charity1", "charity5", "charity10" })
        {
            PlayerPrefs.SetInt("Charity", 0);
            s.purchaser.ProcessPurchase(bought(charity));
            Assert.True(Storage.Instance.Charity);
        }
        Assert.True(s.menuScreen.transform.Find("CharityIcon").gameObject.activeSelf);
        foreach (string booster in new[] { "cookie", "irradiate", "universal" })
        {
            s.purchaser.ProcessPurchase(bought(booster));
        }
        Assert.Equal(new[] { 6, 6, 6 }, new[] { Storage.Instance.Cookie, Storage.Instance.Irradiate, Storage.Instance.Universal });
    }

    [Fact]
    public void GridCellsAreEqualByPositionAndBoolPrefsReadAnyNonZeroAsTrue()
    {
        // Cells compare by line and column, so (1, 2) and (2, 1) differ.
        Assert.True(new GridCell(1, 2) == new GridCell(1, 2));
        Assert.True(new GridCell(1, 2).Equals((object)new GridCell(1, 2)));
        Assert.True(new GridCell(1, 2) != new GridCell(2, 1));
        Assert.False(new GridCell(1, 2).Equals(null));

        // The default is returned while the key is unset, and any stored non-zero int reads as
        // true.
        var flag = new PlayerPrefsBool("Flag", true);
        Assert.True(flag.Value);
        PlayerPrefs.SetInt("Flag", 0);
        Assert.False(flag.Value);
        PlayerPrefs.SetInt("Flag", 5);
        Assert.True(flag.Value);
    }
}
