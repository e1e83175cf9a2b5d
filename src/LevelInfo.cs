/*
 * Holds one level's settings and ball layout as filled by Storage.GetLevelInfo; BallsGrid holds
 * rows of integer ball codes.
 */
using System.Collections.Generic;
using UnityEngine;
public class LevelInfo
{
    public LevelInfo() { }

    public int BallLimit { get; set; }

    public int BallTypeLimit { get; set; }

    public List<List<int>> BallsGrid { get; set; }

    public int Star1 { get; set; }

    public int Star2 { get; set; }

    public int Star3 { get; set; }

    public LevelMode Mode { get; set; }

    public int ModeLimit { get; set; }

}
