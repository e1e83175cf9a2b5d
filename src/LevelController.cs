using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Level driver reached through the lazily found Instance; the serialized tunables below are set in
/// the Unity inspector.
/// </summary>
public class LevelController : MonoBehaviour
{
    /// <summary>
    /// Grid sprites indexed by ball type minus one. The last entry doubles as the marker sprite for
    /// bubbles next to a Nuclear bubble.
    /// </summary>
    [SerializeField]
    private Sprite[] balls;

    /// <summary>
    /// Shooter sprites, also indexed by ball type minus one. RandomBall results and the win-time
    /// filler balls index it.
    /// </summary>
    [SerializeField]
    private Sprite[] playerBalls;

    [SerializeField]
    private GameObject ballPrefab;

    /// <summary>
    /// Radius the solid colliders of grid bubbles get back once a ball is fired; while aiming they
    /// are widened to 0.55.
    /// </summary>
    [SerializeField]
    private float colliderRadius = 0.38f;

    /// <summary>
    /// Horizontal distance between neighbouring cells. Odd lines are shifted right by half of it.
    /// </summary>
    [SerializeField]
    private float offsetStepX = 0.58f;

    /// <summary>
    /// Vertical distance between lines, and the distance SlideGrid moves the container per line.
    /// </summary>
    [SerializeField]
    private float offsetStepY = 0.5f;

    /// <summary>
    /// Spacing of the aim dots. Multiplied by pointers.Length, it also caps the length of the aim
    /// raycasts.
    /// </summary>
    [SerializeField]
    private float pointerOffset = 0.7f;

    /// <summary>
    /// Applied once at release with ForceMode2D.Force, so the launch speed also depends on the
    /// ball's mass.
    /// </summary>
    [SerializeField]
    private float ballSpeed = 2f;

    /// <summary>
    /// Advance of the dot animation per second, in fractions of one dot spacing; pointerPosition
    /// wraps at 1.
    /// </summary>
    [SerializeField]
    private float pointerSpeed = 2f;

    /// <summary>
    /// Column bound for the neighbour checks. Odd lines use one column fewer in NearestCell.
    /// </summary>
    [SerializeField]
    private int colCount = 8;

    /// <summary>
    /// Type given to the ball by UseUniversal. A landed ball of type On gets its real type from
    /// UniversalBubble.
    /// </summary>
    [SerializeField]
    private BallType universalBubble = BallType.On;

    [SerializeField]
    private RectTransform UIPointer;

    [SerializeField]
    private ScoreController scoreController;

    [SerializeField]
    private GameObject GOpointer;

    /// <summary>
    /// Aim dot transforms. Dots not needed for the current path are parked at (100,100).
    /// </summary>
    [SerializeField]
    private Transform[] pointers;

    [SerializeField]
    private GameObject ballsContainer;

    /// <summary>
    /// Position of cell (0,0) before the container's offset is added.
    /// </summary>
    [SerializeField]
    private Transform startPointGrid;

    [SerializeField]
    private Transform startPointPlayer;

    [SerializeField]
    private Transform nextPointPlayer;

    /// <summary>
    /// Point that freed blood bubbles fly to in CatchBloodBubble.
    /// </summary>
    [SerializeField]
    private Transform bloodDropPoint;

    [SerializeField]
    private Text ballCountText;

    [SerializeField]
    private Text modeCountText;

    /// <summary>
    /// Ripple delay per unit of distance; RippleBubble also uses the same value as the tween
    /// length.
    /// </summary>
    [SerializeField]
    private float rippleDuration;

    /// <summary>
    /// Ripple displacement of the nearest bubbles, shrinking linearly with distance.
    /// </summary>
    [SerializeField]
    private float rippleMagnitude;

    /// <summary>
    /// Distance, in cell widths, at which the ripple magnitude reaches zero.
    /// </summary>
    [SerializeField]
    private int rippleRadius;

    /// <summary>
    /// Ball type that UseIrradiate removes from the grid.
    /// </summary>
    [SerializeField]
    private BallType irradiateBubble;

    /// <summary>
    /// Current aim point in world space. It is reset to the shooter position whenever the player is
    /// not aiming.
    /// </summary>
    public Vector2 touchPosition;

    private LevelInfo levelInfo;

    /// <summary>
    /// Live grid bubbles by cell. Every cell with a positive value in BallsGrid is expected to have
    /// an entry here.
    /// </summary>
    private Dictionary<GridCell, Bubble> bubbles = new Dictionary<GridCell, Bubble>();

    /// <summary>
    /// Output of the FindNearestBubbles flood fill. Callers clear it and seed it with the start
    /// cell first.
    /// </summary>
    private List<GridCell> nearestBubbles = new List<GridCell>();

    /// <summary>
    /// Visited set for FindAttachedBubble; it must be cleared before each top-level search.
    /// </summary>
    private List<GridCell> attachedBubbles = new List<GridCell>();

    /// <summary>
    /// Cells currently marked as next to a Nuclear bubble. FindNearestBubbles never adds them to a
    /// match group.
    /// </summary>
    private List<GridCell> radioactiveBubbles = new List<GridCell>();

    /// <summary>
    /// Cells found to be floating in SetBallOnGrid. FindAttachedBubble also reads it, so any
    /// neighbour already listed makes a search fail at once.
    /// </summary>
    private List<GridCell> notAttachedBubblesToRemove = new List<GridCell>();

    /// <summary>
    /// Number of lines kept visible above the lowest occupied line before the grid scrolls.
    /// </summary>
    private int lineInterval = 7;

    /// <summary>
    /// Result slot written by FindAttachedBubble; reset it to false before each search.
    /// </summary>
    private bool attached;

    private GameObject playerBall;

    private GameObject nextPlayerBall;

    /// <summary>
    /// True while a drag that began on the play area is in progress.
    /// </summary>
    private bool steering;

    /// <summary>
    /// Blocks new shots from the moment of firing until SetPlayerBall deals the next ball.
    /// </summary>
    public bool canPlay;

    public bool win;

    private const float slideDuration = 0.5f;

    /// <summary>
    /// Fraction from 0 to 1 by which each aim dot is slid towards the next dot position.
    /// </summary>
    private float pointerPosition;

    private int modeLimit;

    /// <summary>
    /// Blood bubbles freed so far; reaching modeLimit wins the level.
    /// </summary>
    private int currentModeCount;

    /// <summary>
    /// Line currently scrolled to the top of the view.
    /// </summary>
    private int currentTopLine;

    private bool IsGame
    {
        get
        {
            return MainController.Instance.IsGame;
        }
    }

    private static LevelController instance;

    /// <summary>
    /// Found lazily with FindObjectOfType on first access and then cached.
    /// </summary>
    public static LevelController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<LevelController>();
            }
            return instance;
        }
    }

    private void Update()
    {
        // A press starts aiming only on the 3D GamePlace collider, with a ball ready and no shot
        // or win pending.
        if (Input.GetMouseButtonDown(0) && IsGame && playerBall != null && canPlay && !win)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit rayHit;
            // 3D physics ray of length 50. When nothing is hit, rayHit.transform stays null, which
            // is what the next check relies on.
            Physics.Raycast(ray, out rayHit, 50);
            if (rayHit.transform != null)
            {
                if (rayHit.transform.gameObject.tag == "GamePlace")
                {
                    steering = true;
                    UIPointer.gameObject.SetActive(true);
                    GOpointer.SetActive(true);
                }
            }
        }
        // Leaving the game state cancels any aim in progress.
        if (!IsGame)
        {
            UIPointer.gameObject.SetActive(false);
            GOpointer.SetActive(false);
            steering = false;
        }
        // Dragging off the play area cancels the aim, so releasing the press later does not fire.
        if (Input.GetMouseButton(0) && steering)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit rayHit;
            Physics.Raycast(ray, out rayHit, 50);
            if (rayHit.transform == null || rayHit.transform.gameObject.tag != "GamePlace")
            {
                steering = false;
                UIPointer.gameObject.SetActive(false);
                GOpointer.SetActive(false);
            }
        }
        // Release fires only if aiming was still active. Releasing below the shooter hides the aim
        // and keeps the ball.
        if (Input.GetMouseButtonUp(0) && playerBall != null && steering && !win)
        {
            UIPointer.gameObject.SetActive(false);
            GOpointer.SetActive(false);
            steering = false;
            Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if (worldPoint.y < startPointPlayer.position.y)
            {
                return;
            }
            Vector2 direction = ((Vector2)worldPoint - (Vector2)startPointPlayer.position).normalized;
            // The shooter ball's colliders stay disabled until this point, so it cannot collide
            // while waiting at the start point.
            foreach (CircleCollider2D col in playerBall.GetComponents<CircleCollider2D>())
            {
                col.enabled = true;
            }
            playerBall.GetComponent<Rigidbody2D>().AddForce(direction*ballSpeed, ForceMode2D.Force);
            // Dropping the reference hands the ball over to physics. SetPlayerBall then deals a
            // fresh one instead of touching the flying ball.
            playerBall = null;
            AudioManager.Instance.PlaySound(SoundType.BubbleShoot);
            levelInfo.BallLimit--;
            canPlay = false;
            // Shrinks every non-trigger collider of OnGrid bubbles back from the enlarged aiming
            // radius. GetComponent<Bubble> assumes each such collider sits on a Bubble.
            foreach (CircleCollider2D col in FindObjectsOfType<CircleCollider2D>())
            {
                if (!col.isTrigger && col.GetComponent<Bubble>().ballState == BallState.OnGrid)
                {
                    col.radius = colliderRadius;
                }
            }
            // After one second, updates the labels, handles running out of balls and deals the
            // next ball.
            StartCoroutine(CheckBallCount(1));
        }
        // Redraws the aim preview every frame while aiming. It enlarges grid colliders to 0.55, so
        // the Physics2D raycast below stops at a wider outline of each bubble.
        if (steering && IsGame && canPlay)
        {
            foreach (CircleCollider2D col in FindObjectsOfType<CircleCollider2D>())
            {
                if (!col.isTrigger && col.GetComponent<Bubble>().ballState == BallState.OnGrid)
                {
                    col.radius = 0.55f;
                }
            }
            Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if (worldPoint.y < startPointPlayer.position.y)
            {
                UIPointer.gameObject.SetActive(false);
                GOpointer.SetActive(false);
                return;
            }
            // Vector2.Angle gives an unsigned 0 to 180 degrees from the shooter's right axis. That
            // is enough because aim points below the shooter were rejected just above.
            Vector2 direction = (worldPoint - startPointPlayer.position);
            Vector2 axis = startPointPlayer.right;
            float angle = Vector2.Angle(axis, direction);
            touchPosition = worldPoint;
            pointerPosition += pointerSpeed * Time.deltaTime;
            // Cast length is the full dot budget, for example 10 dots × 0.7 = 7 units. Without a
            // hit, all dots are laid in a straight line.
            RaycastHit2D hit = Physics2D.Raycast(startPointPlayer.position, direction, pointers.Length * pointerOffset);
            Vector3 position, nextPosition;
            if (hit.transform != null)
            {
                if (hit.transform.tag == "SideBorder")
                {
                    Vector3 hitPoint = hit.point;
                    // Mirrors the path off the side wall. The start point of the second segment is
                    // nudged 0.155 units back off the wall so the second cast does not begin
                    // inside it.
                    direction.x *= -1;
                    hitPoint.x += 0.155f * Mathf.Sign(direction.x);
                    float distance = Vector2.Distance(hitPoint, startPointPlayer.position);
                    // Dots up to the wall are counted by rounding and then evenly respaced to land
                    // exactly on it. For example, a distance of 2.2 with spacing 0.7 gives
                    // round(3.14) = 3 dots, 0.733 apart.
                    int pCount1 = Mathf.RoundToInt(distance / pointerOffset);
                    float oStep1 = distance / pCount1;
                    for (int i = 0; i < pCount1; i++)
                    {
                        position = startPointPlayer.position + new Vector3(i * oStep1 * Mathf.Cos(angle * Mathf.Deg2Rad), i * oStep1 * Mathf.Sin(angle * Mathf.Deg2Rad));
                        nextPosition = startPointPlayer.position + new Vector3((i + 1) * oStep1 * Mathf.Cos(angle * Mathf.Deg2Rad), (i + 1) * oStep1 * Mathf.Sin(angle * Mathf.Deg2Rad));
                        pointers[i].localPosition = Vector3.Lerp(position, nextPosition, pointerPosition);
                    }
                    // The second cast uses only the dots left over after the first segment. If it
                    // hits something, the dot count is the truncated distance over pointerOffset;
                    // otherwise all remaining dots are used.
                    RaycastHit2D hit2 = Physics2D.Raycast(hitPoint, direction, (pointers.Length - pCount1) * pointerOffset);
                    int pCount2 =
                        hit2.transform != null ? (int)(Vector2.Distance(hitPoint, hit2.point) / pointerOffset) :
                        (pointers.Length - pCount1);
                    for (int i = 0; i < pCount2; i++)
                    {
                        // The negated cosine mirrors the x step after the bounce, while the y step
                        // keeps rising at the same angle.
                        position = hitPoint + new Vector3(-i * pointerOffset * Mathf.Cos(angle * Mathf.Deg2Rad), i * pointerOffset * Mathf.Sin(angle * Mathf.Deg2Rad));
                        nextPosition = hitPoint + new Vector3(-(i + 1) * pointerOffset * Mathf.Cos(angle * Mathf.Deg2Rad), (i + 1) * pointerOffset * Mathf.Sin(angle * Mathf.Deg2Rad));
                        pointers[i + pCount1].localPosition = Vector3.Lerp(position, nextPosition, pointerPosition);
                    }
                    // Parks the dots not used by either segment out of view.
                    for (int i = pCount2 + pCount1; i < pointers.Length; i++)
                    {
                        pointers[i].localPosition = Vector2.one * 100;
                    }
                }
                else
                {
                    Vector3 hitPoint = hit.point;
                    float distance = Vector2.Distance(startPointPlayer.position, hitPoint);
                    // Truncating here, unlike the rounding on the wall path, keeps the last dot
                    // short of the bubble that was hit.
                    int pCount = (int)(distance / pointerOffset);
                    float oStep = distance / pCount;
                    for (int i = 0; i < pCount; i++)
                    {
                        position = startPointPlayer.position + new Vector3(i * oStep * Mathf.Cos(angle * Mathf.Deg2Rad), i * oStep * Mathf.Sin(angle * Mathf.Deg2Rad));
                        nextPosition = startPointPlayer.position + new Vector3((i + 1) * oStep * Mathf.Cos(angle * Mathf.Deg2Rad), (i + 1) * oStep * Mathf.Sin(angle * Mathf.Deg2Rad));
                        pointers[i].localPosition = Vector3.Lerp(position, nextPosition, pointerPosition);
                    }
                    for (int i = pCount; i < pointers.Length; i++)
                    {
                        pointers[i].localPosition = Vector2.one * 100;
                    }
                }
            }
            else
            {
                for (int i = 0; i < pointers.Length; i++)
                {
                    position = startPointPlayer.position + new Vector3(i * pointerOffset * Mathf.Cos(angle * Mathf.Deg2Rad), i * pointerOffset * Mathf.Sin(angle * Mathf.Deg2Rad));
                    nextPosition = startPointPlayer.position + new Vector3((i + 1) * pointerOffset * Mathf.Cos(angle * Mathf.Deg2Rad), (i + 1) * pointerOffset * Mathf.Sin(angle * Mathf.Deg2Rad));
                    pointers[i].localPosition = Vector3.Lerp(position, nextPosition, pointerPosition);
                }
            }
            // Wraps the slide fraction so the dots loop smoothly towards the next spacing.
            if (pointerPosition >= 1)
            {
                pointerPosition = 0;
            }
            // The UI arrow is rotated so that 90 degrees (straight up) maps to 0.
            UIPointer.localEulerAngles = new Vector3(0, 0, angle - 90);
        }
        else
        {
            // Outside aiming, the arrow points straight up and the aim point rests on the shooter.
            touchPosition = startPointPlayer.position;
            UIPointer.localEulerAngles = new Vector3(0, 0, 90);
        }
    }

    /// <summary>
    /// Even after a loss has been reported, the labels are refreshed and SetPlayerBall still runs.
    /// </summary>
    private IEnumerator CheckBallCount(float duration)
    {
        yield return new WaitForSeconds(duration);
        if (levelInfo.BallLimit == 0)
        {
            canPlay = false;
            yield return new WaitForSeconds(1f);
            // A win found during the one-second wait takes priority over the loss.
            if (!win)
            {
                MainController.Instance.Lose(true);
            }
        }
        ballCountText.text = levelInfo.BallLimit.ToString();
        modeCountText.text = currentModeCount + "/" + modeLimit;
        SetPlayerBall();
    }

    /// <summary>
    /// Does nothing unless the blood target is met or the grid is empty. Setting win first blocks
    /// further shots and any loss from CheckBallCount.
    /// </summary>
    private IEnumerator CheckWin(float duration)
    {
        if (currentModeCount >= modeLimit || bubbles.Count == 0)
        {
            win = true;
            canPlay = false;
            yield return new WaitForSeconds(duration);
            // Each unused ball is dropped and scores one point. The current ball and the next ball
            // go first, each taking one from BallLimit.
            if (levelInfo.BallLimit > 0)
            {
                AudioManager.Instance.PlaySound(SoundType.Win);
                DropBall(playerBall, startPointPlayer.position);
                levelInfo.BallLimit--;
            }
            if (levelInfo.BallLimit > 0)
            {
                DropBall(nextPlayerBall, nextPointPlayer.position);
                levelInfo.BallLimit--;
            }
            // BallLimit is no longer reduced in this loop, so one filler ball is spawned for each
            // ball still left, 0.25 s apart.
            for (int i = 0; i < levelInfo.BallLimit; i++)
            {
                yield return new WaitForSeconds(0.25f); 
                // Integer Random.Range excludes the upper bound, so the type falls in 1 to 7.
                BallType ballType = (BallType)UnityEngine.Random.Range(1, 8);
                GameObject ball = Instantiate(ballPrefab, ballsContainer.transform);
                ball.GetComponent<Bubble>().ballType = ballType;
                ball.transform.FindChild("Sprite").GetComponent<SpriteRenderer>().sprite = playerBalls[(int)ballType - 1];
                ball.transform.position = nextPointPlayer.position;
                foreach (CircleCollider2D col in ball.GetComponents<CircleCollider2D>())
                {
                    col.enabled = false;
                }
                DropBall(ball, nextPointPlayer.position);
            }
            yield return new WaitForSeconds(2f);
            // win is cleared before the Win call, after the two-second pause for the falling
            // balls.
            win = false;
            MainController.Instance.Win(true, scoreController.score, scoreController.starsCount);
        }
    }

    /// <summary>
    /// Hands the ball to gravity with a random upward kick, marks it as falling and adds one point
    /// at the given position.
    /// </summary>
    private void DropBall(GameObject ball, Vector3 position)
    {
        ball.GetComponent<Rigidbody2D>().isKinematic = false;
        ball.GetComponent<Rigidbody2D>().gravityScale = 1;
        ball.GetComponent<Rigidbody2D>().AddForce(new Vector2(UnityEngine.Random.Range(0f, 100f), UnityEngine.Random.Range(250, 450)));
        ball.GetComponent<Bubble>().ballState = BallState.Fall;
        ball.GetComponent<Bubble>().FallBubble();
        scoreController.AddScore(1, position);
    }

    /// <summary>
    /// Swaps the current and next balls only when both exist, so it does nothing while a shot is in
    /// flight.
    /// </summary>
    public void ChangeBalls()
    {
        if (playerBall != null && nextPlayerBall != null)
        {
            AudioManager.Instance.PlaySound(SoundType.BubbleSwitch);
            GameObject temp = playerBall;
            playerBall = nextPlayerBall;
            nextPlayerBall = temp;
            playerBall.transform.position = startPointPlayer.position;
            nextPlayerBall.transform.position = nextPointPlayer.position;
        }
    }

	/// <summary>
	/// Resets all level state from the stored level. Grid bubbles are built before SetPlayerBall
	/// because RandomBall and CheckBallType pick colours from the bubbles present.
	/// </summary>
	public void LoadLevel(int levelId)
    {
        levelInfo = Storage.Instance.GetLevelInfo(levelId);
        nearestBubbles.Clear();
        attachedBubbles.Clear();
        notAttachedBubblesToRemove.Clear();
        bubbles.Clear();
        // GetComponentsInChildren also returns the container itself and any nested children. The
        // container and SideBorder objects are skipped so the walls survive.
        foreach (Transform child in ballsContainer.transform.GetComponentsInChildren<Transform>())
        {
            if (child.gameObject == ballsContainer || child.tag == "SideBorder")
            {
                continue;
            }
            Destroy(child.gameObject);
        }
        if (playerBall != null)
        {
            Destroy(playerBall);
        }
        if (nextPlayerBall != null)
        {
            Destroy(nextPlayerBall);
        }
        playerBall = null;
        nextPlayerBall = null;
        for (int i = 0; i < levelInfo.BallsGrid.Count; i++)
        {
            for (int j = 0; j < levelInfo.BallsGrid[i].Count; j++)
            {
                // A value of 0 marks an empty cell; each positive value is cast to a BallType.
                if (levelInfo.BallsGrid[i][j] > 0)
                {
                    CreateBubbleOnGrid(i, j, (BallType)levelInfo.BallsGrid[i][j]);
                }
            }
        }
        modeLimit = levelInfo.ModeLimit;
        currentModeCount = 0;
        SetPlayerBall();
        UIPointer.gameObject.SetActive(false);
        scoreController.InitializeScore(levelInfo.Star1, levelInfo.Star2, levelInfo.Star3);
        ballCountText.text = levelInfo.BallLimit.ToString();
        modeCountText.text = currentModeCount + "/" + modeLimit;
        canPlay = true;
        win = false;
        // Marks neighbours of Nuclear bubbles before play starts, then scrolls so the lowest line
        // sits within view.
        UpdateRadioactiveBubbles();
        UpdateGridScroll();
    }

    /// <summary>
    /// Grid bubbles are kinematic and their first collider is a trigger. The cell is registered in
    /// bubbles, so adding a cell that already has an entry throws.
    /// </summary>
    private void CreateBubbleOnGrid(int line, int col, BallType type)
    {
        GameObject ball = Instantiate(ballPrefab, ballsContainer.transform);
        ball.transform.position = GridPosition(line, col);
        ball.transform.FindChild("Sprite").GetComponent<SpriteRenderer>().sprite = balls[(int)type - 1];
        ball.GetComponent<CircleCollider2D>().isTrigger = true;
        ball.GetComponent<Bubble>().ballType = type;
        ball.GetComponent<Bubble>().ballState = BallState.OnGrid;
        ball.GetComponent<Rigidbody2D>().isKinematic = true;
        bubbles.Add(new GridCell(line, col), ball.GetComponent<Bubble>());
        ball.GetComponent<Bubble>().UpdateEffect();
    }

    private void CreateBubbleOnGrid(GridCell cell, BallType type)
    {
        CreateBubbleOnGrid(cell.line, cell.col, type);
    }

    private Vector3 GridPosition(int line, int col)
    {
        Vector3 position = startPointGrid.position + ballsContainer.transform.position;
        position.y -= line * offsetStepY;
        if (line % 2 != 0)
        {
            position.x += offsetStepX / 2;
        }
        position.x += col * offsetStepX;
        return position;
    }

    private Vector3 GridPosition(GridCell cell)
    {
        return GridPosition(cell.line, cell.col);
    }

    /// <summary>
    /// Entry point when a fired ball lands. It places the ball, pops matches, drops floating
    /// bubbles, scores, and then runs the win check, ripple and scroll.
    /// </summary>
    public void SetBallOnGrid(GameObject ball, GameObject origin)
    {
        GridCell cell = NearestCell(ball, origin);
        Debug.Log("Set bubble on cell: " + cell.line + "," + cell.col);
        BallType ballType = ball.GetComponent<Bubble>().ballType;
        // A ball of type On takes a real colour before it is written to the grid.
        if (ballType == BallType.On)
        {
            ballType = UniversalBubble(cell);
        }
        levelInfo.BallsGrid[cell.line][cell.col] = (int)ballType;
        CreateBubbleOnGrid(cell, ballType);
        // The flying ball is replaced by a new grid bubble created at the exact cell position.
        ball.GetComponent<Bubble>().Destroy();
        UpdateRadioactiveBubbles();
        // nearestBubbles must be reset here because UniversalBubble reuses it for its own
        // searches.
        nearestBubbles.Clear();
        nearestBubbles.Add(cell);
        FindNearestBubbles(cell, ballType);
        // The match group includes the new cell, so the new ball plus two touching same-type
        // bubbles are enough to pop.
        if (nearestBubbles.Count >= 3)
        {
            AudioManager.Instance.PlaySound(SoundType.BubbleDestroy);
            int bNum = nearestBubbles.Count;
            foreach (GridCell c in nearestBubbles)
            {
                levelInfo.BallsGrid[c.line][c.col] = 0;
                bubbles[c].Destroy();
                bubbles.Remove(c);
            }
            notAttachedBubblesToRemove.Clear();
            foreach (KeyValuePair<GridCell, Bubble> bubble in bubbles)
            {
                attachedBubbles.Clear();
                attached = false;
                FindAttachedBubble(bubble.Key);
                if (!attached)
                {
                    notAttachedBubblesToRemove.Add(bubble.Key);
                }
                // In FreeTheBlood mode a blood bubble with no ordinary-colour neighbour drops even
                // when still attached.
                if (bubble.Value.IsBloodBubble && levelInfo.Mode == LevelMode.FreeTheBlood)
                {
                    if (!notAttachedBubblesToRemove.Contains(bubble.Key))
                    {
                        if (!CheckNeighborhoodForCell(bubble.Key))
                        {
                            notAttachedBubblesToRemove.Add(bubble.Key);
                        }
                    }
                }
            }
            if (notAttachedBubblesToRemove.Count > 0)
            {
                AudioManager.Instance.PlaySound(SoundType.BubbleDrop);
            }
            // Colliders are turned off first so falling or flying bubbles no longer touch the play
            // field.
            foreach (GridCell c in notAttachedBubblesToRemove)
            {
                foreach (CircleCollider2D col in bubbles[c].GetComponents<CircleCollider2D>())
                {
                    col.enabled = false;
                }
                // Dropped blood bubbles count towards the mode target and fly to the drop point
                // instead of falling.
                if (bubbles[c].IsBloodBubble)
                {
                    currentModeCount++;
                    MainController.Instance.BloodAnimation();
                    StartCoroutine(CatchBloodBubble(bubbles[c]));
                }
                else
                {
                    bubbles[c].GetComponent<Rigidbody2D>().isKinematic = false;
                    bubbles[c].GetComponent<Rigidbody2D>().gravityScale = 1;
                    bubbles[c].GetComponent<Rigidbody2D>().AddForce(new Vector2(UnityEngine.Random.Range(-100f, 100f), UnityEngine.Random.Range(0f, 70f)));
                    bubbles[c].ballState = BallState.Fall;
                    bubbles[c].FallBubble();
                    bubbles[c].UpdateEffect();
                }
                levelInfo.BallsGrid[c.line][c.col] = 0;
                bubbles.Remove(c);
            }
            // Score covers both popped and dropped bubbles. For example, 3 popped and 4 dropped
            // score 7, shown at the landing cell.
            bNum += notAttachedBubblesToRemove.Count;
            scoreController.AddScore(bNum, GridPosition(cell));
        }
        // Runs after every landing, even with no pop, so that emptying the grid or reaching the
        // target is noticed after 3 s.
        StartCoroutine(CheckWin(3));
        RippleAnimation(cell);
        UpdateGridScroll();
    }

    /// <summary>
    /// Chooses the colour for a universal ball. Among neighbours holding ordinary types 1 to 7, it
    /// prefers one whose group already has at least two bubbles, so the landing pops it; otherwise
    /// it picks any such neighbour at random, and with none it uses RandomBall.
    /// </summary>
    private BallType UniversalBubble(GridCell cell)
    {
        List<GridCell> neighbours = new List<GridCell>();
        GridCell c = new GridCell(cell.line, cell.col - 1);
        if (cell.col > 0)
        {
            if (levelInfo.BallsGrid[cell.line][cell.col - 1] <= 7 &&
                levelInfo.BallsGrid[cell.line][cell.col - 1] > 0)
            {
                neighbours.Add(c);
            }
        }
        c = new GridCell(cell.line, cell.col + 1);
        if (cell.col < colCount - 1)
        {
            if (levelInfo.BallsGrid[cell.line][cell.col + 1] <= 7 &&
                levelInfo.BallsGrid[cell.line][cell.col + 1] > 0)
            {
                neighbours.Add(c);
            }
        }
        c = new GridCell(cell.line - 1, cell.col);
        if (cell.line > 0)
        {
            if (levelInfo.BallsGrid[cell.line - 1][cell.col] <= 7 &&
                levelInfo.BallsGrid[cell.line - 1][cell.col] > 0)
            {
                neighbours.Add(c);
            }
        }
        c = new GridCell(cell.line + 1, cell.col);
        if (cell.line + 1 < levelInfo.BallsGrid.Count)
        {
            if (levelInfo.BallsGrid[cell.line + 1][cell.col] <= 7 &&
                levelInfo.BallsGrid[cell.line + 1][cell.col] > 0)
            {
                neighbours.Add(c);
            }
        }
        // Even lines take the diagonal neighbours at col-1 and odd lines at col+1, matching the
        // half-step shift in GridPosition.
        int offset = cell.line % 2 == 0 ? -1 : 1;
        var tmp1 = new GridCell(cell.line - 1, cell.col + offset);
        var tmp2 = new GridCell(cell.line + 1, cell.col + offset);
        if (cell.col + offset >= 0 && cell.col + offset < colCount)
        {
            if (cell.line > 0)
            {
                if (levelInfo.BallsGrid[cell.line - 1][cell.col + offset] <= 7 &&
                levelInfo.BallsGrid[cell.line - 1][cell.col + offset] > 0)
                {
                    neighbours.Add(tmp1);
                }
            }
            if (cell.line + 1 < levelInfo.BallsGrid.Count)
            {
                if (levelInfo.BallsGrid[cell.line + 1][cell.col + offset] <= 7 &&
                    levelInfo.BallsGrid[cell.line + 1][cell.col + offset] > 0)
                {
                    neighbours.Add(tmp2);
                }
            }
        }
        if (neighbours.Count > 0)
        {
            List<GridCell> matchingNeighbours = new List<GridCell>();
            foreach (GridCell cl in neighbours)
            {
                nearestBubbles.Clear();
                nearestBubbles.Add(cl);
                // Sizes each neighbour's same-type group. This overwrites nearestBubbles, which
                // SetBallOnGrid clears afterwards.
                FindNearestBubbles(cl, bubbles[cl].ballType);
                if (nearestBubbles.Count >= 2)
                {
                    matchingNeighbours.Add(cl);
                }
            }
            if (matchingNeighbours.Count > 0)
            {
                return bubbles[matchingNeighbours[UnityEngine.Random.Range(0, matchingNeighbours.Count)]].ballType;
            }
            return bubbles[neighbours[UnityEngine.Random.Range(0, neighbours.Count)]].ballType;
        }
        return RandomBall();
    }

    /// <summary>
    /// Appends one row of eight empty cells so that a ball landing below the last line has a row to
    /// be written into.
    /// </summary>
    private void AddLine()
    {
        List<int> tmp = new List<int>();
        for (int i = 0; i < 8; i++)
        {
            tmp.Add(0);
        }
        levelInfo.BallsGrid.Add(tmp);
    }

    /// <summary>
    /// Waits, then pushes the sprite out by magnitude along the direction and back to its rest
    /// offset, both over the same duration.
    /// </summary>
    private IEnumerator RippleBubble(Transform bubble, float magnitude, float duration, Vector3 direction)
    {
        yield return new WaitForSeconds(duration);
        if(bubble != null)
        {
            Vector3[] path = { direction * magnitude, Vector3.zero };
            bubble.DOLocalPath(path, duration, PathType.Linear).SetEase(Ease.InOutQuad);
        }
    }

    /// <summary>
    /// Farther bubbles start later and move less. With rippleMagnitude 0.1 and rippleRadius 3, a
    /// bubble one cell width away moves 0.1 − 0.1/3 ≈ 0.067; at three widths or more it moves 0.
    /// </summary>
    private void RippleAnimation(GridCell cell)
    {
        foreach (KeyValuePair<GridCell, Bubble> bubble in bubbles)
        {
            var distance = Vector3.Distance(GridPosition(cell), GridPosition(bubble.Key));
            // Skips the landing cell itself, which would have no direction.
            if (distance == 0)
                continue;
            Vector3 direction = (GridPosition(bubble.Key) - GridPosition(cell)).normalized;
            float rippleD = distance * rippleDuration;
            float magnitude = Mathf.Clamp(rippleMagnitude - ((distance / offsetStepX) * rippleMagnitude / rippleRadius), 0, 100);
            StartCoroutine(RippleBubble(bubble.Value.GetSpriteTransform, magnitude, rippleD, direction));
        }
    }

    /// <summary>
    /// First restores the normal sprites of the old marks, then marks every occupied neighbour of
    /// each Nuclear bubble with the last grid sprite. A cell beside two Nuclear bubbles is added
    /// twice, which the Contains checks tolerate.
    /// </summary>
    private void UpdateRadioactiveBubbles()
    {
        foreach (GridCell c in radioactiveBubbles)
        {
            // Marked cells may have been popped or dropped since the last update.
            if (!bubbles.ContainsKey(c))
            {
                continue;
            }
            bubbles[c].transform.FindChild("Sprite").GetComponent<SpriteRenderer>().sprite = balls[(int)bubbles[c].ballType - 1];
        }
        radioactiveBubbles.Clear();
        foreach (KeyValuePair<GridCell, Bubble> bubble in bubbles)
        {
            if (bubble.Value.ballType == BallType.Nuclear)
            {
                GridCell c = bubble.Key;
                var tmp = new GridCell(c.line, c.col - 1);
                if (c.col > 0)
                {
                    if (levelInfo.BallsGrid[c.line][c.col - 1] > 0)
                    {
                        bubbles[tmp].transform.FindChild("Sprite").GetComponent<SpriteRenderer>().sprite = balls[balls.Length - 1];
                        radioactiveBubbles.Add(tmp);
                    }
                }
                tmp = new GridCell(c.line, c.col + 1);
                if (c.col < colCount - 1)
                {
                    if (levelInfo.BallsGrid[c.line][c.col + 1] > 0)
                    {
                        bubbles[tmp].transform.FindChild("Sprite").GetComponent<SpriteRenderer>().sprite = balls[balls.Length - 1];
                        radioactiveBubbles.Add(tmp);
                    }
                }
                tmp = new GridCell(c.line - 1, c.col);
                if (c.line > 0)
                {
                    if (levelInfo.BallsGrid[c.line - 1][c.col] > 0)
                    {
                        bubbles[tmp].transform.FindChild("Sprite").GetComponent<SpriteRenderer>().sprite = balls[balls.Length - 1];
                        radioactiveBubbles.Add(tmp);
                    }
                }
                tmp = new GridCell(c.line + 1, c.col);
                if (c.line + 1 < levelInfo.BallsGrid.Count)
                {
                    if (levelInfo.BallsGrid[c.line + 1][c.col] > 0)
                    {
                        bubbles[tmp].transform.FindChild("Sprite").GetComponent<SpriteRenderer>().sprite = balls[balls.Length - 1];
                        radioactiveBubbles.Add(tmp);
                    }
                }
                int offset = c.line % 2 == 0 ? -1 : 1;
                var tmp1 = new GridCell(c.line - 1, c.col + offset);
                var tmp2 = new GridCell(c.line + 1, c.col + offset);
                if (c.col + offset >= 0 && c.col + offset < colCount)
                {
                    if (c.line > 0)
                    {
                        if (levelInfo.BallsGrid[c.line - 1][c.col + offset] > 0)
                        {
                            bubbles[tmp1].transform.FindChild("Sprite").GetComponent<SpriteRenderer>().sprite = balls[balls.Length - 1];
                            radioactiveBubbles.Add(tmp1);
                        }
                    }
                    if (c.line + 1 < levelInfo.BallsGrid.Count)
                    {
                        if (levelInfo.BallsGrid[c.line + 1][c.col + offset] > 0)
                        {
                            bubbles[tmp2].transform.FindChild("Sprite").GetComponent<SpriteRenderer>().sprite = balls[balls.Length - 1];
                            radioactiveBubbles.Add(tmp2);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Flies a blood bubble through a random mid point to the drop point, then destroys it.
    /// Duration is distance / 5 plus −0.12 to 0.4 s, so 5 units takes 0.88 to 1.4 s.
    /// </summary>
    private IEnumerator CatchBloodBubble(Bubble bubble)
    {
        float duration = Vector3.Distance(bloodDropPoint.position, bubble.transform.position) / 5f + UnityEngine.Random.Range(-0.3f, 1f) / 2.5f;
        Vector3[] path = {
            new Vector3(Mathf.Clamp(bubble.transform.position.x + UnityEngine.Random.Range(-1f, 1f), -2, 2), UnityEngine.Random.Range(-2f, 0f), 0),
            bloodDropPoint.position
        };
        bubble.transform.DOPath(path, duration, PathType.CatmullRom).SetEase(Ease.InCubic);
        yield return new WaitForSeconds(duration);
        AudioManager.Instance.PlaySound(SoundType.BloodDrop);
        bubble.Destroy();
    }

    /// <summary>
    /// True when any of the six neighbours holds an ordinary type from 1 to 7; it stops at the
    /// first found.
    /// </summary>
    private bool CheckNeighborhoodForCell(GridCell cell)
    {
        if (cell.col > 0)
        {
            if (levelInfo.BallsGrid[cell.line][cell.col - 1] <= 7 &&
                levelInfo.BallsGrid[cell.line][cell.col - 1] > 0)
            {
                return true;
            }
        }
        if (cell.col < colCount - 1)
        {
            if (levelInfo.BallsGrid[cell.line][cell.col + 1] <= 7 &&
                levelInfo.BallsGrid[cell.line][cell.col + 1] > 0)
            {
                return true;
            }
        }
        if (cell.line > 0)
        {
            if (levelInfo.BallsGrid[cell.line - 1][cell.col] <= 7 &&
                levelInfo.BallsGrid[cell.line - 1][cell.col] > 0)
            {
                return true;
            }
        }
        if (cell.line + 1 < levelInfo.BallsGrid.Count)
        {
            if (levelInfo.BallsGrid[cell.line + 1][cell.col] <= 7 &&
                levelInfo.BallsGrid[cell.line + 1][cell.col] > 0)
            {
                return true;
            }
        }

        int offset = cell.line % 2 == 0 ? -1 : 1;
        if (cell.col + offset >= 0 && cell.col + offset < colCount)
        {
            if (cell.line > 0)
            {
                if (levelInfo.BallsGrid[cell.line - 1][cell.col + offset] <= 7 &&
                    levelInfo.BallsGrid[cell.line - 1][cell.col + offset] > 0)
                {
                    return true;
                }
            }
            if (cell.line + 1 < levelInfo.BallsGrid.Count)
            {
                if (levelInfo.BallsGrid[cell.line + 1][cell.col + offset] <= 7 &&
                    levelInfo.BallsGrid[cell.line + 1][cell.col + offset] > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Picks the cell where a landed ball sits. The rounded cell is used when it is empty and
    /// attached; otherwise every cell of the grid's lines is searched for the closest empty
    /// attached one.
    /// </summary>
    private GridCell NearestCell(GameObject ball, GameObject origin)
    {
        Vector2 position = ball.transform.position;
        GridCell cell = new GridCell();
        // Line is the rounded vertical distance below the grid top in steps. For example, a ball
        // 1.0 below it gives 1.0 / 0.5 = 2. Only one line is appended, so the line must be at most
        // one past the last row.
        cell.line = Mathf.Clamp(Mathf.RoundToInt((startPointGrid.position.y + ballsContainer.transform.position.y - position.y) / offsetStepY), 0, 1000);
        if (cell.line >= levelInfo.BallsGrid.Count)
        {
            AddLine();
        }
        // Column rounds the horizontal distance from the grid origin. For example, 1.2 / 0.58 ≈
        // 2.07 gives col 2, clamped to the last valid column for the line's parity.
        cell.col = Mathf.Clamp(
            Mathf.RoundToInt(Mathf.Abs(position.x - startPointGrid.position.x) / offsetStepX),
            0,
            cell.line % 2 == 0 ? colCount - 1 : colCount - 2
            );
        attachedBubbles.Clear();
        attached = false;
        FindAttachedBubble(cell);
        if(attached && levelInfo.BallsGrid[cell.line][cell.col] == 0)
        {
            return cell;
        }
        float minDistance = 1000;
        GridCell tmp = cell;
        // Clears old floating marks so they cannot fail the attachment searches in the scan.
        notAttachedBubblesToRemove.Clear();
        for (int i = 0; i < levelInfo.BallsGrid.Count; i++)
        {
            for (int j = 0; j < colCount; j++)
            {
                if (i % 2 != 0 && j == colCount - 1)
                {
                    continue;
                }
                var t = new GridCell(i, j);
                attachedBubbles.Clear();
                attached = false;
                FindAttachedBubble(t);
                if (Vector2.Distance(position, GridPosition(t)) < minDistance && levelInfo.BallsGrid[t.line][t.col] == 0 && attached)
                {
                    tmp = t;
                    minDistance = Vector2.Distance(position, GridPosition(t));
                }
            }
        }
        cell = tmp;
        return cell;
    }

    /// <summary>
    /// Recursive flood fill over the six neighbours, adding every connected cell whose grid value
    /// equals the type. Cells already collected are skipped, which stops cycles, and marked
    /// radioactive cells are never added.
    /// </summary>
    private void FindNearestBubbles(GridCell cell, BallType type)
    {
        var tmp = new GridCell(cell.line, cell.col - 1);
        if (cell.col > 0)
        {
            if (levelInfo.BallsGrid[cell.line][cell.col - 1] == (int)type && !nearestBubbles.Contains(tmp) && !radioactiveBubbles.Contains(tmp))
            {
                nearestBubbles.Add(tmp);
                FindNearestBubbles(tmp, type);
            }
        }
        tmp = new GridCell(cell.line, cell.col + 1);
        if (cell.col < colCount - 1)
        {
            if (levelInfo.BallsGrid[cell.line][cell.col + 1] == (int)type && !nearestBubbles.Contains(tmp) && !radioactiveBubbles.Contains(tmp))
            {
                nearestBubbles.Add(tmp);
                FindNearestBubbles(tmp, type);
            }
        }
        tmp = new GridCell(cell.line - 1, cell.col);
        if (cell.line > 0)
        {
            if (levelInfo.BallsGrid[cell.line - 1][cell.col] == (int)type && !nearestBubbles.Contains(tmp) && !radioactiveBubbles.Contains(tmp))
            {
                nearestBubbles.Add(tmp);
                FindNearestBubbles(tmp, type);
            }
        }
        tmp = new GridCell(cell.line + 1, cell.col);
        if (cell.line + 1 < levelInfo.BallsGrid.Count)
        {
            if (levelInfo.BallsGrid[cell.line + 1][cell.col] == (int)type && !nearestBubbles.Contains(tmp) && !radioactiveBubbles.Contains(tmp))
            {
                nearestBubbles.Add(tmp);
                FindNearestBubbles(tmp, type);
            }
        }
        int offset = cell.line % 2 == 0 ? -1 : 1;
        var tmp1 = new GridCell(cell.line - 1, cell.col + offset);
        var tmp2 = new GridCell(cell.line + 1, cell.col + offset);
        if (cell.col + offset >= 0 && cell.col + offset < colCount)
        {
            if (cell.line > 0)
            {
                if (levelInfo.BallsGrid[cell.line - 1][cell.col + offset] == (int)type && !nearestBubbles.Contains(tmp1) && !radioactiveBubbles.Contains(tmp1))
                {
                    nearestBubbles.Add(tmp1);
                    FindNearestBubbles(tmp1, type);
                }
            }
            if (cell.line + 1 < levelInfo.BallsGrid.Count)
            {
                if (levelInfo.BallsGrid[cell.line + 1][cell.col + offset] == (int)type && !nearestBubbles.Contains(tmp2) && !radioactiveBubbles.Contains(tmp2))
                {
                    nearestBubbles.Add(tmp2);
                    FindNearestBubbles(tmp2, type);
                }
            }
        }
    }

    private void FindAttachedBubble(int line, int col)
    {
        if (line == 0)
        {
            attached = true;
            return;
        }
        var tmp = new GridCell(line, col - 1);
        if (notAttachedBubblesToRemove.Contains(tmp))
        {
            attached = false;
            return; 
        }
        if (col > 0)
        {
            if (levelInfo.BallsGrid[line][col - 1] > 0 && !attachedBubbles.Contains(tmp))
            {
                attachedBubbles.Add(tmp);
                FindAttachedBubble(tmp);
                if (attached)
                {
                    return;
                }
            }
        }
        tmp = new GridCell(line, col + 1);
        if (notAttachedBubblesToRemove.Contains(tmp))
        {
            attached = false;
            return;
        }
        if (col < colCount - 1)
        {
            if (levelInfo.BallsGrid[line][col + 1] > 0 && !attachedBubbles.Contains(tmp))
            {
                attachedBubbles.Add(tmp);
                FindAttachedBubble(tmp);
                if (attached)
                {
                    return;
                }
            }
        }
        tmp = new GridCell(line - 1, col);
        if (notAttachedBubblesToRemove.Contains(tmp))
        {
            attached = false;
            return;
        }
        if (line > 0)
        {
            if (levelInfo.BallsGrid[line - 1][col] > 0 && !attachedBubbles.Contains(tmp))
            {
                attachedBubbles.Add(tmp);
                FindAttachedBubble(tmp);
                if (attached)
                {
                    return;
                }
            }
        }
        tmp = new GridCell(line + 1, col);
        if (notAttachedBubblesToRemove.Contains(tmp))
        {
            attached = false;
            return;
        }
        if (line + 1 < levelInfo.BallsGrid.Count)
        {
            if (levelInfo.BallsGrid[line + 1][col] > 0 && !attachedBubbles.Contains(tmp))
            {
                attachedBubbles.Add(tmp);
                FindAttachedBubble(tmp);
                if (attached)
                {
                    return;
                }
            }
        }
        int offset = line % 2 == 0 ? -1 : 1;
        var tmp1 = new GridCell(line - 1, col + offset);
        var tmp2 = new GridCell(line + 1, col + offset);
        // Both diagonal cells are checked against the floating list before any bounds test.
        if (notAttachedBubblesToRemove.Contains(tmp1) || notAttachedBubblesToRemove.Contains(tmp2))
        {
            attached = false;
            return;
        }
        if (col + offset >= 0 && col + offset < colCount)
        {
            if (line > 0)
            {
                if (levelInfo.BallsGrid[line - 1][col + offset] > 0 && !attachedBubbles.Contains(tmp1))
                {
                    attachedBubbles.Add(tmp1);
                    FindAttachedBubble(tmp1);
                    if (attached)
                    {
                        return;
                    }
                }
            }
            if (line + 1 < levelInfo.BallsGrid.Count)
            {
                if (levelInfo.BallsGrid[line + 1][col + offset] > 0 && !attachedBubbles.Contains(tmp2))
                {
                    attachedBubbles.Add(tmp2);
                    FindAttachedBubble(tmp2);
                    if (attached)
                    {
                        return;
                    }
                }
            }
        }
    }

    private void FindAttachedBubble(GridCell cell)
    {
        FindAttachedBubble(cell.line, cell.col);
    }

    private void UpdateGridScroll()
    {
        int lowestLine = GetLowestLine();
        int topLine = Mathf.Clamp(lowestLine - lineInterval, 0, 1000);
        if(topLine != currentTopLine)
        {
            StartCoroutine(SlideGrid(topLine));
        }
    }

    /// <summary>
    /// Index of the lowest occupied line; an empty grid gives 0.
    /// </summary>
    private int GetLowestLine()
    {
        int lowestLine = 0;
        foreach (KeyValuePair<GridCell, Bubble> kv in bubbles)
        {
            if (kv.Key.line > lowestLine)
            {
                lowestLine = kv.Key.line;
            }
        }
        return lowestLine;
    }

    /// <summary>
    /// Waits half a second, then tweens the container. Time grows with the square root of the lines
    /// moved, so 4 lines take 0.5 × 2 = 1 s. currentTopLine changes only after the wait.
    /// </summary>
    private IEnumerator SlideGrid(int topLine)
    {
        yield return new WaitForSeconds(slideDuration);
        int lineDifference = Mathf.Abs(topLine - currentTopLine);
        ballsContainer.transform.DOLocalMoveY(
            topLine * offsetStepY,
            slideDuration * Mathf.Sqrt(lineDifference),
            false
            );
        currentTopLine = topLine;
    }

	/// <summary>
	/// The next ball becomes the current one only if its type is still present on the grid;
	/// otherwise it is destroyed and a new random ball is made. A new next ball is always created,
	/// and both wait with colliders off until fired.
	/// </summary>
	private void SetPlayerBall()
    {
        if (nextPlayerBall != null && CheckBallType(nextPlayerBall.GetComponent<Bubble>().ballType))
        {
            playerBall = nextPlayerBall;
            playerBall.transform.position = startPointPlayer.position;
        }
        else
        {
            if (nextPlayerBall != null)
            {
                nextPlayerBall.GetComponent<Bubble>().Destroy();
            }
            var ballType = RandomBall();
            GameObject ball = Instantiate(ballPrefab, transform);
            ball.GetComponent<Bubble>().ballType = ballType;
            ball.transform.FindChild("Sprite").GetComponent<SpriteRenderer>().sprite = playerBalls[(int)ballType - 1];
            ball.transform.position = startPointPlayer.position;
            foreach (CircleCollider2D col in ball.GetComponents<CircleCollider2D>())
            {
                col.enabled = false;
            }
            playerBall = ball;
        }
        var nextBallType = RandomBall();
        GameObject nextBall = Instantiate(ballPrefab, transform);
        nextBall.GetComponent<Bubble>().ballType = nextBallType;
        nextBall.transform.FindChild("Sprite").GetComponent<SpriteRenderer>().sprite = playerBalls[(int)nextBallType - 1];
        nextBall.transform.position = nextPointPlayer.position;
        foreach (CircleCollider2D col in nextBall.GetComponents<CircleCollider2D>())
        {
            col.enabled = false;
        }
        nextPlayerBall = nextBall;
        // After a win, shots stay blocked even though balls are dealt.
        if (!win)
        {
            canPlay = true;
        }
    }

    /// <summary>
    /// An empty grid returns An. Otherwise it draws types 1 to 7 until CheckBallType accepts one,
    /// which always ends because some ordinary type is present or none is and any type passes.
    /// </summary>
    private BallType RandomBall()
    {
        var b = BallType.An;
        if (bubbles.Count == 0)
        {
            return b;
        }
        do
        {
            b = (BallType)UnityEngine.Random.Range(1, 8);
        } while (!CheckBallType(b));
        return b;
    }

    /// <summary>
    /// True when the type is present on the grid, or when no bubble has a type of 7 or less,
    /// including an empty grid. The early break can leave noOrdinaryColour unset, but found is
    /// already true in that case.
    /// </summary>
    private bool CheckBallType(BallType type)
    {
        bool found = false;
        bool noOrdinaryColour = true;
        foreach (KeyValuePair<GridCell, Bubble> bubble in bubbles)
        {
            if (type == bubble.Value.ballType)
            {
                found = true;
                break;
            }
            if ((int)bubble.Value.ballType <= 7)
            {
                noOrdinaryColour = false;
            }
        }
        if (noOrdinaryColour)
        {
            found = true;
        }
        return found;
    }

    /// <summary>
    /// Adds five balls at once; the label shows the new count halfway through its grow-and-shrink
    /// animation.
    /// </summary>
    public void UseCookie()
    {
        levelInfo.BallLimit += 5;
        StartCoroutine(CookieAnimation(2));
    }

    private IEnumerator CookieAnimation(float duration)
    {
        ballCountText.transform.DOScale(2, duration/2);
        yield return new WaitForSeconds(duration/2);
        ballCountText.text = levelInfo.BallLimit.ToString();
        ballCountText.transform.DOScale(1, duration/2);
    }

    /// <summary>
    /// Matches are collected first and removed after the loop, because removing from a Dictionary
    /// while enumerating it throws. Unlike SetBallOnGrid, no floating-bubble check or win check
    /// runs here.
    /// </summary>
    public void UseIrradiate()
    {
        List<GridCell> irradiated = new List<GridCell>();
        foreach (KeyValuePair<GridCell, Bubble> bubble in bubbles)
        {
            if (bubble.Value.ballType == irradiateBubble)
            {
                levelInfo.BallsGrid[bubble.Key.line][bubble.Key.col] = 0;
                bubble.Value.Destroy();
                irradiated.Add(bubble.Key);
            }
        }
        foreach (GridCell cell in irradiated)
        {
            bubbles.Remove(cell);
        }
        UpdateRadioactiveBubbles();
    }

    /// <summary>
    /// Replaces the current ball with a universalBubble-type ball drawn with the grid sprite set.
    /// With the default On, SetBallOnGrid gives it a neighbour's colour on landing.
    /// </summary>
    public void UseUniversal()
    {
        playerBall.GetComponent<Bubble>().Destroy();
        var ballType = universalBubble;
        GameObject ball = Instantiate(ballPrefab, transform);
        ball.GetComponent<Bubble>().ballType = ballType;
        ball.transform.FindChild("Sprite").GetComponent<SpriteRenderer>().sprite = balls[(int)ballType - 1];
        ball.transform.position = startPointPlayer.position;
        foreach (CircleCollider2D col in ball.GetComponents<CircleCollider2D>())
        {
            col.enabled = false;
        }
        playerBall = ball;
        playerBall.GetComponent<Bubble>().UpdateEffect();
    }
}
