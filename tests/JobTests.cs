/*
 * Drives the game through the example's scene with action strings and direct calls, then checks
 * what the screens, grid, storage and captured output show. Each test starts from GameTest's fresh
 * scene and cleared PlayerPrefs. Tests that need saved progress set PlayerPrefs and call Reload,
 * and tests that need a set layout write level 900 through PlayGrid. Output collects what the game
 * prints, such as sound names, ads and URLs, so several checks search that text. Engine.Frame and
 * Engine.Run pass time so that animations, flights and timers act between steps.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One test for each job in shared/JOBS.md, through the example's scene and actions.</summary>
public class JobTests : GameTest
{
    /// <summary>
    /// Finds the level button under s.levels by its number used as a name, or a named child of that
    /// button, and returns the name of its Image's sprite.
    /// </summary>
    private string LevelSprite(int level, string child = null)
    {
        Transform button = s.levels.Find(level.ToString());
        return (child == null ? button : button.Find(child)).GetComponent<Image>().sprite.name;
    }

    [Fact]
    public void Job01_StartShowsTheMenuWithMapThemeAndSavedSettings()
    {
        // From cleared PlayerPrefs only level 1 is open, and level 2's button is locked and
        // disabled. The no-ads button shows, no charity image shows, and volume is full.
        Assert.True(s.menuScreen.activeSelf && !s.gameScreen.activeSelf && !s.camera.gameObject.activeSelf);
        Assert.Equal("Current", LevelSprite(1));
        Assert.Equal("Locked", LevelSprite(2));
        Assert.False(s.levels.Find("2").GetComponent<Button>().enabled);
        Assert.Equal("Poster0", Find<Image>("Poster").sprite.name);
        Assert.NotNull(GameObject.FindObjectsOfType<CharacterAnimation>().Single(c => c.name == "Recipient0(Clone)"));
        Assert.NotNull(GameObject.FindObjectsOfType<EyeBlinking>().Single(c => c.name == "Donor0(Clone)"));
        Assert.True(Find<Image>("NoAdsButton").gameObject.activeSelf);
        Assert.DoesNotContain(GameObject.FindObjectsOfType<Image>(), i => i.name.StartsWith("Charity"));
        Assert.Equal(1f, AudioListener.volume);

        // Saved values are set before Reload so that the new start reads them. Level 3 makes level
        // 3 current and level 1 done. Stars-1 sets level 1's rating. NoAds, Charity and a Sound of
        // 0 hide the ad button, show two charity images and mute the game.
        PlayerPrefs.SetInt("Level", 3);
        PlayerPrefs.SetInt("Stars-1", 2);
        PlayerPrefs.SetInt("NoAds", 1);
        PlayerPrefs.SetInt("Charity", 1);
        PlayerPrefs.SetInt("Sound", 0);
        Reload();
        Assert.Equal("Done", LevelSprite(1));
        Assert.Equal("Rating2", LevelSprite(1, "Rating"));
        Assert.Equal("Current", LevelSprite(3));
        Assert.DoesNotContain(GameObject.FindObjectsOfType<Image>(), i => i.name == "NoAdsButton");
        Assert.Equal(2, GameObject.FindObjectsOfType<Image>().Count(i => i.name.StartsWith("Charity")));
        Assert.Equal(0f, AudioListener.volume);
    }

    [Fact]
    public void Job02_LevelInfoShowsTheLevelAndALockedButtonDoesNothing()
    {
        // Level 1's best score and stars are stored before the tap so that the popup shows them.
        // Level 2 is locked on a fresh start, so tapping it must leave the popup closed.
        PlayerPrefs.SetInt("Score-1", 250);
        PlayerPrefs.SetInt("Stars-1", 1);
        Act("tap 2");
        Assert.False(s.levelInfoPopup.activeSelf);
        Act("tap 1");
        Assert.True(s.levelInfoPopup.activeSelf);
        Assert.Equal("1", TextOf("LevelNumber"));
        Assert.Equal("250", TextOf("BestScore"));
        Assert.Equal("Stars1", Find<Image>("LevelStars").sprite.name);
        Assert.Equal("FreeTheBloodIcon", Find<Image>("ModeIcon").sprite.name);
        Assert.Equal("Free the blood", TextOf("ModeText"));
    }

    [Fact]
    public void Job03_PlayBuildsTheLevel()
    {
        // The line check and the count of 15 come from level 1's file. The texts show its 10 shots
        // and a blood target of 1 with none freed.
        Act("tap 1", "play");
        Assert.True(s.gameScreen.activeSelf && !s.menuScreen.activeSelf && s.camera.gameObject.activeSelf);
        Assert.Equal(new[] { 1, 8, 1, 2, 2, 2, 2, 0 }, Grid[1]);
        Assert.Equal(15, s.ballsContainer.GetComponentsInChildren<Bubble>().Length);
        Assert.Equal("10", TextOf("Shots"));
        Assert.Equal("0/1", TextOf("Blood"));
        Assert.Equal("0", TextOf("ScoreText"));
        Assert.NotNull(Loaded());
        Assert.NotNull(Loaded("nextPlayerBall"));
    }

    [Fact]
    public void Job04_AimLaysDotsBentAtTheWallAndAReleaseBelowCancels()
    {
        // The press starts at (0, -3) in world units and is then dragged up and left toward the
        // wall. Half a second of frames lets the arrow, the dots and the ninja follow the aim.
        Act("tap 1", "play");
        Input.mousePosition = s.camera.WorldToScreenPoint(new Vector3(0, -3, 0));
        Input.mouseButtonHeld = true;
        Engine.Frame();
        Input.mousePosition = s.camera.WorldToScreenPoint(new Vector3(-2.4f, -1, 0));
        Engine.Run(0.5f);
        Transform[] dots = (Transform[])Scene.Get(s.level, "pointers");
        Assert.True(Find<Image>("Arrow").gameObject.activeSelf);
        Assert.Equal(44f, Find<Image>("Arrow").transform.localEulerAngles.z, 0);
        // The path bends where x first grows after falling. turn is the first dot to the right of
        // the one before it, so that earlier dot must lie near the left wall.
        int turn = Enumerable.Range(1, 10).First(i => dots[i].localPosition.x > dots[i - 1].localPosition.x);
        Assert.InRange(dots[turn - 1].localPosition.x, -2.4f, -1.5f);
        Assert.InRange(dots[turn].localPosition.x, -2.4f, 0f);
        Assert.InRange(s.ninja.eulerAngles.z, 1f, 89f);

        Bubble loaded = Loaded();
        // Dragging below the shooting point before release cancels the shot. The same ball stays
        // loaded and the limit stays at 10.
        Input.mousePosition = s.camera.WorldToScreenPoint(new Vector3(0, -4, 0));
        Engine.Frame();
        Input.mouseButtonHeld = false;
        Engine.Run(2);
        Assert.Same(loaded, Loaded());
        Assert.Equal(10, Level.BallLimit);
    }

    [Fact]
    public void Job05_AShotFliesLandsAndLoadsTheNextBall()
    {
        Act("tap 1", "play");
        Bubble next = Loaded("nextPlayerBall");
        Act("shoot 1.5 2");
        Assert.Equal(1, Grid[2].Count(v => v == (int)Loaded().ballType || v > 0));
        Assert.Equal(9, Level.BallLimit);
        Assert.Equal("9", TextOf("Shots"));
        Assert.Same(next, Loaded());
        Assert.NotNull(Loaded("nextPlayerBall"));
    }

    [Fact]
    public void Job06_ALandingPopsTheGroupDropsLooseBubblesAndFreesBlood()
    {
        PlayGrid(LevelMode.ClearTheTop, 2, "1 1 1 1 2 2 2 2", "1 8 1 2 2 8 2 0", "0 0 3 0 0 0 0 0");
        Loaded().ballType = BallType.Ap;
        Act("shoot -1.9 3");
        Assert.Equal(new[] { 0, 0, 0, 0, 2, 2, 2, 2 }, Grid[0]);
        Assert.Equal(new[] { 0, 0, 0, 2, 2, 8, 2, 0 }, Grid[1]);
        Assert.All(Grid[2], v => Assert.Equal(0, v));
        Assert.Equal("1/2", TextOf("Blood"));
        // 7 popped and 2 fell: 10 x 9 x 1.1^9.
        Assert.Equal("212", TextOf("ScoreText"));
        // The score of 212 lies between the 200 and 300 thresholds that PlayGrid writes, so the
        // bar shows two stars.
        Assert.Equal("Stars2", Find<Image>("StarsBar").sprite.name);
        Assert.Contains("Sound: BubbleDestroy", Output);
        Assert.Contains("Sound: BubbleDrop", Output);
        // The freed blood animates over frames, so the sprite only has to leave Blood0 once within
        // 100 frames.
        bool bleeds = false;
        for (int i = 0; i < 100; i++)
        {
            Engine.Frame();
            bleeds |= Find<Image>("Blood").sprite.name != "Blood0";
        }
        Assert.True(bleeds);
        Assert.Contains("Sound: BloodDrop", Output);
    }

    [Fact]
    public void Job07_SwapExchangesCurrentAndNextBall()
    {
        Act("tap 1", "play");
        Bubble current = Loaded();
        Bubble next = Loaded("nextPlayerBall");
        Act("swap");
        Assert.Same(next, Loaded());
        Assert.Same(current, Loaded("nextPlayerBall"));
        Assert.Equal(s.startPointPlayer.position, next.transform.position);
    }

    [Fact]
    public void Job08_BoostersAddShotsRemoveNuclearAndLoadAUniversalBall()
    {
        PlayerPrefs.SetInt("Level", 2);
        Reload();
        Act("tap 2", "play", "cookie");
        Engine.Run(1);
        Assert.Equal("13", TextOf("Shots"));
        Assert.Equal(2, Storage.Instance.Cookie);
        Assert.Contains(16, Grid[2]);
        Act("irradiate");
        Assert.DoesNotContain(16, Grid[2]);
        Assert.Empty((System.Collections.Generic.List<GridCell>)Scene.Get(s.level, "radioactiveBubbles"));
        Assert.Equal(2, Storage.Instance.Irradiate);
        Act("universal");
        Assert.Equal(BallType.On, Loaded().ballType);
        Assert.True(Loaded().transform.Find("UniversalEffect").gameObject.activeSelf);
        Assert.Equal(2, Storage.Instance.Universal);
    }

    [Fact]
    public void Job08_ABoosterWithNoneLeftOpensItsOfferAndNoneIsTakenWhileTheLevelCannotPlay()
    {
        // With no cookies stored, the booster opens its offer instead and the limit stays at 10.
        // Once canPlay is false, the other two boosters neither spend their count nor open a
        // popup.
        PlayerPrefs.SetInt("Cookie", 0);
        Act("tap 1", "play", "cookie");
        Assert.True(s.cookiePopup.activeSelf);
        Assert.Equal(10, Level.BallLimit);
        Act("close");
        s.level.canPlay = false;
        Act("irradiate", "universal");
        Assert.Equal(3, Storage.Instance.Irradiate);
        Assert.Equal(3, Storage.Instance.Universal);
        Assert.False(s.irradiatePopup.activeSelf || s.universalPopup.activeSelf);
    }

    [Fact]
    public void Job09_WinningShowsTheWinScreenUnlocksTheNextLevelAndSavesTheBest()
    {
        // Level 1's blood target is 1, so this single shot wins. It saves the best score and three
        // stars and unlocks level 2.
        Act("tap 1", "play", "shoot -1.9 3");
        Assert.True(s.winScreen.activeSelf);
        Assert.Equal(TextManager.GetBloodFact(1), TextOf("WinBloodFact"));
        Assert.Equal("WinStars3", Find<Image>("WinStars").sprite.name);
        Assert.Equal(2, Storage.Instance.Level);
        // 171 for the pop and the freed blood, then 9 unspent shots thrown off at 11 each.
        Assert.Equal(270, Storage.Instance.GetLevelScore(1));
        Assert.Equal(3, Storage.Instance.GetLevelStars(1));
        Act("menu");
        Assert.Equal("Done", LevelSprite(1));
        Assert.Equal("Current", LevelSprite(2));

        // Two blood bubbles freed by one pop pass a target of one, and the level is still won.
        PlayGrid(LevelMode.ClearTheTop, 1, "1 1 1 1 2 2 2 2", "8 8 0 0 0 0 0 0");
        s.main.currentLevel = 2;
        Loaded().ballType = BallType.Ap;
        Act("shoot -0.5 3");
        // Both freed bloods are counted, giving 2 against a target of 1, and the win still shows.
        Assert.Equal(2, (int)Scene.Get(s.level, "currentModeCount"));
        Assert.True(s.winScreen.activeSelf);
    }

    [Fact]
    public void Job10_SpendingTheLastShotWithoutAWinShowsTheLoseScreen()
    {
        // Eight shots at the same spot end without a win, so the lose screen shows and the stored
        // level stays 2.
        PlayerPrefs.SetInt("Level", 2);
        Reload();
        Act("tap 2", "play");
        for (int i = 0; i < 8; i++)
        {
            Act("shoot 1.8 2.5");
        }
        Assert.True(s.loseScreen.activeSelf);
        Assert.Equal(TextManager.GetBloodFact(2), TextOf("LoseBloodFact"));
        Assert.Equal(2, Storage.Instance.Level);
    }

    [Fact]
    public void Job11_EveryThirdFinishedGameShowsAnAd()
    {
        // GameCount starts at 1, so the first win is the second finished game and shows no ad. The
        // second win makes three and shows one. Three more losses reach six, the next multiple of
        // three.
        PlayerPrefs.SetInt("GameCount", 1);
        Act("platform iphone", "tap 1", "play", "shoot -1.9 3");
        Assert.DoesNotContain("Interstitial ad shown", Output);
        Act("menu", "tap 1", "play", "swap", "shoot -1.9 3");
        Assert.Single(Output.Split('\n'), l => l.StartsWith("Interstitial ad shown: ca-app-pub-interstitial-android"));
        // The ad loaded at start came before the platform was set; the one loaded after it closed is the iPhone's.
        for (int i = 0; i < 3; i++)
        {
            s.main.Lose();
        }
        Assert.Contains("Interstitial ad shown: ca-app-pub-interstitial-ios", Output);
    }

    [Fact]
    public void Job12_NavigationKeepsOneScreenAndRemembersAPopup()
    {
        // Each back returns one step: from lose to win, then from win to the menu.
        Act("show win", "show lose");
        Assert.Single(s.screens, x => x.activeSelf);
        Act("back");
        Assert.True(s.winScreen.activeSelf);
        Act("back");
        Assert.True(s.menuScreen.activeSelf);
        // The popup action opens the shop over the level info. Closing the shop brings the level
        // info back, so the filter stays until the level info is closed as well.
        Act("tap 1", "popup");
        Assert.True(s.shopPopup.activeSelf && s.levelInfoPopup.activeSelf);
        Act("close");
        Assert.False(s.shopPopup.activeSelf);
        Assert.True(s.popupFilter.activeSelf);
        Act("close");
        Assert.False(s.levelInfoPopup.activeSelf || s.popupFilter.activeSelf);
        // The buttons action toggles buttonSet's scale between one and zero.
        Act("buttons");
        Assert.Equal(Vector3.one, s.buttonSet.transform.localScale);
        Act("buttons");
        Assert.Equal(Vector3.zero, s.buttonSet.transform.localScale);
    }

    [Fact]
    public void Job13_TheSoundButtonMutesAndEventsPlayTheirClips()
    {
        // Each clip played is printed by name, with a muted marker while sound is off. The sound
        // action switches both the stored setting and AudioListener.volume.
        Act("tap 1", "play", "swap");
        Assert.Contains("Sound: BubbleSwitch", Output);
        Act("sound");
        Assert.False(Storage.Instance.Sound);
        Assert.Equal(0f, AudioListener.volume);
        Act("swap");
        Assert.Contains("Sound (muted): BubbleSwitch", Output);
        Act("sound");
        Assert.Equal(1f, AudioListener.volume);
    }

    [Fact]
    public void Job14_ShareLogsInPostsScoreAndLevelAndReportsThePost()
    {
        s.main.currentScore = 270;
        s.main.currentLevel = 4;
        Act("share");
        Assert.Contains("I just scored 270 points on the 4 level.", Output);
        Assert.Matches(@"\npost-\d+\r?\n", Output);
    }

    [Fact]
    public void Job15_TheStoreDeclinesAndBoostersAreBoughtWithCoins()
    {
        // The store declines every purchase here, so coins stay at 0 and NoAds stays false. With
        // 15 coins a cookie costs 10 and adds 3 to the stored 3, which leaves 5 coins and 6
        // cookies. The irradiate purchase then finds too few coins and changes nothing.
        Act("buy coins10", "buy noads");
        Assert.Contains("PurchaseFailureReason: PaymentDeclined", Output);
        Assert.Equal(0, Storage.Instance.Coins);
        Assert.False(Storage.Instance.NoAds);
        Storage.Instance.Coins = 15;
        Act("buy cookie");
        Assert.Equal(5, Storage.Instance.Coins);
        Assert.Equal(6, Storage.Instance.Cookie);
        Act("buy irradiate");
        Assert.Equal(5, Storage.Instance.Coins);
        Assert.Equal(3, Storage.Instance.Irradiate);
        Act("restore");
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform.", Output);
    }

    [Fact]
    public void Job16_CountersShowAndFollowTheStoredValues()
    {
        // The counters read Storage, so one frame after the values change the texts show them.
        Act("tap 1", "play");
        Assert.Equal("3", TextOf("CookieCount"));
        Storage.Instance.Irradiate = 7;
        Storage.Instance.Universal = 0;
        Storage.Instance.Coins = 40;
        Engine.Frame();
        Assert.Equal("7", TextOf("IrradiateCount"));
        Assert.Equal("0", TextOf("UniversalCount"));
        Act("menu");
        Assert.Equal("40", TextOf("Coins"));
    }

    [Fact]
    public void Job17_ThreeQuickCheatTapsSetLevel50AndSlowOnesDoNothing()
    {
        // Three taps a second apart never count as quick. The last of those taps and the two quick
        // ones that follow it make three quick taps, which sets level 50.
        Act("cheat", "wait 1", "cheat", "wait 1", "cheat");
        Assert.Equal(1, Storage.Instance.Level);
        Act("cheat", "cheat");
        Assert.Equal(50, Storage.Instance.Level);
    }

    [Fact]
    public void Job18_WebSiteAndDonateOpenAddressesOrTheDonationPopup()
    {
        // On the default platform, donate opens an address. On android it opens the donation popup
        // instead.
        Act("site", "donate");
        Assert.Contains("Open URL: " + Player.Site, Output);
        Assert.Contains("Open URL: https://donate.example/blood", Output);
        Act("platform android", "donate");
        Assert.True(s.donatePopup.activeSelf);
    }

    [Fact]
    public void Job19_AnimationsChangeTheirObjectsAsFramesPass()
    {
        // The flags are or-ed over 500 frames because blinks, pulses and the bird come and go, so
        // each only has to be seen once.
        Transform logo = Find<Image>("Logo").transform;
        Transform sun = Find<Image>("Sun").transform;
        Transform hint = Find<Image>("PlayHint").transform;
        Transform shop = Find<Image>("ShopButton").transform;
        Image heart = Find<Image>("Heart");
        Transform head = GameObject.FindObjectsOfType<RectTransform>().First(t => t.name == "Head");
        float logoY = logo.localPosition.y;
        bool blinked = false, pulsed = false, scaled = false, turned = false, bird = false;
        for (int i = 0; i < 500; i++)
        {
            Engine.Frame();
            // A blink shows as fewer than two Eyes images at once.
            blinked |= GameObject.FindObjectsOfType<Image>().Count(im => im.name == "Eyes") < 2;
            pulsed |= hint.localScale.x > 1.01f;
            scaled |= shop.localScale.x > 1.01f;
            turned |= head.localEulerAngles.z > 1;
            bird |= GameObject.FindObjectsOfType<BirdController>().Length > 0;
        }
        Assert.True(blinked && pulsed && scaled && turned && bird);
        Assert.NotEqual(logoY, logo.localPosition.y);
        Assert.NotEqual(0f, sun.localEulerAngles.z);
        Assert.NotEqual("Heart0", heart.sprite.name);

        // The popups animate in. The level info popup is at full scale after the tap. 1.1 s after
        // ShowPopup, the cookie popup's container has slid to x 0 and its background has grown to
        // scale 1.
        Act("tap 1");
        Assert.Equal(Vector3.one, s.levelInfoPopup.transform.localScale);
        Act("play");
        s.main.ShowPopup(s.cookiePopup);
        Engine.Run(1.1f);
        Assert.Equal(0f, s.cookiePopup.transform.Find("Container").localPosition.x, 1);
        Assert.Equal(1f, s.cookiePopup.transform.Find("Background").localScale.y, 2);
    }

    [Fact]
    public void Job19_ScoreTextsRiseAndFadeAndExplosionsRemoveThemselves()
    {
        // Landing Ap beside two 1s pops three balls, which makes one floating score text and three
        // explosions. After 1.1 s the text has risen and faded to zero alpha, and no explosion is
        // left.
        PlayGrid(LevelMode.ClearTheTop, 2, "1 1 0 2 2 2 2 2");
        Land(BallType.Ap, 0, 2);
        Text score = GameObject.FindObjectsOfType<Text>().Single(t => t.name == "ScoreText(Clone)");
        float y = score.transform.position.y;
        Assert.Equal(3, GameObject.FindObjectsOfType<AutoDestroy>().Length);
        Engine.Run(1.1f);
        Assert.True(score.transform.position.y > y && score.color.a <= 0);
        Assert.Empty(GameObject.FindObjectsOfType<AutoDestroy>());
    }

    [Fact]
    public void Job20_EditorSettingsAreSetOnStartAndTheCallbackAttributeApplies()
    {
        // The attribute is read back from Callback through reflection, so Callback only carries
        // it.
        Assert.NotNull(LevelEditorBase.THIS);
        Assert.NotNull(typeof(JobTests).GetMethod(nameof(Callback), BindingFlags.NonPublic | BindingFlags.Static).GetCustomAttribute<MonoPInvokeCallbackAttribute>());
    }

    [MonoPInvokeCallback(typeof(System.Action))]
    private static void Callback()
    {
    }
}
