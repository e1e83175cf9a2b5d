/*
 * Keeps player progress and settings in PlayerPrefs through wrapper fields: level reached, game,
 * win and loss counts, coins, sound, ad removal, a charity flag and three item counts that start
 * at 3. Every property reads or writes its key directly, so nothing is cached in memory. Per-level
 * stars and scores use keys built from a prefix plus the level number. GetLevelInfo turns a
 * level's text resource into a LevelInfo. The Get methods that take a Binding push a count into it
 * as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;

public class Storage : MonoBehaviour
{
    private static Storage instance;

    private PlayerPrefsInt level = new PlayerPrefsInt("Level", 1); // level

    private PlayerPrefsInt games = new PlayerPrefsInt("GameCount", 0);

    private PlayerPrefsInt wins = new PlayerPrefsInt("WinCount", 0);
    private PlayerPrefsInt loses = new PlayerPrefsInt("LoseCount", 0);

    private PlayerPrefsInt coins = new PlayerPrefsInt("Coins", 0);


    private PlayerPrefsBool sound = new PlayerPrefsBool("Sound", true);
    private PlayerPrefsBool noAds = new PlayerPrefsBool("NoAds", false);

    private PlayerPrefsBool charity = new PlayerPrefsBool("Charity", false);


    private PlayerPrefsInt cookie = new PlayerPrefsInt("Cookie", 3);
    private PlayerPrefsInt universal = new PlayerPrefsInt("Universal", 3);
    private PlayerPrefsInt irradiate = new PlayerPrefsInt("Irradiate", 3);



    /// <summary>
    /// Same lazy scene lookup as other singletons; returns null if no Storage component is loaded.
    /// </summary>
    public static Storage Instance
    {
        get
        {
            if(instance == null)
            {
                instance = FindObjectOfType<Storage>();
            }
            return instance;
        }
    }

    public int Level
    {
        set
        {
            level.Value = value;
        }

        get
        {
            return level.Value;
        }
    }


    public int GameCount
    {
        get { return games.Value; }
        set { games.Value = value; }
    }

    public int WinCount
    {
        get { return wins.Value; }
        set { wins.Value = value; }
    }

    public int LoseCount
    {
        get { return loses.Value; }
        set { loses.Value = value; }
    }

	public int Coins
    {
        get
        {
            return coins.Value;
        }
        set
        {
            coins.Value = value;
        }
    }

    public bool NoAds
    {
        get
        {
            return noAds.Value;
        }
        set
        {
            noAds.Value = value;
        }
    }

    /// <summary>
    /// Read-only here; inside this class only ToggleSound changes it.
    /// </summary>
    public bool Sound
    {
        get
        {
            return sound.Value;
        }
    }

    /// <summary>
    /// Inside this class only SetCharity writes it, and only ever to true, so once set it stays
    /// set.
    /// </summary>
    public bool Charity
    {
        get
        {
            return charity.Value;
        }
    }

    public int Cookie
    {
        get
        {
            return cookie.Value;
        }

        set
        {
            cookie.Value = value;
        }
    }

    public int Universal
    {
        get
        {
            return universal.Value;
        }

        set
        {
            universal.Value = value;
        }
    }
    public int Irradiate
    {
        get
        {
            return irradiate.Value;
        }

        set
        {
            irradiate.Value = value;
        }
    }


    /// <summary>
    /// Each of these four methods passes the stored count to the binding as decimal text, for
    /// example 3 becomes "3".
    /// </summary>
    public void  GetCookies(Binding b)
    {
        b.SetValue(cookie.Value.ToString());
    }
    public void GetIrradiate(Binding b)
    {
        b.SetValue(irradiate.Value.ToString());
    }
    public void GetUniversal(Binding b)
    {
        b.SetValue(universal.Value.ToString());
    }
    public void GetCoins(Binding b)
    {
       b.SetValue(coins.Value.ToString());
    }

    public void ToggleSound()
    {
        sound.Value = !sound.Value;
    }

    public void SetCharity()
    {
        charity.Value = true;
    }

    /// <summary>
    /// A missing key is created with 0 before reading, so the first call for a level also writes to
    /// PlayerPrefs; level 5 uses the key "Stars-5".
    /// </summary>
    public int GetLevelStars(int level)
    {
        if (!PlayerPrefs.HasKey("Stars-" + level))
        {
            PlayerPrefs.SetInt("Stars-" + level, 0);
        }
        return PlayerPrefs.GetInt("Stars-" + level);
    }
    public void SetLevelStars(int level, int stars)
    {
        PlayerPrefs.SetInt("Stars-" + level, stars);
    }


    /// <summary>
    /// Same pattern as stars: level 5 reads "Score-5", writing 0 first if the key is absent.
    /// </summary>
    public int GetLevelScore(int level)
    {
        if (!PlayerPrefs.HasKey("Score-" + level))
        {
            PlayerPrefs.SetInt("Score-" + level, 0);
        }
        return PlayerPrefs.GetInt("Score-" + level);
    }

    public void SetLevelScore(int level, int score)
    {
        PlayerPrefs.SetInt("Score-" + level, score);
    }

    /// <summary>
    /// Loads the TextAsset at Levels/&lt;level&gt; from Resources; if it does not exist, the cast
    /// yields null and reading .text throws.
    /// </summary>
    public LevelInfo GetLevelInfo(int level)
    {
        LevelInfo levelInfo = new LevelInfo();
        levelInfo.BallsGrid = new List<List<int>>();

        var levelStr = (Resources.Load("Levels/" + level) as TextAsset).text;

        // Splits on "\n" only, so a file with CRLF endings leaves "\r" on each line, which
        // int.Parse accepts as trailing white space.
        string[] lines = levelStr.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

        // Keyword lines are matched by prefix in this order; SIZE lines fall into an empty branch
        // and are skipped, and any other line is treated as a grid row.
        foreach (var line in lines)
        {
            // For "MODE 2/30", Mode becomes (LevelMode)2 and ModeLimit 30; a value without "/"
            // leaves both at their defaults.
            if (line.StartsWith("MODE "))
            {
                var value = line.Replace("MODE", "").Trim();
                if (value.Contains("/"))
                {
                    var values = value.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                    levelInfo.Mode = (LevelMode)int.Parse(values[0]);
                    levelInfo.ModeLimit = int.Parse(values[1]);
                }
            }
            else if (line.StartsWith("SIZE "))
            {
            }
            else if (line.StartsWith("LIMIT "))
            {
                var value = line.Replace("LIMIT", "").Trim();
                var values = value.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

                // Only the second field is used: "LIMIT 0/25" gives BallLimit 25, and a value with
                // no "/" throws IndexOutOfRangeException.
                levelInfo.BallLimit = int.Parse(values[1]);
            }
            else if (line.StartsWith("COLOR LIMIT "))
            {
                // "COLOR LIMIT 4" does not start with "LIMIT ", so it reaches this branch and
                // yields BallTypeLimit 4.
                var value = line.Replace("COLOR LIMIT", "").Trim();

                levelInfo.BallTypeLimit = int.Parse(value);
            }
            else if (line.StartsWith("STARS "))
            {
                var value = line.Replace("STARS", "").Trim();
                var values = value.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

                // "STARS 100/200/300" sets Star1 100, Star2 200, Star3 300; fewer than three
                // fields throws.
                levelInfo.Star1 = int.Parse(values[0]);
                levelInfo.Star2 = int.Parse(values[1]);
                levelInfo.Star3 = int.Parse(values[2]);
            }
            else
            {
                // Rows are kept in file order and may differ in length; any token that is not an
                // integer, such as a stray text line, throws FormatException.
                List<int> rowList = new List<int>();

                var levelRow = line.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                for (int x = 0; x < levelRow.Length; x++)
                {
                    int value = int.Parse(levelRow[x]);

                    rowList.Add(value);
                }

                levelInfo.BallsGrid.Add(rowList);
            }
        }

        return levelInfo;
    }
}
