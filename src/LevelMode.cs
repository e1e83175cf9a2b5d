/// <summary>
/// Declares enums for level modes, sound effects, ball states and ball types; BallType numbers its
/// members explicitly from 1 to 18, so casting 0 or anything above 18 matches no named value.
/// </summary>
public enum LevelMode
{
    ClearTheTop,
    FreeTheBlood
}

public enum SoundType
{
    Click,
    BubbleShoot,
    BubbleDestroy,
    BubbleSwitch,
    BubbleDrop,
    BloodDrop,
    Upgrade,
    Buy,
    Win,
    WinScreen,
    LoseScreen
}

public enum BallState
{
    Free,
    OnGrid,
    Fall
}

public enum BallType
{
    Ap = 1,
    An = 2,
    ABp = 3,
    ABn = 4,
    Bp = 5,
    Bn = 6,
    Op = 7,
    Blood1 = 8,
    Blood2 = 9,
    Blood3 = 10,
    Blood4 = 11,
    Blood5 = 12,
    Blood6 = 13,
    Blood7 = 14,
    Blood8 = 15,
    Nuclear = 16,
    On = 17,
    Rock = 18
}
