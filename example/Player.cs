using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Passes a player's actions to the game as its buttons and touches would, runs the frames until
/// what an action started has settled, and prints what the screen shows.
/// </summary>
public class Player
{
    public const string Actions = "tap N, play, close, back, menu, show menu|game|win|lose, popup shop, buttons, sound, share, site, donate, "
        + "cheat, buy coins10|coins30|coins50|coins100|noads|charity1|charity5|charity10|cookie|irradiate|universal, restore, "
        + "swap, cookie, irradiate, universal, shoot X Y, wait SECONDS, platform android|iphone|linux";
    public const string Site = "https://blood-donation.example";

    private readonly Scene s;

    public Player(Scene scene)
    {
        s = scene;
    }

    public static int Main(string[] args)
    {
        UnityEngine.Random.InitState(args.Length > 0 ? int.Parse(args[0]) : 1);
        var player = new Player(Scene.Load());
        Engine.Frame();
        Console.WriteLine("Actions: " + Actions);
        player.Print();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine();
            Console.WriteLine("> " + line);
            if (!player.Act(line))
            {
                Console.WriteLine("Unknown action. Actions: " + Actions);
                continue;
            }
            player.Print();
        }
        return 0;
    }

    /// <summary>Does one action; false when there is no such action.</summary>
    public bool Act(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string arg = w.Length > 1 ? w[1] : "";
        MainController main = s.main;
        switch (w[0])
        {
            case "tap":
                Transform button = s.levels.Find(arg);
                // The map is on the menu, and a disabled button takes no click.
                if (s.menuScreen.activeSelf && button != null && button.GetComponent<Button>().enabled)
                {
                    Click(() => button.GetComponent<LevelButton>().OpenLevel());
                }
                break;
            case "play":
                // Play sits on the level popup.
                if (s.levelInfoPopup.activeSelf)
                {
                    Click(main.PlayCurrentLevel);
                }
                break;
            case "close": Click(main.HidePopup); break;
            case "back": Click(main.BackButton); break;
            case "menu": Click(() => main.Show(s.menuScreen)); break;
            case "show":
                GameObject screen = s.screens.FirstOrDefault(x => x.name.ToLower() == arg + "screen");
                if (screen == null)
                {
                    return false;
                }
                Click(() => { main.SaveCurrentScreen(); main.Show(screen); });
                break;
            case "popup": Click(() => main.ShowPopup(s.shopPopup)); break;
            case "buttons": Click(() => main.OpenButtonSet((RectTransform)s.buttonSet.transform)); break;
            case "sound": Click(main.SoundButton); break;
            case "share": Click(main.ShareButton); break;
            case "site": Click(() => main.WebSite(Site)); break;
            case "donate": Click(() => main.Donate(s.donatePopup)); break;
            case "cheat": s.cheat.Tap(); break;
            case "buy": return Buy(arg);
            case "restore": Click(s.purchaser.RestorePurchases); break;
            case "swap":
            case "cookie":
            case "irradiate":
            case "universal":
                // These buttons sit on the game screen.
                if (s.gameScreen.activeSelf)
                {
                    var buttons = new Dictionary<string, Action> { { "swap", s.level.ChangeBalls }, { "cookie", main.UseCookie }, { "irradiate", main.UseIrradiate }, { "universal", main.UseUniversal } };
                    buttons[w[0]]();
                }
                break;
            case "shoot":
                Shoot(float.Parse(arg, CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture));
                return true;
            case "wait":
                Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                return true;
            case "platform":
                Application.platform = arg == "android" ? RuntimePlatform.Android : arg == "iphone" ? RuntimePlatform.IPhonePlayer : RuntimePlatform.LinuxPlayer;
                return true;
            default:
                return false;
        }
        Engine.Run(0.6f);
        return true;
    }

    private void Click(Action onClick)
    {
        s.audio.PlayClick();
        onClick();
    }

    private bool Buy(string product)
    {
        var purchaser = s.purchaser;
        var offers = new Dictionary<string, Action>
        {
            { "coins10", purchaser.BuyCoins10 }, { "coins30", purchaser.BuyCoins30 }, { "coins50", purchaser.BuyCoins50 },
            { "coins100", purchaser.BuyCoins100 }, { "noads", purchaser.BuyNoAds }, { "charity1", purchaser.BuyCharity1 },
            { "charity5", purchaser.BuyCharity5 }, { "charity10", purchaser.BuyCharity10 },
            // The offer popups sell boosters for coins.
            { "cookie", () => purchaser.BuyCookie(false) }, { "irradiate", () => purchaser.BuyIrradiate(false) },
            { "universal", () => purchaser.BuyUniversal(false) }
        };
        Action buy;
        if (!offers.TryGetValue(product, out buy))
        {
            return false;
        }
        Click(buy);
        Engine.Run(0.6f);
        return true;
    }

    /// <summary>
    /// Presses on the play area above the launch point, drags to (x, y) and releases there; then runs
    /// until the ball has landed and the next one is loaded, or a win or lose screen is up.
    /// </summary>
    public void Shoot(float x, float y)
    {
        var fired = (GameObject)Scene.Get(s.level, "playerBall");
        Input.mousePosition = s.camera.WorldToScreenPoint(s.startPointPlayer.position + new Vector3(0, 0.5f, 0));
        Input.mouseButtonHeld = true;
        Engine.Frame();
        Input.mousePosition = s.camera.WorldToScreenPoint(new Vector3(x, y, 0));
        Engine.Run(0.2f);
        var dots = ((Transform[])Scene.Get(s.level, "pointers")).Where(p => p.localPosition.x < 50 && p.gameObject.activeInHierarchy);
        var arrow = (RectTransform)Scene.Get(s.level, "UIPointer");
        Console.WriteLine("Aim: arrow " + (arrow.gameObject.activeSelf ? arrow.localEulerAngles.z.ToString("F0") + " deg" : "hidden")
            + ", ninja " + s.ninja.eulerAngles.z.ToString("F0") + " deg, dots " + string.Join(" ", dots.Select(p => p.localPosition)));
        Input.mouseButtonHeld = false;
        Engine.Frame();
        if (fired == null || (GameObject)Scene.Get(s.level, "playerBall") == fired)
        {
            return;
        }
        for (int i = 0; i < 1500 && !Settled(fired); i++)
        {
            Engine.Frame();
        }
        Engine.Run(s.winScreen.activeSelf ? 2.5f : 0.2f);
    }

    private bool Settled(GameObject fired)
    {
        return s.winScreen.activeSelf || s.loseScreen.activeSelf || (fired == null && s.level.canPlay && !s.level.win);
    }

    /// <summary>What the screen shows: screen and popup, visible texts and images, the map or the grid.</summary>
    public void Print()
    {
        GameObject popup = s.popups.FirstOrDefault(p => p.activeSelf);
        Console.WriteLine("[" + string.Join(", ", s.screens.Where(x => x.activeSelf).Select(x => x.name)) + "] popup: " + (popup == null ? "none" : popup.name));
        Console.WriteLine("Texts: " + string.Join("; ", UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.color.a > 0 && !Under(t.transform, s.levels)).Select(t => t.name + " \"" + t.text + "\"")));
        Console.WriteLine("Images: " + string.Join(" ", UnityEngine.Object.FindObjectsOfType<Image>().Where(i => !Under(i.transform, s.levels)).Select(i => i.name + "=" + i.sprite)));
        if (s.menuScreen.activeSelf)
        {
            Console.WriteLine("Buttons set: " + (s.buttonSet.transform.localScale == Vector3.zero ? "shut" : "open"));
            var map = new List<string>();
            int first = 1;
            for (int i = 1; i <= 50; i++)
            {
                string state = LevelState(i);
                if (i == 50 || LevelState(i + 1) != state)
                {
                    map.Add((first == i ? "" : first + "-") + i + " " + state);
                    first = i + 1;
                }
            }
            Console.WriteLine("Map: " + string.Join(", ", map));
        }
        if (s.gameScreen.activeSelf)
        {
            PrintGrid();
        }
    }

    private string LevelState(int level)
    {
        Transform b = s.levels.Find(level.ToString());
        string state = b.GetComponent<Image>().sprite.name;
        return state == "Locked" ? state : state + " " + b.Find("Rating").GetComponent<Image>().sprite;
    }

    private void PrintGrid()
    {
        var info = (LevelInfo)Scene.Get(s.level, "levelInfo");
        if (info == null)
        {
            return;
        }
        var marked = (List<GridCell>)Scene.Get(s.level, "radioactiveBubbles");
        int last = info.BallsGrid.FindLastIndex(row => row.Any(v => v > 0));
        Console.WriteLine("Grid (line: y, x of the first cell, cells; * marked radioactive):");
        for (int line = 0; line <= last + 1 && line < info.BallsGrid.Count; line++)
        {
            float y = Scene.GridStart.y + s.ballsContainer.position.y - line * Scene.StepY;
            float x = Scene.GridStart.x + (line % 2 == 0 ? 0 : Scene.StepX / 2);
            var cells = info.BallsGrid[line].Select((v, col) => (v == 0 ? "." : v.ToString()) + (marked.Contains(new GridCell(line, col)) ? "*" : " "));
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0,3}: y {1,5:F2} x {2,5:F2} | {3}", line, y, x, string.Join(" ", cells.Select(c => c.PadLeft(3)))));
        }
        Console.WriteLine("Ball: " + Ball("playerBall") + "  Next: " + Ball("nextPlayerBall"));
    }

    private static bool Under(Transform t, Transform ancestor)
    {
        for (; t != null; t = t.parent)
        {
            if (t == ancestor)
            {
                return true;
            }
        }
        return false;
    }

    private string Ball(string field)
    {
        var ball = (GameObject)Scene.Get(s.level, field);
        if (ball == null)
        {
            return "none";
        }
        BallType type = ball.GetComponent<Bubble>().ballType;
        return type + " (" + (int)type + ")";
    }
}
