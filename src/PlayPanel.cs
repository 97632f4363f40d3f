/*
 * Runs the match-3 board. It turns presses and drags into swaps, boost actions and clicks,
 * resolves matches and special-gem combos into delayed cell hits, refills emptied cells with
 * falling gems, and decides whether the level continues, is won or is lost. Delayed work goes
 * through allqueue, which is drained on every FixedUpdate, and every running effect holds an
 * interaction lock. When RemoveInteractionLock brings the count back to zero it calls
 * OnInteractionBecomeAllowed, which runs the between-turn steps one at a time. A per-cell
 * lockCount keeps falls and matches away from cells an effect still owns, while CheckCellUnlock,
 * ProcessCellFillIn and OnDropAnimDone pass gems down the board. Load must run before any input,
 * and each effect must add its own locks before it releases the lock of the step that started it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZalmeNex;

/**
 * Game play panel.
 * Displays level field, relative to gameScene layer
 */
public class PlayPanel : MonoBehaviour
{
    /// <summary>
    /// Bounds, in seconds, of the random pause during which a cell that a gem has just left stays
    /// locked before it refills. Refills in neighbouring columns therefore start at slightly
    /// different times. ByAllCellsShowScore also waits the minimum once per row.
    /// </summary>
    public const float MIN_TEMP_FILLNESS_TIME = 0.02f;
    public const float MAX_TEMP_FILLNESS_TIME = 0.05f;

    /// <summary>
    /// Size of one cell in panel units. Cell (row, col) sits at local (col * 70, -row * 70), so
    /// rows grow downwards and a board of nine columns is 630 units wide.
    /// </summary>
    public const int CELL_WIDTH = 70;
    public const int CELL_HEIGHT = 70;

    /// <summary>
    /// Extra delay per step of Manhattan distance for line, cross, bomb and nut-line hits. A cell
    /// four steps from a line gem is hit 4 * 0.08 + 0.1 = 0.42 s after the gem blows.
    /// </summary>
    private const float LINE_HIT_WAVE_SPEED = 0.08f;
    /// <summary>
    /// Time adjustment passed to AnimateSwap for swaps that involve a coin.
    /// </summary>
    private const float COIN_SWAP_TIME_ADJUSTMENT = -0.16f;
    /// <summary>
    /// Gap between successive fireballs of the whole-board blasts: the 40th cell is queued 40 *
    /// 0.015 = 0.6 s after the first. It is also the upper bound of the random pause before each
    /// gem in ByAllCellsShowScore.
    /// </summary>
    private const float BLOW_ALL_BLAST_SPEED = 0.015f;
    /// <summary>
    /// Wait after the last queued hit, or after a single gem blows, before an effect releases its
    /// cell locks and interaction lock.
    /// </summary>
    private const float BLOW_ANIM_TIMEOUT = 0.15f;
    /// <summary>
    /// Used both as the scale of each fire-drop effect and as the divisor that turns Range(0, 40)
    /// into the start delay of the second drop.
    /// </summary>
    private const float RADIUS_DISPERSION = 100.0f;
    private const float ANGLE_DISPERSION = 6.28318548f;
    /// <summary>
    /// Coin wave timing: a cell at distance d is reached at COIN_HIT_WAVE_SPEED * d +
    /// COIN_HIT_WAVE_DELAY, so d = 2 is reached at 0.53 s.
    /// </summary>
    public const float COIN_HIT_WAVE_SPEED = 0.18f;
    private const float COIN_HIT_WAVE_DELAY = 0.17f;
    /// <summary>
    /// Spacing of the bonus score popups for leftover moves or time. It is also used as the flight
    /// time of the fire drops.
    /// </summary>
    private const float WINNING_BONUS_POINTS_DELAY = 0.3f;

    public GemsLayer gemsLayer;
    public CellsLayer cellsLayer;
    public FieldLayer fieldLayer;

	/// <summary>
	/// Match statistics. match3All counts every match. match3Self counts only matches made while
	/// matchChainCounter is 1, that is, the first match after the board last came to rest. Load
	/// replaces both with fresh counters.
	/// </summary>
	public static Match3 match3Self;
	public static Match3 match3All;

    /// <summary>
    /// Real time at which Load ran, taken from Time.realtimeSinceStartup.
    /// </summary>
    public static float levelTimeStart = 0;

    public delegate void HitCellDelegate();
    public delegate void FieldCalmDelegate();
    public delegate void GhostFireChooseDelegate();

    /// <summary>
    /// Hooks for outside listeners. onHitCell fires at the start of each match and each boost hit.
    /// onFieldCalmed fires when a calm pass gets past matches, bombs and bubbles.
    /// onGhostFireChooseCell fires when the ghost-fire boost is armed. onHitCellComplete fires
    /// after a cell has been hit or refilled.
    /// </summary>
    public HitCellDelegate onHitCell;
    public FieldCalmDelegate onFieldCalmed;
    public GhostFireChooseDelegate onGhostFireChooseCell;
    public Action<CellData> onHitCellComplete;

    [SerializeField] public GameObject cellView;
    
    [SerializeField] 
    GameObject RightPanelAnchor;

    [SerializeField] 
    private ScorePopup scorePopupPrefab;

    /// <summary>
    /// Both are set by Load. Most methods read level.cells and level.gems and assume Load has
    /// already run.
    /// </summary>
    public LevelScene scene;
    public LevelData level;

    /// <summary>
    /// Number of running effects that block input; zero means the board is idle. It changes only
    /// through AddInteractionLock and RemoveInteractionLock, plus the direct resets in Start and
    /// ResumeGame.
    /// </summary>
    private int interactionLockCount = 0;
    /// <summary>
    /// While this is true, the calm handler only stops the level timer and makes no refill, win or
    /// loss checks.
    /// </summary>
    private bool isPaused = false;

    /// <summary>
    /// Press state from OnPressDown: board-space coordinates, the cell under the pointer, and
    /// whether a release in the same cell counts as a click.
    /// </summary>
    private float onDownX;
    private float onDownY;
    private int onDownRow;
    private int onDownCol;
    private CellData onDownCell;
    private bool cellClickAllowed = false;
    
    /// <summary>
    /// swapAllowed lets a drag start a swap. When swapAllowedOnlyCells is non-empty, presses,
    /// selections and swaps are limited to the cells it lists.
    /// </summary>
    private bool swapAllowed = false;
    private List<CellData> swapAllowedOnlyCells = new List<CellData>();
    private CellData selectedCell;

    /// <summary>
    /// Cells of the current match that a clew gem's blast must not pick. ProcessCellMatch sets the
    /// list and HitClewGem clears it when its blast ends.
    /// </summary>
    private List<CellData> clewIgnoredCells = new List<CellData>();

    /// <summary>
    /// delayedMatchCheck holds cells to test for a match at the next calm. It is filled after
    /// fetters, ivy legs and nuts are cleared, and by CheckMatches. sheduledSecondaryBombGems holds
    /// bombs that still owe their second explosion.
    /// </summary>
    private List<CellData> delayedMatchCheck = new List<CellData>();
    private List<GemData> sheduledSecondaryBombGems = new List<GemData>();

    /// <summary>
    /// Set when a turn or boost changed the board. The next calm with a move available pushes a
    /// save and clears the flag.
    /// </summary>
    private bool needSave = false;
    /// <summary>
    /// Counts matches since the board last came to rest. It multiplies the match score and picks
    /// the explosion sound, and ContinuePlay resets it.
    /// </summary>
    private int matchChainCounter = 0; 

    /// <summary>
    /// Undo stack of level snapshots. Load pushes the starting state and each settled, changed turn
    /// pushes another, so cancelling a turn needs at least two entries.
    /// </summary>
    private List<LevelDataSaver> saveList = new List<LevelDataSaver>();

    [System.NonSerialized]
    public List<MouseMechanics> mouseMechanicsList = new List<MouseMechanics>();

    [System.NonSerialized]
    public List<IvyMechanics> ivyMechanicsList = new List<IvyMechanics>();

    [System.NonSerialized]
    public BadMechanics badMechanics;
    
    [System.NonSerialized]
    public GoodMechanics goodMechanics;

    /// <summary>
    /// Created by Load only on bubble levels. Every use is guarded by a null check, so bubble work
    /// is skipped on other levels.
    /// </summary>
    public BubblesManager bubblesManager;

    /// <summary>
    /// Score values copied from Controls and GemLibrary by Load, so that the hit methods can read
    /// plain fields.
    /// </summary>
    private int simpleGemPoints = 0;
    private int iceHitScore = 0;
    private int fogHitScore = 0;
    private int runeGoalScore = 0;
    private int shellHitScore = 0;
    private int blockHitScore = 0;
    private int movableGarbageHitScore = 0;
    private int antilineGarbageHitScore = 0; 

    /// <summary>
    /// Multipliers of simpleGemPoints for gems destroyed by a color bomb, a bomb or a line.
    /// </summary>
    private float colorBombHitScoreCoef;
    private float bombHitScoreCoef;
    private float lineHitScoreCoef;

    /// <summary>
    /// While true, a cleared level with moves left turns the leftover moves into line gems before
    /// it finishes.
    /// </summary>
    public bool isPrimaryPlayLoop = true;
    
    /// <summary>
    /// Becomes true at the first final effect. Until then, a scheduled secondary bomb ends the calm
    /// pass early.
    /// </summary>
    private bool finalEffectPopupDone = false;

    /// <summary>
    /// False from a successful swap until a calm pass reaches its end; that pass raises
    /// OnPlayProcessesDone once.
    /// </summary>
    private bool isProcessesDone = true;
    public event Action OnPlayProcessesDone;

    /// <summary>
    /// Moving-gems boost state: catchedCell is the gem that was picked up, and movingGemTargetCell
    /// is the cell it will swap with.
    /// </summary>
    private CellData catchedCell;
    private CellData movingGemTargetCell;
    private bool movingGemLock = false;
    /// <summary>
    /// Number of shuffles in a row made because no move existed. It is reset when a move is found.
    /// </summary>
    private int noTurnShuffle = 0;

    /// <summary>
    /// Called by PlayDone to hand control back to the scene.
    /// </summary>
    private Action OnPlayDoneCallback;
    public Action<GameObject, Action> ShowParts;
    /// <summary>
    /// Seconds of idle play before ShowAvailableTurn highlights a possible move.
    /// </summary>
    private int hintDelayTime;

    /// <summary>
    /// Set by a successful swap on levels with timer bombs. DecrementTimerBomb reads it, and the
    /// calm handler reads it and clears it.
    /// </summary>
    private bool needDecrimentTimerBombs;

    /// <summary>
    /// Modifier keys, tracked in Update. In debug builds, a click with a left modifier held
    /// transforms the gem (see TryMakeTransformHack).
    /// </summary>
    public bool isCTRLPressed;
    public bool isALTPressed;
    public bool isSHIFTPressed;
    private bool isRightCTRLPressed;

    /// <summary>
    /// End-of-level state. generatorGemBound and specialWin are set when the win sequence starts.
    /// colOfGenerateGemsAfrerWin counts down the gems generated after all stars are reached; below
    /// zero, landed gems form no new matches. canBeginActionProcess opens the ProcessAction queue,
    /// and canHitActionGems lets the GemHitOnWin queue drain.
    /// </summary>
    private bool generatorGemBound;
    private bool specialWin;
    private int colOfGenerateGemsAfrerWin;
    private bool canBeginActionProcess;
    private bool canHitActionGems;

    public static Vector3 playPanelPos;

    /// <summary>
    /// Presses made while the moving-gems boost is armed. Two or more make the next match swap grow
    /// no fog.
    /// </summary>
    private int movingBoostActionCount;

    /// <summary>
    /// Set by each successful swap, so that chameleon cells change color once at the next calm.
    /// </summary>
    private bool bNeedActivateChameleons;

    /// <summary>
    /// The two cells targeted by the fire-drops boost: index 0 for the first drop and 1 for the
    /// second.
    /// </summary>
    private CellData[] cellData = new CellData[2];

    /// <summary>
    /// Set in Awake. Static callers reach the last PlayPanel that woke.
    /// </summary>
    public static PlayPanel instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Board size in panel units; 8 columns give 8 * 70 = 560.
    /// </summary>
    public int width {
        get { return level.cells.colCount * CELL_WIDTH; }
    }
    public int height {
        get { return level.cells.rowCount * CELL_HEIGHT; }
    }

    /// <summary>
    /// Named timed queues that CheckAllQueues drains on each FixedUpdate. Most delayed hits and
    /// lock releases go through them.
    /// </summary>
    private AllQueue allqueue = new AllQueue();
    /// <summary>
    /// Re-armed by each successful swap, so that tornados rotate at most once per turn.
    /// </summary>
    private bool bCanMakeTornado = true;
    public List<TornadoController> tornadoList = new List<TornadoController>();

    /// <summary>
    /// Called with the new lock count after every change.
    /// </summary>
    public Action<int> interationLockCountChange;

    // Use this for initialization
    private void Awake() {
        // Registers this panel as the static instance before any Start runs.
        instance = this;
    }

    private void Start() {
        Controls controls = Controls.instance;

        colOfGenerateGemsAfrerWin = Controls.instance.countOfGenerateGemsAfterWin;
        // NGUI sends events that no widget takes to this object, which is how the OnPress and
        // OnDrag methods below receive board input.
        UICamera.fallThrough = gameObject;
        // Resets the per-level flags, so the panel starts idle, unpaused and with no chain.
        isPrimaryPlayLoop = true;
        isPaused = false;
        interactionLockCount = 0;
        matchChainCounter = 0;
        needSave = false;
        finalEffectPopupDone = false;

        GemFallProcessor.InitFallParameters(controls.gemFallAcceleration, controls.gemFallMaxSpeed, controls.gemFallMaxDiagonalSpeed);
        Controls.instance.restrictionFailedBoostPriceDelta = 0;
    }

    public CellsLayer GetCellsLayer()
    {
        return cellsLayer;
    }

    private void Update()
    {
        // check the ctrl pressed for debug
        if (Input.GetKeyDown(KeyCode.LeftControl)) {
            isCTRLPressed = true;
        }
        if (Input.GetKeyUp(KeyCode.LeftControl)) {
            isCTRLPressed = false;
        }
        // check the alt pressed for debug
        if (Input.GetKeyDown(KeyCode.LeftAlt)) {
            isALTPressed = true;
        }
        if (Input.GetKeyUp(KeyCode.LeftAlt)) {
            isALTPressed = false;
        }
        // check the shift pressed for debug
        if (Input.GetKeyDown(KeyCode.LeftShift)) {
            isSHIFTPressed = true;
        }
        if (Input.GetKeyUp(KeyCode.LeftShift)) {
            isSHIFTPressed = false;
        }

        if (Input.GetKeyDown(KeyCode.RightControl)) {
            isRightCTRLPressed = true;
        }
        if (Input.GetKeyUp(KeyCode.RightControl)) {
            isRightCTRLPressed = false;
        }
    }

    private void FixedUpdate() {
        // The queues are driven from the fixed step. Inside FixedUpdate, Unity's Time.deltaTime
        // returns the fixed step length, and that is what CheckQueue subtracts.
        CheckAllQueues();
	}

	private void CheckAllQueues() {
		// The special entries of every queue run first. They are not timed and wait only for their
		// flag.
		for (int i = 0; i < allqueue.GetAll().Count; i++) {
			CheckSpecialQueue (allqueue.GetAll () [i].Special);
		}

        // GemHitOnWin is drained here and skipped in the loop below.
        CheckGemHitOnWinQueue();

        // Simple queues advance only while neither a color-bomb fireball (a ColorBombBlast special
        // entry) nor a ProcessAction special entry is pending, so delayed hits keep their timing
        // relative to the fireballs. ProcessAction also waits for canBeginActionProcess, and Boost
        // and Nuts wait while their own special entries are pending.
        for (int i = 0; i < allqueue.GetAll().Count; i++) {
			Queue queue = allqueue.GetAll() [i];

			if (queue.Type == QueueEnum.ProcessAction && !canBeginActionProcess) {
				continue;
			} else if (queue.Type == QueueEnum.Boost && queue.Special.Count > 0) {
				continue;
			} else if (queue.Type == QueueEnum.Nuts && queue.Special.Count > 0) {
				continue;
			} else if (queue.Type == QueueEnum.GemHitOnWin) {
                continue;
            } else if (allqueue.GetQueue (QueueEnum.ColorBombBlast).Special.Count == 0
				&& allqueue.GetQueue (QueueEnum.ProcessAction).Special.Count == 0) {
				CheckQueue(allqueue.GetAll()[i].Simple);
			}
		}
	}

    /// <summary>
    /// Every entry loses the frame time, but only the head is tested and run, so entries fire
    /// strictly in the order they were added. A later entry whose time has run out still waits
    /// behind an unexpired head, which is why the effects queue their hits sorted by distance. When
    /// the head fires it is removed and i steps back, so the next entry is handled in the same
    /// pass.
    /// </summary>
    private void CheckQueue(List<QueueData> queue) {
        for (int i = 0; i < queue.Count; i++) {
            queue[i].TimeToInvoke -= Time.deltaTime;
            if (queue[0].TimeToInvoke <= 0) {
                if (queue[0].SimpleAct != null) {
                    queue[0].SimpleAct();
                } else {
                    // An entry built with a method name calls that method by name. Only
                    // CheckNeedHitCell is recognised here, with OtherParam passed as the score
                    // coefficient.
                    switch (queue[0].Method) {
                        case "CheckNeedHitCell": CheckNeedHitCell(queue[0].Cell, false, queue[0].OtherParam, false); break;
                    }
                }

                // When set, Act runs in addition to SimpleAct or the named method, and receives
                // the entry's cell.
                if (queue[0].Act != null) {
                    queue[0].Act(queue[0].Cell);
                }

                queue.RemoveAt(0);
                i--;
            }
        }
    }

    /// <summary>
    /// Special entries are added with OtherParam -1 and wait, untimed, until something sets it to
    /// 1; the fire-drop tweens do this when they finish. Only the head is checked, so a pending
    /// head holds back every entry behind it.
    /// </summary>
    private void CheckSpecialQueue(List<QueueData> specialQueue) {
        for (int i = 0; i < specialQueue.Count; i++) {
            if (specialQueue[0].OtherParam == 1) {
                if (specialQueue[0].Act != null) {
                    specialQueue[0].Act(specialQueue[0].Cell);
                }

                switch (specialQueue[0].Method) {
                    case "DropsBoom0": DropsBoom0(); break;
                    case "DropsBoom1": DropsBoom1(); break;
                    case "CheckNeedHitCell": CheckNeedHitCell(specialQueue[0].Cell, false, specialQueue[0].OtherParam, false); break;
                }

                specialQueue.RemoveAt(0);
                i--;
            }
        }
    }
	
    /// <summary>
    /// Once the final-effect scan finds no special gem left, hits each gem recorded in the
    /// GemHitOnWin queue, in random order.
    /// </summary>
    private void CheckGemHitOnWinQueue() {
        if (canHitActionGems) {
            List<QueueData> queue = allqueue.GetQueue(QueueEnum.GemHitOnWin).Simple;
            // ToList makes a copy, so the gems are removed from the copy and the stored queue is
            // cleared once the copy is taken.
            queue = queue.OrderBy(o => o.Cell.col).ThenBy(o => o.Cell.row).ToList();
            allqueue.GetQueue(QueueEnum.GemHitOnWin).Simple.Clear();
            // i++ and i-- cancel each other, so i stays 0 and the loop runs until the copy is
            // empty, taking one random entry per pass. Three entries give three hits.
            for (int i = 0; i < queue.Count; i++, i--) {
                int randomly = Garmerel.Random.Range(0, queue.Count);
                HitGem(queue[randomly].Gem, queue[randomly].Cell, false);
                queue.RemoveAt(randomly);
            }
        }
    }       
    
    /// <summary>
    /// NGUI press callback: true on press, false on release.
    /// </summary>
    private void OnPress(bool isPressed) {
        if (isPressed) {
            OnPressDown();
        }
        else {
            OnPressUp();
        }
    }

    /// <summary>
    /// Drag handling. A drag of about one cell away from the pressed cell swaps the two gems. With
    /// the moving-gems boost, a drag only records the cell under the pointer.
    /// </summary>
    private void OnDrag() {
        // A drag that started outside the board can never swap.
        if (swapAllowed && onDownCell == null) {
            swapAllowed = false;
            return;
        }

        if (swapAllowed) {
            if (LevelUI.onDrag) {
                CellListData cells = level.cells;

                // Cell lookup with a bounds check; returns null off the board.
                System.Func<int, int, CellData> GetCell = (r, c) => {
                    if (r < 0 || c < 0 || r >= cells.rowCount || c >= cells.colCount) {
                        return null;
                    }

                    return cells.matrix[r][c];
                };

                Vector2 mouseWorldPos = (Vector2)(Camera.main.ScreenPointToRay(Input.mousePosition).GetPoint(0));

                float x = 0;
                float y = 0;

                // Same conversion as in OnPressDown. Adding half a cell centres the 70-unit cells
                // on their local origins, and y is negated because rows grow downwards. A pointer
                // 100 units right of the panel gives x = 135, which is column 1.
                x = mouseWorldPos.x - transform.localPosition.x + (CELL_WIDTH / 2);
                y = -(mouseWorldPos.y - transform.localPosition.y - (CELL_HEIGHT / 2));

                int mouseRow = Mathf.FloorToInt(y / CELL_HEIGHT);
                int mouseCol = Mathf.FloorToInt(x / CELL_WIDTH);

                // Not a true distance: it is the row offset minus the column offset. It is 1 for a
                // drag one row straight up or down (1, 0), and also for (2, 1); in those cases the
                // cell under the pointer is used.
                int distance = Mathf.Abs(mouseRow - onDownRow) - Mathf.Abs(mouseCol - onDownCol);

                // With the moving-gems boost, a drag only retargets the caught gem. The swap
                // itself happens on release, in OnPressUp.
                if (ActiveBoost != null) {
                    if (ActiveBoost.boostData.id == BoostLibrary.ID_MOVING_GEMS) {
                        CellData targetCell = GetCell(mouseRow, mouseCol);
                        if (catchedCell != null && targetCell != null && catchedCell != targetCell) {
                            movingGemTargetCell = targetCell;
                        }
                        return;
                    }
                }

                CellData otherCell = null;

                if (distance == 1) {
                    otherCell = GetCell(mouseRow, mouseCol);
                } else {
                    // Otherwise the drag is judged from the press point. More than 10 units
                    // horizontally picks the left or right neighbour; failing that, more than 10
                    // units vertically picks the one above or below. A 15-unit drag to the right
                    // picks onDownCol + 1.
                    int deltaX = (int)(x - this.onDownX);
                    int deltaY = (int)(y - this.onDownY);

                    if (Mathf.Abs(deltaX) > 10) {
                        otherCell = GetCell(onDownRow, onDownCol + (deltaX < 0 ? -1 : 1));
                    } else if (Mathf.Abs(deltaY) > 10) {
                        otherCell = GetCell(onDownRow + (deltaY < 0 ? -1 : 1), onDownCol);
                    }
                }

                // Under a tutorial restriction, the target must be in the allowed list.
                if (swapAllowedOnlyCells.Count > 0 && swapAllowedOnlyCells.IndexOf(otherCell) < 0) {
                    otherCell = null;
                }

                // Both flags are cleared before MakeSwap, so the rest of the drag and the release
                // do nothing more.
                if (otherCell != null && otherCell.TestAllowsSwapOutGem()) {
                    cellClickAllowed = false;
                    swapAllowed = false;
                    MakeSwap(onDownCell, otherCell);
                }
            }
        }
    }

    /// <summary>
    /// Lets other scripts check that a panel exists and that its level is loaded before they touch
    /// cells.
    /// </summary>
    public static bool IsAvailable() {
        if (instance == null) {
            return false;
        }
        if (instance.level == null) {
            return false;
        }
        if (instance.level.cells == null) {
            return false;
        }
        if (instance.level.cells.list == null) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sets up a level. The layers are built field first, then cells, then gems. Tornado
    /// controllers and chameleon color runners are created after cellsLayer, because
    /// LoadColorRunnersForChameleons reads its cell views.
    /// </summary>
    public void Load(LevelScene scene, LevelData level, Action playDoneCallback, Action<GameObject, Action> ShowParts) {
        this.scene = scene;
        this.level = level;
        OnPlayDoneCallback = playDoneCallback;
        this.ShowParts = ShowParts;

        // Logs the level start with fresh counters, then resets the static counters for this
        // level.
        LogTable.AddTransactionLevel(level.levelLib.id, LevelScene.startBoosts.Count > 0, false, 0, LogTable.TransactionType.LEVEL_START, 0, 0, 0, new Match3(), new Match3(), false);
        match3Self = new Match3();
        match3All = new Match3();
        levelTimeStart = Time.realtimeSinceStartup;

        Controls controls = Controls.instance;
        simpleGemPoints = GemLibrary.instance.simpleItem.points;
        lineHitScoreCoef = controls.lineHitScoreCoef;
        bombHitScoreCoef = controls.bombHitScoreCoef;
        colorBombHitScoreCoef = controls.colorBombHitScoreCoef;
        shellHitScore = controls.shellHitScore;
        blockHitScore = controls.blockHitScore;
        iceHitScore = controls.iceHitScore;
        fogHitScore = controls.fogHitScore;
        runeGoalScore = controls.runeGoalScore;
        movableGarbageHitScore = controls.movableGarbageHitScore;
        antilineGarbageHitScore = controls.antilineGarbageHitScore;
        hintDelayTime = controls.gemHintDelayTime;

        fieldLayer.CreateFieldLayer();
        cellsLayer.Create();
        gemsLayer.Create();

        SetupTornadoControllers();
        LoadColorRunnersForChameleons();

        if (level.hasBubblesGenerator || BubblesManager.BubblesLevelMode) {
            bubblesManager = new BubblesManager();
        }

        // The starting snapshot becomes the bottom of the undo stack.
        saveList.Add(level.CreateSave());
        // Starts the level clock, arms CheckTimer on time-limited levels, and schedules the idle
        // move hint.
        level.StartTimer();
        CheckTimer();
        TryStartHintTimer();
    }

    /// <summary>
    /// In portrait, the panel goes to the given position. In landscape, it sits left of
    /// RightPanelAnchor by a third of the board width, which is 210 units for nine columns. The
    /// result is cached in playPanelPos.
    /// </summary>
    public void SetupPosition(float x, float y) {
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown) {
            transform.position = new Vector3(x, y);
        } else {
            transform.position = new Vector3(RightPanelAnchor.transform.position.x - width / 3f, y);
        }
        playPanelPos = transform.position;
    }

    /// <summary>
    /// Press handling: finds the cell under the pointer, runs the armed targeted boost on it if
    /// there is one, and otherwise prepares a click or drag.
    /// </summary>
    private void OnPressDown() { 
        // Presses are ignored while any effect runs or the game is paused.
        if (!interactionAllowed || isPaused) {
            return;
        }

        Vector2 mouseWorldPos = (Vector2)(Camera.main.ScreenPointToRay(Input.mousePosition).GetPoint(0));

        // Press point in board space; row and column are floor(coordinate / 70). Outside the grid,
        // onDownCell stays null.
        onDownX = mouseWorldPos.x - transform.localPosition.x + (CELL_WIDTH / 2);
        onDownY = -(mouseWorldPos.y - transform.localPosition.y - (CELL_HEIGHT / 2));
        onDownRow = Mathf.FloorToInt(onDownY / CELL_HEIGHT);
        onDownCol = Mathf.FloorToInt(onDownX /CELL_WIDTH);

        CellListData cells = level.cells;
        onDownCell = null;

        if (onDownRow >= 0 && onDownCol >= 0 && onDownRow < cells.rowCount && onDownCol < cells.colCount) {
            onDownCell = cells.matrix[onDownRow][onDownCol];

            // Untouchable cells respond only to the ghost-fire boost, and only when they are not a
            // mechanics body. That hit clears an ivy leg instead of a gem.
            if (onDownCell.isUntouchable) {
                if (ActiveBoost != null && ActiveBoost.boostData.isGhostFire) {
                    if (!onDownCell.isMechanicsBody) {
                        ProcessBoostGhostFireHit(onDownCell, () => { BlowIvyLeg(onDownCell); });
                    }
                }
                return;
            }
            // Armed boosts are tried in this order, and each one that applies consumes the press.
            // A boost whose condition fails lets the press fall through to selection.
            if (ActiveBoost != null) {
                if (ActiveBoost.boostData.isGhostFire) {
                    if (onDownCell.enabled && (onDownCell.gem != null) && !onDownCell.gem.libItem.isGuidable) {
                        if (swapAllowedOnlyCells.Count == 0 || swapAllowedOnlyCells.IndexOf(onDownCell) >= 0) {
                            ProcessBoostGhostFireHit(onDownCell, () => { CheckNeedHitCell(onDownCell, false); });
                            return;
                        }
                    }
                }
                if (ActiveBoost.boostData.isMovingGems) {
                    if (onDownCell.gem != null) {
                        ProcessBoostMovingGemsCatching(onDownCell);
                        return;
                    }
                }
                if (ActiveBoost.boostData.isLineTransformer) {
                    if (onDownCell.gem != null) {
                        ProcessBoostTransformToLine(onDownCell);
                        return;
                    }
                }
				if (ActiveBoost.boostData.isMagicCross)
				{
					if (onDownCell.gem != null)
					{
						ProcessBoostMagicCross(onDownCell);
						return;
					}
				}
                if (ActiveBoost.boostData.isColorBomb) { 
                    if (onDownCell.gem != null) {
                        ProcessColorBombBoost(onDownCell);
                        return;
                    }
                }
            }
        }
        // Under a tutorial restriction, cells outside the allowed list cannot be pressed.
        if (swapAllowedOnlyCells.Count > 0 && swapAllowedOnlyCells.IndexOf(onDownCell) < 0) {
            onDownCell = null;
        }

        // The press can become a click on release, and a drag swap if the cell's gem may leave it.
        if (onDownCell != null) {
            cellClickAllowed = true;
            swapAllowed = onDownCell.TestAllowsSwapOutGem();
        }
    }

    /// <summary>
    /// Ghost-fire boost: spends the boost, flies its stick to the cell, plays the hit animation and
    /// then runs callback, which hits either the cell or an ivy leg.
    /// </summary>
    private void ProcessBoostGhostFireHit(CellData targetCell, Action callback) {
        // During an unfinished tutorial, only tutorial cells respond.
        if (TutorialLevel.instance != null && !TutorialLevel.instance.tutorialComplete && 
            !TutorialLevel.IsTutorialCell(targetCell)) {
            //Do Nothing
            return;
        }

		// A bare coin (no fetter, no shell) is not a valid target, and the boost is kept.
		if (targetCell.gem.libItem.id == GemLibrary.ID_COIN && 
			!targetCell.hasFetter && targetCell.shell == null && 
			targetCell.shellColor == null) {

			//Do nothing
			return;
		}

        AudioManager.instance.Play("destroy_gem_whip");

        // Runs after the animation. The hit in callback adds its own locks before this lock is
        // released, so the count never touches zero in between and the calm handler waits for the
        // whole cascade.
        Action OnAnimDone = () => {
            if (onHitCell != null) {
                onHitCell();
            }
            callback();
            ResetActiveBoost();
            needSave = true;

            if (bubblesManager != null)
            {
                bubblesManager.isMatchCheckNeeded = true;
            }

            RemoveInteractionLock("ProcessBoostWhipHit");
            BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
            boosts.UnactiveAll();
        };

        // The boost is spent and logged before the animation starts.
        UserData.instance.DecrementBoost(ActiveBoost.boostData.id);
 		LogTable.AddTransactionSpend(level.levelLib.id, ActiveBoost.boostData.id);
        AddInteractionLock("ProcessBoostWhipHit");

        ActiveBoost.BoostStick.AnimateToCell(cellsLayer.cellViews[targetCell], 
            () => gemsLayer.AnimateGhostFireHit(targetCell, OnAnimDone) );
    }

    /// <summary>
    /// Press with the moving-gems boost. The first valid press picks up a gem, and a press on
    /// another gem marks it as the swap target. Every press counts toward movingBoostActionCount,
    /// even a rejected one. For example, picking up (1) and then tapping the target (2) means the
    /// match check after the swap sees 2 and grows no fog.
    /// </summary>
    private void ProcessBoostMovingGemsCatching(CellData targetCell) {
        movingBoostActionCount++;

        // Disabled cells, guidable gems and fettered gems cannot be moved.
        if (!targetCell.enabled || targetCell.gem.libItem.isGuidable || targetCell.hasFetter) {
            return;
        }

        swapAllowed = targetCell.TestAllowsSwapOutGem();
        if (catchedCell != null && catchedCell != targetCell) {
            movingGemTargetCell = targetCell;
            return;
        }

        catchedCell = targetCell;
    }

    /// <summary>
    /// Line-transformer boost: once the stick reaches the cell, turns a plain simple gem (not a
    /// sphere or crystal view) into a line gem of random orientation, then saves a snapshot. Unlike
    /// the other targeted boosts, it is charged inside the animation callback and takes no
    /// interaction lock.
    /// </summary>
    private void ProcessBoostTransformToLine(CellData targetCell) {
        if (!GemLibrary.instance.IsSimpleItem(targetCell.gem.libItem) || gemsLayer.gemViews[targetCell.gem].isSphere || gemsLayer.gemViews[targetCell.gem].isCrystall) {
            return;
        }

		ActiveBoost.BoostStick.AnimateToCell(cellsLayer.cellViews[targetCell], () => {
            UserData.instance.DecrementBoost(ActiveBoost.boostData.id);
            LogTable.AddTransactionSpend(level.levelLib.id, ActiveBoost.boostData.id);

            TransformGem(targetCell.gem, GemLibrary.instance.lineItem, (Garmerel.Random.Range(0f, 1f) > 0.5f));
            SaveLevelState();
            ResetActiveBoost();

            BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
            boosts.UnactiveAll();
        });
    }

	/// <summary>
	/// Magic-cross boost: after the stick arrives, fires a line in all four directions from the
	/// cell. No cell is hit directly; the target is the first cell of the cross walk and is hit
	/// from the queue like the others.
	/// </summary>
	private void ProcessBoostMagicCross(CellData targetCell)
	{
		if (targetCell.gem.libItem.id == GemLibrary.ID_COIN && 
			!targetCell.hasFetter && targetCell.shell == null && 
			targetCell.shellColor == null) {

			//Do nothing
			return;
		}

		ActiveBoost.BoostStick.AnimateToCell(cellsLayer.cellViews[targetCell], () =>
		{
            AudioManager.instance.Play("destroy_gem_whip");

            Action OnProcessDone = () =>
			{
				if (onHitCell != null)
				{
					onHitCell();
				}

				ProcessSimpleCrossComboEffect(targetCell, new CellData[0]);
				ResetActiveBoost();
				needSave = true;

				RemoveInteractionLock("ProcessBoostWhipHit");

				BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
				boosts.UnactiveAll();
			};

			UserData.instance.DecrementBoost(ActiveBoost.boostData.id);
			LogTable.AddTransactionSpend(level.levelLib.id, ActiveBoost.boostData.id);
			// The lock is taken and released around ProcessSimpleCrossComboEffect, which holds its
			// own lock until its queue entries have run.
			AddInteractionLock("ProcessBoostWhipHit");

			OnProcessDone();
		});
	}

    /// <summary>
    /// Color-bomb boost: turns a plain simple gem into a color bomb. SelectCellForTransform tests
    /// the main cell first, so the tapped cell itself is transformed.
    /// </summary>
    private void ProcessColorBombBoost(CellData targetCell) {
        if (!GemLibrary.instance.IsSimpleItem(targetCell.gem.libItem) || gemsLayer.gemViews[targetCell.gem].isSphere || gemsLayer.gemViews[targetCell.gem].isCrystall) {
            return;
        }

		ActiveBoost.BoostStick.AnimateToCell(cellsLayer.cellViews[targetCell], () =>
		{
            AudioManager.instance.Play("destroy_gem_whip");

            Action OnProcessDone = () =>
			{
				if (onHitCell != null)
				{
					onHitCell();
				}

				List<CellData> list = new List<CellData>() { targetCell };
				CellData transformTestCell = TryTransformGem(targetCell, list, GemLibrary.instance.colorBombItem);
				ResetActiveBoost();
				needSave = true;

				RemoveInteractionLock("ProcessBoostWhipHit");

				BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
				boosts.UnactiveAll();
			};

			UserData.instance.DecrementBoost(ActiveBoost.boostData.id);
			LogTable.AddTransactionSpend(level.levelLib.id, ActiveBoost.boostData.id);
			AddInteractionLock("ProcessBoostWhipHit");

			OnProcessDone();
		});
    }

    /// <summary>
    /// Nut-cracker boost, on a timeline. At 0 s, input locks and the cracker flies from the boost
    /// button to the board centre. At 1.0 s, every nut without a fetter that was on the board at
    /// activation is hit. At 1.5 s the flight reverses, and at 2.0 s the object is destroyed and
    /// the lock released.
    /// </summary>
    private void ProcessNutCrackerBoost() {
        AddInteractionLock("ProcessBoostNutCracker");
        UserData.instance.DecrementBoost(ActiveBoost.boostData.id);
        LogTable.AddTransactionSpend(level.levelLib.id, ActiveBoost.boostData.id);

        GameObject nutCracker = Instantiate(Resources.Load("Mechanics/NutCracker")) as GameObject;
        nutCracker.transform.parent = transform;

        TweenPosition nutCrackerPositionAnimator = nutCracker.GetComponent<TweenPosition>();

        // Board centre in panel space, the same point GetPlayPanelLocalCenter returns.
        nutCrackerPositionAnimator.to = new Vector3(width * 0.5f - CELL_WIDTH / 2, -(height * 0.5f - CELL_HEIGHT / 2), -101.0f);

        // The boost button lives in NGUI space, so its position is mapped into the tk2d world and
        // then made relative to the panel.
        nutCrackerPositionAnimator.from = NguiHelper.NGUIToTk2dWorldPoint(SceneManager.instance.mainCamera, nguiCamera, ActiveBoost.transform.position) 
            - this.transform.localPosition;

        // Nuts are collected now, so gems that fall in during the animation are not hit.
        List<CellData> nuts = new List<CellData>();
        foreach (CellData cell in level.cells.list) {
            if (cell.gem != null && cell.gem is NutGemData && !cell.hasFetter) {
                nuts.Add(cell);
            }
        }

        this.Invoke(1.0f, () => { 
            foreach (CellData cell in nuts) {
                CheckNeedHitCell(cell, false);
            }
        });

        this.Invoke(1.5f, () => {
            nutCrackerPositionAnimator.from = NguiHelper.NGUIToTk2dWorldPoint(SceneManager.instance.mainCamera, nguiCamera, ActiveBoost.transform.position)
                - this.transform.localPosition;
            nutCrackerPositionAnimator.PlayReverse();

            nutCracker.GetComponent<Animator>().enabled = false;
            nutCracker.GetComponent<TweenScale>().enabled = true;
        });

        this.Invoke(2.0f, () => { 
            ResetActiveBoost();
            needSave = true;

            BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
            boosts.UnactiveAll();

            Destroy(nutCracker);

            RemoveInteractionLock("ProcessBoostNutCracker");
        });
    }

    /// <summary>
    /// Pushes the current level state onto the undo stack.
    /// </summary>
    private void SaveLevelState() { 
        saveList.Add(level.CreateSave());
    }

    private Transform magnifierCursor;
    /// <summary>
    /// Disarms the current boost, restores any gem the moving-gems boost had shrunk, and zeroes the
    /// press counter.
    /// </summary>
    public void ResetActiveBoost() {
        if (ActiveBoost != null) {
            HideMovingGem();
            this.ActiveBoost = null;
            movingBoostActionCount = 0;
        }
    }

    /// <summary>
    /// Shows the hand cursor on the caught gem and shrinks whichever of its sprites is active. Does
    /// nothing when no gem is caught or a cursor already exists.
    /// </summary>
    private void ShowMagnifier() {
        if (catchedCell == null) {
            return;
        }

        if (magnifierCursor != null) {
            return;
        }

        Transform cursor = (Transform)Instantiate(ContentHelper.instance.specialEffect.boostMovingGemsHand);
        GemView cellGem = this.gemsLayer.gemViews[ catchedCell.gem ];
        cursor.transform.parent = cellGem.transform;
        
        if (cellGem.transform.Find("gem").gameObject.activeInHierarchy) {
            cellGem.transform.Find("gem").localScale = new Vector3(0.3f, 0.3f);
            if (cellGem.transform.Find("polosatic_front").gameObject.activeInHierarchy) {
                cellGem.transform.Find("polosatic_front").localScale = new Vector3(0.3f, 0.3f);
            }
            if (cellGem.transform.Find("polosatic_back").gameObject.activeInHierarchy) {
                cellGem.transform.Find("polosatic_back").localScale = new Vector3(0.3f, 0.3f);
            }
        }
        else if (cellGem.transform.Find("bomb").gameObject.activeInHierarchy) {
            cellGem.transform.Find("bomb").localScale = new Vector3(0.3f, 0.3f);
        }
        else if (cellGem.transform.Find("colorBomb").gameObject.activeInHierarchy) {
            cellGem.transform.Find("colorBomb").localScale = new Vector3(0.4f, 0.4f);
        }

        cursor.transform.localScale = new Vector3(130.0f, 130.0f, 1.0f);
        cursor.transform.localPosition = new Vector3(0f, 0f, -9f);

        magnifierCursor = cursor;
    }

    private void HideMagnifier() {

        catchedCell = null;

        if (magnifierCursor != null) {
            Destroy(magnifierCursor.gameObject);
            magnifierCursor = null;
        }
    }


    /// <summary>
    /// Restores the caught gem's sprite scales and removes the cursor. The scales are written as
    /// fixed values, not read back, so they must match the resting scales of these children in the
    /// gem view.
    /// </summary>
    private void HideMovingGem() {
        if (magnifierCursor == null) {
            return;
        }

        magnifierCursor.parent.Find("gem").localScale = new Vector3(0.55f, 0.55f);
        magnifierCursor.parent.Find("polosatic_back").localScale = new Vector3(0.5f, 0.5f);
        magnifierCursor.parent.Find("polosatic_front").localScale = new Vector3(0.5f, 0.5f);
        magnifierCursor.parent.Find("bomb").localScale = new Vector3(0.55f, 0.55f);
        magnifierCursor.parent.Find("colorBomb").localScale = new Vector3(0.6f, 0.6f);

        HideMagnifier();
    }

    
    /// <summary>
    /// Release handling. With the moving-gems boost, it performs the swap when a caught gem and a
    /// valid target both exist; otherwise it shows the magnifier on the caught gem and waits.
    /// Without that boost, a release in the pressed cell counts as a click.
    /// </summary>
    private void OnPressUp() {
        if (ActiveBoost != null && ActiveBoost.boostData.id == BoostLibrary.ID_MOVING_GEMS) {
            if (catchedCell != null && movingGemTargetCell != null &&
                movingGemTargetCell.gem != null && !movingGemTargetCell.gem.libItem.isGuidable && !movingGemTargetCell.hasFetter) {
                Debug.Log("OnPressUp ID_MOVING_GEMS");
                movingGemLock = false;
                UserData.instance.DecrementBoost(ActiveBoost.boostData.id);
                LogTable.AddTransactionSpend(level.levelLib.id, ActiveBoost.boostData.id);

                // ActiveBoost is cleared before the swap, so the match check and the calm handler
                // run with no boost armed.
                ActiveBoost = null;
                MakeMovingGemsSwap(catchedCell, movingGemTargetCell);
                swapAllowed = false;
                catchedCell = null;
                ActiveBoost = null;

                BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
                boosts.UnactiveAll();
            } else {
                ShowMagnifier();
                movingGemTargetCell = null;
            }
            return;
        } else if (ActiveBoost == null && magnifierCursor != null) {
            movingGemLock = false;
            movingGemTargetCell = null;
            catchedCell = null;
            HideMovingGem();
        }
        swapAllowed = false;

        if (cellClickAllowed) {
            cellClickAllowed = false;
            Vector2 mouseWorldPos = (Vector2)(Camera.main.ScreenPointToRay(Input.mousePosition).GetPoint(0));
            
            float x = 0;
            float y = 0;
            x = mouseWorldPos.x - transform.localPosition.x + (CELL_WIDTH / 2);
            y = -(mouseWorldPos.y - transform.localPosition.y - (CELL_HEIGHT / 2));
            int mouseRow = Mathf.FloorToInt(y / CELL_HEIGHT);
            int mouseCol = Mathf.FloorToInt(x / CELL_WIDTH);

            // Only a release over the same cell as the press counts as a click.
            if (mouseRow == onDownRow && mouseCol == onDownCol) {
                ProcessCellClick(onDownCell);
            }
        }
    }

    /// <summary>
    /// Click selection. The first click selects a cell, a click on an orthogonal neighbour swaps, a
    /// click farther away moves the selection, and a click on the selected cell changes nothing.
    /// With (2,3) selected, (2,4) is 1 away and swaps, while (3,4) is 2 away and reselects.
    /// </summary>
    private void ProcessCellClick(CellData cell) {
        if (TutorialHint.instance != null && TutorialLevel.instance != null && 
            !TutorialLevel.IsTutorialCell(cell) && !TutorialLevel.instance.tutorialComplete) {
            return; 
        }

        if (selectedCell == null) {
            TrySelectCell(cell);

        } else if (cell != selectedCell) { //two clicks

            int distance = (int)(Mathf.Abs(cell.row - selectedCell.row) + Mathf.Abs(cell.col - selectedCell.col));

            if (distance == 1) {
                if (cell.TestAllowsSwapOutGem()) {
                    MakeSwap(selectedCell, cell);
                }
            } else {

                KillSelection();
                TrySelectCell(cell);
            }
        }
    }

    /// <summary>
    /// Selects a cell whose gem may be swapped out. Nothing happens when a boost is armed, or when
    /// a tutorial restriction allows only its first listed cell and this is another.
    /// </summary>
    private void TrySelectCell(CellData cell) {
        if (ActiveBoost != null) {
            return;
        }

        if (swapAllowedOnlyCells.Count > 0 && swapAllowedOnlyCells[0] != cell) {
            return;
        }

        if (cell.TestAllowsSwapOutGem()) {
            if (TryMakeTransformHack(cell.gem)) {
                return;
            }

            selectedCell = cell;
            gemsLayer.VisibleSelection(cell.gem, true);
        }
    }

    /// <summary>
    /// Debug-build shortcut: a click with a modifier held transforms the gem instead of selecting
    /// it. Ctrl wins over Alt, and Alt over Shift. Ctrl turns only simple gems into color bombs but
    /// still consumes the click on any gem.
    /// </summary>
    private bool TryMakeTransformHack(GemData gem) {
        if (!Debug.isDebugBuild) {
            return false;
        }

        if (isCTRLPressed) {
            if (gem.libItem.id == GemLibrary.ID_SIMPLE) {
                gem.Transform(GemLibrary.instance.colorBombItem);
                gemsLayer.ShowTransformation(gem);
            }

            return true;
        }

        if (isALTPressed) {
            gem.Transform(GemLibrary.instance.lineItem, Garmerel.Log.Widget.TransformGemsWidget.isVertical);
            gemsLayer.ShowTransformation(gem);
            return true;
        }

        if (isSHIFTPressed) {
            gem.Transform(GemLibrary.instance.bombItem);
            gemsLayer.ShowTransformation(gem);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Moving-gems swap. After the animation, the gems and cells exchange references and the match
    /// check runs. The swap stays even without a match, and no turn is counted.
    /// </summary>
    private void MakeMovingGemsSwap(CellData catchedGemCell, CellData targetGemCell) {
        
        AddInteractionLock("MakePawSwap");
        GemData targetGem = targetGemCell.gem;
        GemData catchedGem = catchedGemCell.gem;
        Action OnSwapDone = () => {
            catchedGemCell.SwapGemWith(targetGemCell);
            catchedGem.SwapCellWith(targetGem);

            TryProcessMatchSwap(catchedGem, targetGem, targetGemCell, catchedGemCell);
            catchedCell = null;
            movingGemTargetCell = null;

            needSave = true;
            HideMovingGem();

            if (bubblesManager != null)
            {
                bubblesManager.isMatchCheckNeeded = true;
            }

            RemoveInteractionLock("MakePawSwap");
        };
        gemsLayer.AnimateMovingGemsSwap(catchedGem, targetGem, OnSwapDone);
    }

    /// <summary>
    /// Player swap. The data swap is made only after the animation. If neither a combo nor a match
    /// results, the gems animate back and the data swap is undone. One lock is taken here and
    /// released on either path.
    /// </summary>
    private void MakeSwap(CellData primaryCell, CellData secondaryCell) {
        // After the win, with generation stopped and all stars reached, no more swaps are taken.
        if (specialWin && generatorGemBound && level.IsAllStars()) {
            return;
        }

        // During an unfinished tutorial, both cells must be tutorial cells.
        if(TutorialLevel.instance != null && !TutorialLevel.instance.tutorialComplete) { 
            if (!TutorialLevel.IsTutorialCell(primaryCell) || !TutorialLevel.IsTutorialCell(secondaryCell)) {
                return;
            }
        }

        if (primaryCell.isUntouchable || secondaryCell.isUntouchable) {
            return;
        }

        AudioManager.instance.Play("gem_change");

        GemData primaryGem = primaryCell.gem;
        GemData secondaryGem = secondaryCell.gem;

        Action OnSwapBackAnimDone = () => {
            primaryCell.SwapGemWith(secondaryCell);
            primaryGem.SwapCellWith(secondaryGem);
            RemoveInteractionLock("MakeSwap 2");
        };

        // By now each gem sits in the other's cell, so secondaryCell and primaryCell are passed as
        // the new cells of primaryGem and secondaryGem.
        Action OnSwapAnimDone = () => {

            primaryCell.SwapGemWith(secondaryCell);
            primaryGem.SwapCellWith(secondaryGem);

            if (TryProcessSwapped(primaryGem, secondaryGem, secondaryCell, primaryCell)) {

                // A turn is counted only for a swap that did something.
                level.IncrementAppearInterval();

                needDecrimentTimerBombs = level.hasTimerBombs;

                // Turn-limited levels spend a move and tick the timer bombs here.
                if (level.levelLib.restriction.isTurnType) {
                    level.DecrementTurnCount();
                    DecrementTimerBomb();
                }

                level.turnsCount++;
                needSave = true;

                bNeedActivateChameleons = true;
                // Re-arms the once-per-turn tornado rotation and chameleon change, and marks the
                // turn's processes as running.
                bCanMakeTornado = true;
                isProcessesDone = false;

                if (TutorialHint.instance != null) {
                    TutorialHint.instance.Hide();
                }

                if (bubblesManager != null)
                {
                    bubblesManager.isMatchCheckNeeded = true;
                }

                UpdateTornadoCounters();
                RemoveInteractionLock("MakeSwap1");

            } else {
                // A failed swap must not grow fog, so this undoes the flag that
                // TryProcessComboSwap set.
                level.cells.needCreateNewFog = false;
                gemsLayer.AnimateSwap(primaryGem, secondaryGem, OnSwapBackAnimDone, true);
            }
        };

        // The neighbour test runs before any lock is taken, so a rejected pair leaves no lock
        // behind.
        if (!primaryGem.cell.IsNeighbors(secondaryGem.cell)) {
            return;
        }

        // Lock labels are only descriptive; AddInteractionLock and RemoveInteractionLock do
        // nothing with them, so only the count has to balance.
        AddInteractionLock("MakeSwap");
        KillSelection();
        gemsLayer.AnimateSwap(primaryGem, secondaryGem, OnSwapAnimDone);
    }

    /// <summary>
    /// Tries the special-gem combos first, so two special gems that also form a color match are
    /// resolved as a combo.
    /// </summary>
    private bool TryProcessSwapped(GemData primaryGem, GemData secondaryGem, CellData primaryCell, CellData secondaryCell) {

        if (TryProcessComboSwap(primaryGem, secondaryGem, primaryCell, secondaryCell)) {
            return true;
        }
        if (TryProcessMatchSwap(primaryGem, secondaryGem, primaryCell, secondaryCell)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the two gems are the two given kinds in either order. (line, bomb) matches both a
    /// line-bomb swap and a bomb-line swap.
    /// </summary>
    private bool CheckGemsCombo(GemData gem1, GemData gem2, GemLibItem gemLib1, GemLibItem gemLib2) {
        GemLibItem gemType1 = gem1.libItem;
        GemLibItem gemType2 = gem2.libItem;

        if ((gemType1.id == gemLib1.id && gemType2.id == gemLib2.id) ||
            (gemType1.id == gemLib2.id && gemType2.id == gemLib1.id)) {

            return true;
        }
        return false;
    }

    /// <summary>
    /// Resolves swaps of two special gems, swaps of a color bomb with a gem that has a color, and
    /// any swap with a coin. Returns false only when none of these applies, which leaves
    /// TryProcessMatchSwap to look for a normal match.
    /// </summary>
    private bool TryProcessComboSwap(GemData primaryGem, GemData secondaryGem, CellData primaryCell, CellData secondaryCell) {

        // Any accepted swap may grow fog; MakeSwap clears the flag again if the swap fails.
        level.cells.needCreateNewFog = true;

        GemLibItem simpleItem = GemLibrary.instance.simpleItem;
        GemLibItem birdItem = GemLibrary.instance.birdItem;
        GemLibItem lineItem = GemLibrary.instance.lineItem;
        GemLibItem bombItem = GemLibrary.instance.bombItem;
        GemLibItem colorBombItem = GemLibrary.instance.colorBombItem;
        GemLibItem timerBombItem = GemLibrary.instance.timerBombItem;
        GemLibItem nutItemState1 = GemLibrary.instance.nutItemState1;
        GemLibItem nutItemState2 = GemLibrary.instance.nutItemState2;
        GemLibItem bubbleItem = GemLibrary.instance.bubbleItem;

        // A color bomb swapped with a simple gem, bird, nut, timer bomb or bubble takes the other
        // gem's color and blows every fixed gem of that color.
        if (CheckGemsCombo(primaryGem, secondaryGem, simpleItem, colorBombItem) ||
            CheckGemsCombo(primaryGem, secondaryGem, birdItem, colorBombItem) ||
            CheckGemsCombo(primaryGem, secondaryGem, nutItemState1, colorBombItem) ||
            CheckGemsCombo(primaryGem, secondaryGem, nutItemState2, colorBombItem) ||
            CheckGemsCombo(primaryGem, secondaryGem, timerBombItem, colorBombItem) ||
            CheckGemsCombo(primaryGem, secondaryGem, bubbleItem, colorBombItem)) {

            GemData colorBombGem;
            CellData colorBombCell;
            ColorLibItem blowColor; // only for colorbomb

            if (primaryGem.libItem.id == colorBombItem.id) {
                colorBombGem = primaryGem;
                colorBombCell = primaryCell;
                blowColor = secondaryGem.color;
            } else {
                colorBombGem = secondaryGem;
                colorBombCell = secondaryCell;
                blowColor = primaryGem.color;
            }

            HitColorBombGem(colorBombGem, colorBombCell, false, blowColor, false);
            return true;

        } else if (CheckGemsCombo(primaryGem, secondaryGem, lineItem, lineItem)) {
            // Two line gems: a single row and column cross from the cell the primary gem moved
            // into.
            ProcessSimpleCrossComboEffect(primaryCell, new CellData[] { primaryCell, secondaryCell });
            return true;

        } else if (CheckGemsCombo(primaryGem, secondaryGem, lineItem, bombItem)) {

            // Line and bomb: three rows and three columns around that cell.
            ProcessWideCrossComboEffect(primaryCell, new CellData[] { primaryCell, secondaryCell });
            return true;

        } else if (CheckGemsCombo(primaryGem, secondaryGem, lineItem, colorBombItem)) {
            
            // Line and color bomb: every gem of the other gem's color becomes a line gem, and they
            // fire one by one.
            GemData colorBombGem;
            CellData colorBombCell;
            ColorLibItem blowColor; 

            if (primaryGem.libItem.id == colorBombItem.id) {
                colorBombGem = primaryGem;
                colorBombCell = primaryCell;
                blowColor = secondaryGem.color;
            } else {
                colorBombGem = secondaryGem;
                colorBombCell = secondaryCell;
                blowColor = primaryGem.color;
            }
            ProcessColorBombPlusLineEffect(colorBombCell, colorBombGem, blowColor);
            return true;

        } else if (CheckGemsCombo(primaryGem, secondaryGem, bombItem, bombItem)) { 

            // Two bombs: the gem in secondaryCell is blown plainly, and the bomb in primaryCell
            // explodes with an extended radius.
            ProcessBigBoomComboEffect(primaryCell, new CellData[] { secondaryCell });
            return true;

        } else if (CheckGemsCombo(primaryGem, secondaryGem, bombItem, colorBombItem)) {

            // Bomb and color bomb: the color blast runs with needSecondaryBomb set, so the color
            // bomb reappears and blows again later. The bomb's cell is hit plainly.
            GemData colorBombGem;
            CellData colorBombCell;
            ColorLibItem blowColor;
            CellData toHitCell;

            if (primaryGem.libItem.id == colorBombItem.id) {
                colorBombGem = primaryGem;
                colorBombCell = primaryCell;
                blowColor = secondaryGem.color;
                toHitCell = secondaryCell;
            } else {
                colorBombGem = secondaryGem;
                colorBombCell = secondaryCell;
                blowColor = primaryGem.color;
                toHitCell = primaryCell;
            }
            ProcessColorBombPlusBombEffect(colorBombCell, colorBombGem, blowColor, new CellData[] { toHitCell });
            return true;

        } else if (CheckGemsCombo(primaryGem, secondaryGem, colorBombItem, colorBombItem)) {

            // Two color bombs clear the whole board.
            ProcessBlowAllEffect(primaryCell, new CellData[] { primaryCell, secondaryCell });
            return true;

        }
        // Coin swap. This runs inside the first swap's callback, after the data swap, so swapping
        // again restores the original places. The coin therefore stays in its cell and fires
        // towards the cell it was swapped with.
        Action OnCoinSwapAnimDone = () => {
            primaryCell.SwapGemWith(secondaryCell);
            primaryGem.SwapCellWith(secondaryGem);

            CellData coinCell;
            CellData targetCell;
            // After the re-swap, primaryGem sits in secondaryCell and secondaryGem in primaryCell.
            // So if primaryGem is not the coin, the coin is in primaryCell, and the other way
            // round.
            if (!GemLibrary.instance.IsCoinItem(primaryGem.libItem)) { 
                coinCell = primaryCell;
                targetCell = secondaryCell;
            } else {
                coinCell = secondaryCell;
                targetCell = primaryCell;
            }

            ProcessCoinEffect(coinCell, targetCell);
            RemoveInteractionLock("TryProcessComboSwap");
        };
        // Any swap with a coin counts as accepted, even without a match.
        if (GemLibrary.instance.IsCoinItem(primaryGem.libItem) || GemLibrary.instance.IsCoinItem(secondaryGem.libItem)) {
            AddInteractionLock("TryProcessComboSwap");
            gemsLayer.AnimateSwap(primaryGem, secondaryGem, OnCoinSwapAnimDone, true, COIN_SWAP_TIME_ADJUSTMENT);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Coin effect. A beam from the coin along the swap direction takes up to four enabled cells,
    /// coin included, skipping tornado cells. Simple gems on the beam become line gems across it
    /// and are then hit, each firing its own line. For a coin at (4,2) swapped with (4,3), columns
    /// 2 to 5 of row 4 are taken.
    /// </summary>
    private void ProcessCoinEffect(CellData coinCell, CellData targetCell) {
        // Hit for the coin cell. It drops the cell lock without calling CheckCellUnlock;
        // OnBlowAnimDone does that for all cells.
        Action<CellData> SimpleBlowCell = (cell) => { // blow don't check matches
            CheckNeedHitCell(cell, false);
            cell.lockCount--;
        };

        AddInteractionLock("ProcessCoinEffect");

        int rowCount = level.cells.rowCount;
        int colCount = level.cells.colCount;
        CellData[][] matrix = level.cells.matrix;

        List<CellData> involvedCells = new List<CellData>();

        int rowDelta = targetCell.row - coinCell.row;
        int colDelta = targetCell.col - coinCell.col;

        int hitCounter = 0;
        int maxDist = 0;
        // Walks in steps of rowDelta or colDelta, which are 1 or -1 for neighbours, and stops
        // after the fourth cell or at the board edge.
        if (rowDelta != 0) {
            for (int i = coinCell.row; i >= 0 && i < rowCount; i += rowDelta) {
                CellData row = matrix[i][coinCell.col];
                if (row.hasTornado) {
                    continue;
                }
                if (row.enabled) {
                    involvedCells.Add(row);
                }
                if (involvedCells.Count > 3) {
                    break;
                }
            }
        } else {
            for (int i = coinCell.col; i >= 0 && i < colCount; i += colDelta) {
                CellData row = matrix[coinCell.row][i];
                if (row.hasTornado) {
                    continue;
                }
                if (row.enabled) {
                    involvedCells.Add(row);
                }
                if (involvedCells.Count > 3) {
                    break;
                }
            }
        }

		foreach (CellData cell in involvedCells)
		{
			cell.lockCount++;
		}

        // The coin gem blows at once; HitSimpleGem's own CheckNeedHitCell hits its cell layers.
        HitSimpleGem(coinCell.gem, coinCell, false);

        float maxHitDelay = 0;
        int blastCount = 1;
        int dist = 0;

        Action OnBlowAnimDone = () => {

            foreach (CellData cell in involvedCells)
            {
                CheckCellUnlock(cell);
            }

            RemoveInteractionLock("ProcessCoinEffect");
        };

        // Counts the outstanding delayed hits. When the last one lands, the release waits another
        // maxHitDelay before unlocking.
        Action CheckHitEnd = () => {
            hitCounter--;
            if (hitCounter == 0) {
                this.Invoke(maxHitDelay, OnBlowAnimDone);
            }
        };

        Action<CellData> DelayedBlowCell = (cell) => {
            CheckNeedHitCell(cell, false);
            cell.lockCount--;
            CheckHitEnd();
        };

        // Runs at a cell's wave time. A simple gem is turned into a line across the beam (vertical
        // when the beam is horizontal), and its hit follows COIN_HIT_WAVE_SPEED * maxDist later.
        // maxDist is final by then, because the loop below sets it before any delayed call runs;
        // with maxDist 3 the extra wait is 0.54 s.
        Action<CellData> simpleComboCalc = (cell) => {
            Debug.Log("dfsfweewfe");
            hitCounter++;
            if (cell.gem != null && cell.gem.libItem.id == GemLibrary.ID_SIMPLE) {
                TransformGem(cell.gem, GemLibrary.instance.lineItem, rowDelta == 0);
            }

            float hitDelay = COIN_HIT_WAVE_SPEED * maxDist;
            if (hitDelay > maxHitDelay) {
                maxHitDelay = hitDelay;
            }

            this.Invoke(hitDelay, DelayedBlowCell, cell);
        };
        
        involvedCells.Sort((a, b) => {
            int xDist = System.Math.Abs(a.row - coinCell.row) + System.Math.Abs(a.col - coinCell.col);
            int yDist = System.Math.Abs(b.row - coinCell.row) + System.Math.Abs(b.col - coinCell.col);
            return xDist - yDist;
        });

        // Each cell is scheduled at 0.18 * distance + 0.17 s, which is 0.35 s at distance 1 and
        // 0.71 s at distance 3. blastCount only records whether any cell besides the coin was
        // scheduled.
        foreach (CellData cell in involvedCells) {
            dist = System.Math.Abs(cell.row - coinCell.row) + System.Math.Abs(cell.col - coinCell.col);
            maxDist = System.Math.Max(dist, maxDist);
            float hitDelay = COIN_HIT_WAVE_SPEED * dist + COIN_HIT_WAVE_DELAY;

            if (cell == coinCell) {
                this.Invoke(hitDelay, SimpleBlowCell, cell);
                continue;
            }
            blastCount++;
            this.Invoke(hitDelay, simpleComboCalc, cell);
        }

        // With no cell besides the coin, nothing else will release the locks, so they are released
        // now.
        blastCount--;
        if (blastCount == 0) {
            OnBlowAnimDone();
        }

        // The beam animation ends at the farthest cell. The list is sorted by distance, so that is
        // the last entry.
        int endRow = 0;
        if (rowDelta != 0) {
            endRow = involvedCells[involvedCells.Count - 1].row;
        } else {
            endRow = coinCell.row;
        }

        int endCol = 0;
        if (colDelta != 0) {
            endCol = involvedCells[involvedCells.Count - 1].col;
        } else {
            endCol = coinCell.col;
        }

        gemsLayer.BlowCoin(coinCell, rowDelta, colDelta, endRow, endCol);
    }

    /// <summary>
    /// Color-bomb blast. Every enabled, fixed gem of blowColor is locked and gets a
    /// ShowColorBombBlast from the bomb. Each blast is a special ColorBombBlast entry; when it
    /// runs, MakeBlast queues a hit on its cell with colorBombHitScoreCoef. With needSecondaryBomb,
    /// the bomb gem is turned back into a color bomb, hit-locked and kept for a second blast at the
    /// next calm; otherwise it is blown at once.
    /// </summary>
    private void HitColorBombGem(GemData mainGem, CellData mainCell, bool fromCell, ColorLibItem blowColor, bool needSecondaryBomb) {
        AddInteractionLock("HitColorBombGem");

        int rowCount = level.cells.rowCount;
        int colCount = level.cells.colCount;
        CellData[][] matrix = level.cells.matrix;

        List<CellData> involvedCells = new List<CellData>();
        for (int r = 0; r < rowCount; r++) {
            CellData[] row = matrix[r];
            for (int c = 0; c < colCount; c++) {
                CellData cell = row[c];
                if (!cell.enabled) {
                    continue;
                }
                GemData gem = cell.gem;
                if (gem != null && gem.isFixed && gem.libItem != null && gem.libItem.isColored && blowColor != null && gem.color != null && gem.color.id == blowColor.id) {
                    involvedCells.Add(cell);
                    cell.lockCount++;
                }
            } //collecting all such gems
        }

        involvedCells.Add(mainCell);
        mainCell.lockCount++;

        if (needSecondaryBomb) {
            TransformGem(mainGem, GemLibrary.instance.colorBombItem);
            mainGem.AddHitLock();
            sheduledSecondaryBombGems.Add(mainGem);
        } else {
            HitSimpleGem(mainGem, mainCell, fromCell);
        }

        // Starts at 1 so the blast cannot finish while blasts are still being queued. The
        // decrement after the loop removes this guard, and with no targets the blast finishes at
        // once.
        int blastCount = 1;

        Action OnBlowAnimDone = () => {
            foreach (CellData cell in involvedCells)
            {
                if (onHitCellComplete != null) {
                    onHitCellComplete(cell);
                }
                cell.lockCount--;
                CheckCellUnlock(cell);
            }
            RemoveInteractionLock("HitColorBombGem");

        };

        Action CheckBlastCount = () => {
            if (blastCount == 0) {
                OnBlowAnimDone();
            }
        };

        Action<CellData> MakeBlast = (cell) => {
            
            allqueue.AddSimple(QueueEnum.ColorBombBlast, new QueueData(0, cell, colorBombHitScoreCoef, "CheckNeedHitCell"));
            blastCount--;

            CheckBlastCount();
        };

        // Nearest cells come first. Distances are compared after truncation to int, so cells less
        // than one unit apart have no set order.
        involvedCells.Sort((a, b) => {
            return (int)(CellData.GetNormalDistance(mainCell, a) - CellData.GetNormalDistance(mainCell, b));
        });

        foreach (CellData cell in involvedCells) {
            if (cell == mainCell) {
                continue;
            }
            ++blastCount;
            allqueue.AddSpecial(QueueEnum.ColorBombBlast, new QueueData(0, MakeBlast, cell, -1));
            gemsLayer.ShowColorBombBlast(mainCell, cell, null, true, false, 1.0f, allqueue.GetQueue(QueueEnum.ColorBombBlast).GetLastSpecial());
        }

        AudioManager.instance.Play("fireball");
        blastCount--;
        CheckBlastCount();
    }

    /// <summary>
    /// Single cross: one column and one row through mainCell. Each arm stops after a cell with
    /// antiline garbage, and skips tornado cells without stopping. mainCell is taken once, by the
    /// downward walk; the other arms start at its neighbours. Cells are locked, cellsForSimpleHit
    /// are blown first, and the rest are hit outward from the SimpleCross queue.
    /// </summary>
    private void ProcessSimpleCrossComboEffect(CellData mainCell, CellData[] cellsForSimpleHit) {
        AddInteractionLock("ProcessSimpleCrossComboEffect");

        List<CellData> involvedCells = new List<CellData>();
        CellData tCell = mainCell;
        while (tCell != null) {
            if (tCell.enabled && !tCell.hasTornado) {
                involvedCells.Add(tCell);
            }
            if (tCell.hasAntilineGarbageGem) {
                break;
            }
            tCell = tCell.bottomCell;
        }
        tCell = mainCell.topCell;
        while (tCell != null) {
            if (tCell.enabled && !tCell.hasTornado) {
                involvedCells.Add(tCell);
            }
            if (tCell.hasAntilineGarbageGem) {
                break;
            }
            tCell = tCell.topCell;
        }
        tCell = mainCell.leftCell;
        while (tCell != null) {
            if (tCell.enabled && !tCell.hasTornado) {
                involvedCells.Add(tCell);
            }
            if (tCell.hasAntilineGarbageGem) {
                break;
            }
            tCell = tCell.leftCell;
        }
        tCell = mainCell.rightCell;
        while (tCell != null) {
            if (tCell.enabled && !tCell.hasTornado) {
                involvedCells.Add(tCell);
            }
            if (tCell.hasAntilineGarbageGem) {
                break;
            }
            tCell = tCell.rightCell;
        }

        Action OnBlowAnimDone = () => {
            foreach (CellData cell in involvedCells)
            {
                cell.lockCount--;
                CheckCellUnlock(cell);
            }
            RemoveInteractionLock("ProcessSimpleCrossComboEffect");
        };

        foreach (CellData cell in involvedCells)
        {
            cell.lockCount++;
        }

        foreach (CellData cellForSimpleHit in cellsForSimpleHit) {
            HitSimpleGem(cellForSimpleHit.gem, cellForSimpleHit, true, lineHitScoreCoef);
        }

        float maxHitDelay = 0.0f;
        involvedCells.Sort((a, b) => {
            int xDist = System.Math.Abs(a.row - mainCell.row) + System.Math.Abs(a.col - mainCell.col);
            int yDist = System.Math.Abs(b.row - mainCell.row) + System.Math.Abs(b.col - mainCell.col);
            return xDist - yDist;
        });
        // Hit time is 0.08 s per step plus 0.25 s, so a cell at distance 3 is hit at 0.49 s.
        // Queuing in sorted order matters because the queue fires only its head. The release comes
        // BLOW_ANIM_TIMEOUT after the last hit.
        foreach (CellData cell in involvedCells)
        {
            int distance = Mathf.Abs(cell.row - mainCell.row) + Mathf.Abs(cell.col - mainCell.col);
            float hitDelay = LINE_HIT_WAVE_SPEED * distance + 0.25f;
            if (hitDelay > maxHitDelay)
            {
                maxHitDelay = hitDelay;
            }
            allqueue.AddSimple(QueueEnum.SimpleCross,new QueueData(hitDelay, cell, lineHitScoreCoef, "CheckNeedHitCell"));
        }

        allqueue.AddSimple(QueueEnum.SimpleCross, new QueueData(maxHitDelay + BLOW_ANIM_TIMEOUT, OnBlowAnimDone));
        gemsLayer.BlowCross(mainCell);
    }

    /// <summary>
    /// Wide cross: for each cell returned by mainCell.GetNeighborsList(true), its full column and
    /// row, without duplicates. A starting cell with antiline garbage adds no lines, and each arm
    /// stops after such a cell. Timing and release follow the single cross.
    /// </summary>
    private void ProcessWideCrossComboEffect(CellData mainCell, CellData[] cellsForSimpleBlow) {
        AddInteractionLock("ProcessWideCrossComboEffect");

        List<CellData> involvedCells = new List<CellData>();

        Action OnBlowAnimDone = () => {
            foreach (CellData cell in involvedCells)
            {
                cell.lockCount--;
                CheckCellUnlock(cell);
            }
            RemoveInteractionLock("ProcessWideCrossComboEffect");
        };

        Action<CellData> vertCross = (targetCell) => {
            if (targetCell == null || targetCell.hasAntilineGarbageGem) {
                return;
            }

            CellData tCell = targetCell;
            while (tCell != null) {
                // IndexOf keeps a cell from being listed twice where lines overlap, so it is
                // locked and hit only once.
                if (tCell.enabled && involvedCells.IndexOf(tCell) < 0 && !tCell.hasTornado) {
                    involvedCells.Add(tCell);
                }
                if (tCell.hasAntilineGarbageGem) {
                    break;
                }
                tCell = tCell.bottomCell;
            }
            tCell = targetCell.topCell;
            while (tCell != null) {
                if (tCell.enabled && involvedCells.IndexOf(tCell) < 0 && !tCell.hasTornado) {
                    involvedCells.Add(tCell);
                }
                if (tCell.hasAntilineGarbageGem) {
                    break;
                }
                tCell = tCell.topCell;
            }
        };

        Action<CellData> horizCross = (targetCell) => {
            if (targetCell == null || targetCell.hasAntilineGarbageGem) {
                return;
            }

            CellData tCell = targetCell;
            while (tCell != null) {
                if (tCell.enabled && involvedCells.IndexOf(tCell) < 0 && !tCell.hasTornado) {
                    involvedCells.Add(tCell);
                }
                if (tCell.hasAntilineGarbageGem) {
                    break;
                }
                tCell = tCell.leftCell;
            }
            tCell = targetCell.rightCell;
            while (tCell != null) {
                if (tCell.enabled && involvedCells.IndexOf(tCell) < 0 && !tCell.hasTornado) {
                    involvedCells.Add(tCell);
                }
                if (tCell.hasAntilineGarbageGem) {
                    break;
                }
                tCell = tCell.rightCell;
            }
        };

        List<CellData> mainNeighbors = mainCell.GetNeighborsList(true);
        foreach (CellData neighbor in mainNeighbors) {
            vertCross(neighbor);
            horizCross(neighbor);
        }

        foreach (CellData cell in involvedCells)
        {
            cell.lockCount++;
        }

        foreach (CellData cell in cellsForSimpleBlow) {
            HitSimpleGem(cell.gem, cell, true, lineHitScoreCoef);
        }

        float maxHitDelay = 0.0f;

        AudioManager.instance.Play("destroy_3_lines");

        involvedCells.Sort((a, b) => {
            int xDist = System.Math.Abs(a.row - mainCell.row) + System.Math.Abs(a.col - mainCell.col);
            int yDist = System.Math.Abs(b.row - mainCell.row) + System.Math.Abs(b.col - mainCell.col);
            return xDist - yDist;
        });

        foreach (CellData cell in involvedCells) {
            int distance = Mathf.Abs(cell.row - mainCell.row) + Mathf.Abs(cell.col - mainCell.col);
            float hitDelay = LINE_HIT_WAVE_SPEED * distance + 0.25f;
            if (hitDelay > maxHitDelay) {
                maxHitDelay = hitDelay;
            }
            allqueue.AddSimple(QueueEnum.WideCross, new QueueData(hitDelay, cell, lineHitScoreCoef, "CheckNeedHitCell"));
        }

        allqueue.AddSimple(QueueEnum.WideCross, new QueueData(maxHitDelay + BLOW_ANIM_TIMEOUT, OnBlowAnimDone));
        gemsLayer.BlowTripleCross(mainCell);
    }

    /// <summary>
    /// Hits the gems of cellsToHit one at a time. It takes the first entry whose cell still has a
    /// gem, nulls that entry, hits the gem and calls itself again 0.33 s later through the NextHit
    /// queue. Entries whose gem is gone are skipped but not nulled. When none is left, it unlocks
    /// involvedCells and lowers the interaction lock taken by ProcessColorBombPlusLineEffect. With
    /// A (empty), B and C: B is hit now, C 0.33 s later, and the release follows 0.33 s after that.
    /// </summary>
    private void TryHitNextGem(List<CellData> cellsToHit, List<CellData> involvedCells) {
        Action SilentOnBlowAnimDone = () => {
            foreach (CellData cell in involvedCells)
            {
                cell.lockCount--;
                CheckCellUnlock(cell);
            }
            RemoveInteractionLock("TryHitNextGem");
        };
        Action OnBlowAnimDone = () => {
            TryHitNextGem(cellsToHit, involvedCells);
        };
        bool isEnd = true;
        int cellsToHitListSize = cellsToHit.Count;
        CellData chosenCell = null;
        for (int i = 0; i < cellsToHitListSize; i++) {
            CellData targetCell = cellsToHit[i];
            if (targetCell == null) {
                continue;
            }
            GemData gem = targetCell.gem;
            if (gem == null) {
                continue;
            }
            isEnd = false;
            chosenCell = targetCell;
            cellsToHit[i] = null;
            break;
        }
        if (isEnd) {
            SilentOnBlowAnimDone();
        } else {
            if (chosenCell != null) {
                HitGem(chosenCell.gem, chosenCell, false);
                allqueue.AddSimple(QueueEnum.NextHit, new QueueData(0.33f, OnBlowAnimDone));
            } else {
                allqueue.AddSimple(QueueEnum.NextHit, new QueueData(0.1f, OnBlowAnimDone));
            }
        }
    }

    /// <summary>
    /// Line plus color bomb. Locks every enabled, non-tornado cell on the board so that nothing
    /// falls while the effect runs. Each plain simple gem of blowColor becomes a line gem when its
    /// blast lands, and then every gem of that color is hit one by one through TryHitNextGem.
    /// </summary>
    private void ProcessColorBombPlusLineEffect(CellData colorBombCell, GemData colorBombGem, ColorLibItem blowColor) {
        AddInteractionLock("ProcessColorBombPlusLineEffect");

        List<CellData> cells = level.cells.list;
        List<CellData> involvedCells = new List<CellData>();
        List<CellData> cellsToTransform = new List<CellData>();
        List<CellData> cellsToHit = new List<CellData>();

        GemLibItem simpleGemLibItem = GemLibrary.instance.simpleItem;
        GemLibItem lineGemLibItem = GemLibrary.instance.lineItem;

        foreach (CellData cell in cells) {
            if (!cell.enabled || cell.hasTornado) {
                continue;
            }
            cell.lockCount++;
            involvedCells.Add(cell);
            GemData gem = cell.gem;
            if (gem != null && gem.isFixed && gem.libItem != null && gem.libItem.isColored && blowColor != null && gem.color != null && gem.color.id == blowColor.id) {
                cellsToHit.Add(cell);
                if (gem.libItem.id == simpleGemLibItem.id && !gemsLayer.gemViews[cell.gem].isSphere && !gemsLayer.gemViews[cell.gem].isCrystall) {
                    cellsToTransform.Add(cell);
                }
            }
        }

        HitSimpleGem(colorBombGem, colorBombCell, false);

        // Same start-at-1 guard as in HitColorBombGem. The hits begin 0.1 s after the last
        // transform.
        int blastCount = 1;

        Action CheckBlastCount = () => {
            Action OnTransformAnimDone = () => {
                TryHitNextGem(cellsToHit, involvedCells);
            };
            if (blastCount == 0) {
                allqueue.AddSimple(QueueEnum.NextHit, new QueueData(0.1f, OnTransformAnimDone));
                cellsToTransform.Clear();
            }
        };

        Action<CellData> MakeBlast = (cell) => {
            TransformGem(cell.gem, lineGemLibItem, (Garmerel.Random.Range(0f, 1f) > 0.5f));
            blastCount--;
            CheckBlastCount();
        };

        foreach (CellData cell in cellsToTransform) {
            ++blastCount;
            allqueue.AddSpecial(QueueEnum.ColorBombBlast, new QueueData(0, MakeBlast, cell, -1));
            gemsLayer.ShowColorBombBlast(colorBombCell, cell, null, true, false, 1.0f, allqueue.GetQueue(QueueEnum.ColorBombBlast).GetLastSpecial());
        }
        blastCount--;
        CheckBlastCount();
    }

    /// <summary>
    /// Bomb plus bomb: blows the swapped-in cells plainly, then explodes the bomb in mainCell after
    /// ExtendBlowRadius. HitBombGem reads blowRadius as the half-size of its square.
    /// </summary>
    private void ProcessBigBoomComboEffect(CellData mainCell, CellData[] cellsForSimpleHit = null) {
        foreach (CellData cell in cellsForSimpleHit) {
            HitSimpleGem(cell.gem, cell, true);
        }

        mainCell.gem.ExtendBlowRadius();
        HitBombGem(mainCell.gem, mainCell, false, false);
    }

    /// <summary>
    /// Bomb plus color bomb: a color blast that leaves a color bomb behind for a second blast. It
    /// is wrapped in a lock so that the bomb cell's plain hit happens before the count can return
    /// to zero.
    /// </summary>
    private void ProcessColorBombPlusBombEffect(CellData colorBombCell, GemData colorBombGem, ColorLibItem blowColor, CellData[] cellsForSimpleHit = null) {
        AddInteractionLock("ProcessColorBombPlusBombEffect");
        HitColorBombGem(colorBombGem, colorBombCell, false, blowColor, true);

        foreach (CellData cell in cellsForSimpleHit) {
            HitSimpleGem(cell.gem, cell, true);
        }

        RemoveInteractionLock("ProcessColorBombPlusBombEffect");
    }

    /// <summary>
    /// Board clear. A 2CBombBoom effect flies from mainCell to the board centre in 0.3 s and grows.
    /// Then every collected cell gets a blast from the centre in ring order and is hit with
    /// colorBombHitScoreCoef. The locks stay on until the last blast lands.
    /// </summary>
    private void ProcessBlowAllEffect(CellData mainCell, CellData[] cellsForSimpleHit) {
        Debug.Log("ProcessBlowAllEffect");
        // The centre cell is (floor(rows / 2), floor(cols / 2)), so a board of 9 rows and 8
        // columns gives (4, 4). centrCell is a fresh CellData, used only as the origin of the
        // blasts.
        int colCentr = Mathf.FloorToInt(level.cells.colCount * 0.5f);
        int rowCentr = Mathf.FloorToInt(level.cells.rowCount * 0.5f);
        CellData centrCell = new CellData(rowCentr, colCentr);
        bool oneBlast = true;


        AddInteractionLock("ProcessBlowAllEffect");


        CellData[][] matrix = level.cells.matrix;

        List<CellData> involvedCells = new List<CellData>();
        List<CellData> lockedCells = new List<CellData>();

        GemLibItem clewItem = GemLibrary.instance.clewItem;
        GemLibItem coinItem = GemLibrary.instance.coinItem;

        foreach (CellData[] row in matrix) {
            foreach (CellData cell in row) {
                if (cell.hasTornado) {
                    continue;
                }
                if (cell.enabled) {
                    // Reads as gem == null || (not clew && not coin && (not guidable ||
                    // fettered)), because && binds tighter than ||. Empty cells are always taken;
                    // clews, coins and unfettered guidable gems are left out.
                    if (cell.gem == null || (clewItem == null || cell.gem.libItem.id != clewItem.id)
						&& cell.gem.libItem.id != coinItem.id && (!cell.gem.libItem.isGuidable || cell.hasFetter)) {

						involvedCells.Add(cell);
						lockedCells.Add(cell);
                    }
                }
            }
        }

        // The swapped cells are locked as well, even if they are already listed, so they get one
        // extra lock and one extra release.
        foreach (CellData cell in cellsForSimpleHit) {
            lockedCells.Add(cell);
        }

        foreach (CellData cell in lockedCells) {
            cell.lockCount++;
        }

        foreach (CellData cell in cellsForSimpleHit) {
            HitSimpleGem(cell.gem, cell, true);
        }

        int blastCount = 1; 

        Action OnHitsDone = () => {

            foreach (CellData cell in lockedCells)
            {
                cell.lockCount--;
                CheckCellUnlock(cell);
            }

            RemoveInteractionLock("ProcessBlowAllEffect");
        };

        // When a blast lands, it hits its cell. Birds, timer bombs, nuts in either state and
        // bubbles keep their own hit behaviour, and all other gems are hit as simple ones. The
        // last landing releases everything.
        Action<CellData> MakeBlast = (cell) => {
            Action<CellData> BlastCallback = (cellData) => {
                --blastCount;

                bool hitGemAsSimple = cell.gem == null || !GemLibrary.instance.IsBirdItem(cell.gem.libItem);
                hitGemAsSimple = hitGemAsSimple && (cell.gem == null || !GemLibrary.instance.IsTimerBombItem(cell.gem.libItem));
                hitGemAsSimple = hitGemAsSimple && (cell.gem == null || !GemLibrary.instance.IsNutItemState1(cell.gem.libItem));
                hitGemAsSimple = hitGemAsSimple && (cell.gem == null || !GemLibrary.instance.IsNutItemState2(cell.gem.libItem));
                hitGemAsSimple = hitGemAsSimple && (cell.gem == null || !GemLibrary.instance.IsBubbleItem(cell.gem.libItem));

                CheckNeedHitCell(cell, false, colorBombHitScoreCoef, hitGemAsSimple);
                if (blastCount == 0) {
                    OnHitsDone();
                }
            };
            gemsLayer.ShowColorBombBlast(centrCell, cell, BlastCallback, false, oneBlast, 3f);
            oneBlast = false;

            AudioManager.instance.Play("fireball");
        };

        // Ring order: cells are sorted by ten times their distance from the centre, and cells
        // within 5 of each other (half a cell) are sorted by angle instead. A cell three columns
        // right of the centre has distance 30 and angle 0.
        Func<CellData, int> Dist = (cell) => {
            float dx = cell.col - colCentr;
            float dy = cell.row - rowCentr;
            return (int)(Mathf.Sqrt(dx * dx + dy * dy) * 10);
        };

        Func<CellData, int> Angle = (cell) => {
            float dx = cell.col - colCentr;
            float dy = cell.row - rowCentr;
            return (int)(Mathf.Atan2(dy, dx) * 1000);
        };

        involvedCells.Sort((cell1, cell2) => {
            int dDist = Dist(cell1) - Dist(cell2); 
            if (dDist < -5 || dDist > 5) {
                return dDist;
            }
            int dAngle = Angle(cell1) - Angle(cell2); 
            return dAngle;
        });

        int length = involvedCells.Count;
        // Queues one blast every 0.015 s on the ColorBombBlast queue, in ring order. The
        // start-at-1 guard is removed at the end.
        Action ColorBoom = () => {
            for (int i = 0; i < length; i++) {
                CellData cell = involvedCells[i];
                ++blastCount;
                float blastMoment = i * BLOW_ALL_BLAST_SPEED;
                allqueue.AddSimple(QueueEnum.ColorBombBlast, new QueueData(blastMoment, MakeBlast, cell, -1));
            }
            --blastCount;
            if (blastCount == 0) {
                OnHitsDone();
            }
        };

        GameObject blast = Instantiate(Resources.Load<GameObject>("SpecialEffects/2CBombBoom"));
        blast.transform.parent = transform;
        blast.transform.localPosition = new Vector3(mainCell.col * CELL_WIDTH, - mainCell.row * CELL_HEIGHT, -10f);

        EventDelegate.Add(blast.transform.Find("BombBoom").gameObject.GetComponent<tk2dTweenAlpha>().onFinished, () => {
            Destroy(blast);
        });

        TweenPosition tpos = blast.AddComponent<TweenPosition>();
        tpos.duration = 0.3f;
        tpos.from = blast.transform.localPosition;
        tpos.to = new Vector3(colCentr * CELL_WIDTH, - rowCentr * CELL_HEIGHT, -10f);
        tpos.eventReceiver = gameObject;
        EventDelegate.Add(tpos.onFinished, () => {
            TweenScale boomScale = blast.transform.Find("BombBoom").gameObject.AddComponent<TweenScale>();

            boomScale.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
            boomScale.style = UITweener.Style.Once;

            // The boom grows from 18 to 18 times the larger board side over 1 s, which is 162 for
            // a 9 by 9 board.
            int basicScale = 18;
            boomScale.from = new Vector3(basicScale, basicScale);
            boomScale.to = new Vector3(
                Mathf.Max((float)level.cells.colCount, (float)level.cells.rowCount) * basicScale,
                Mathf.Max((float)level.cells.colCount, (float)level.cells.rowCount) * basicScale
                );

            boomScale.duration = 1.0f;
            boomScale.PlayForward();
            ColorBoom();
        });
    }

    /// <summary>
    /// Normal match after a swap. Both cells are checked. If both match, the second match's gems
    /// are hit-, color- and cell-locked while the first match is resolved, so its hits and adjacent
    /// effects cannot take them; they are unlocked before the second match is resolved. Returns
    /// true when either cell matched, and then lets rune receivers under either cell release a
    /// rune.
    /// </summary>
    private bool TryProcessMatchSwap(GemData primaryGem, GemData secondaryGem, CellData primaryCell, CellData secondaryCell) {
        // Two or more moving-gems presses mean this swap came from that boost, so it grows no fog
        // and the counter is reset.
        if (movingBoostActionCount >= 2)
        {
            level.cells.needCreateNewFog = false;
            movingBoostActionCount = 0;
        }
        else
        {
            level.cells.needCreateNewFog = true;
        }
        
        MatchType matchTypePrimary = GetMatchType(primaryCell);
        MatchType matchTypeSecondary = GetMatchType(secondaryCell);

        List<CellData> matchedCellsPrimary = null;
        List<CellData> matchedCellsSecondary = null;
        if (matchTypePrimary != null) {
            matchedCellsPrimary = GetMatchedCells(primaryCell);
        }
        if (matchTypeSecondary != null) {
            matchedCellsSecondary = GetMatchedCells(secondaryCell);
        }
        bool combinedSwap = matchTypePrimary != null && matchTypeSecondary != null;
        List<GemData> toLockGems = new List<GemData>();
        if (combinedSwap) {
            toLockGems.Add(secondaryGem);
            foreach (CellData cell in matchedCellsSecondary) {
                toLockGems.Add(cell.gem);
            }
            foreach (GemData gem in toLockGems) {
                gem.AddHitLock();
                gem.AddColorLock();
                gem.AddCellLock();
            }
        }
        if (matchTypePrimary != null) {
            ProcessCellMatch(primaryGem, primaryCell, matchTypePrimary, matchedCellsPrimary);
        }
        if (combinedSwap) {
            foreach (GemData gem in toLockGems) {
                gem.RemoveHitLock();
                gem.RemoveColorLock();
                gem.RemoveCellLock();
            }
        }
        if (matchTypeSecondary != null) {
            ProcessCellMatch(secondaryGem, secondaryCell, matchTypeSecondary, matchedCellsSecondary);
        }

        bool result = matchTypePrimary != null || matchTypeSecondary != null;

        if (result)
        {
             CheckRuneOnRecieverCell(primaryCell, secondaryCell);
        }

        return result;
    }

    /// <summary>
    /// A guidable gem standing in a rune receiver cell is taken off the board.
    /// </summary>
    private void CheckRuneOnRecieverCell(CellData primaryCell, CellData secondaryCell) {
        Action<CellData> check = (cell) => {
            if (!cell.hasRuneReceiver) { 
                return;    
            }

            GemData gem = cell.gem;
            if (gem != null && gem.libItem.isGuidable) {
                CarryOutRuneFromCell(cell);
            }
        };
         
        check(primaryCell);
        check(secondaryCell);
    }

    /// <summary>
    /// Removes the rune gem from its receiver. A flying rune sprite is created under the rune
    /// panel, ConditionRune is told which gem it was and where, the level and the view drop the
    /// gem, the rune score is added, and the cell refills. The three cells above it then get
    /// onHitCellComplete.
    /// </summary>
    private void CarryOutRuneFromCell(CellData cell) {
        GameObject rune_fly_prefab = PrefabHelper.GetPrefab("Sprites/Rune");

        GameObject rune_fly = Instantiate(rune_fly_prefab) as GameObject;
        rune_fly.transform.parent = BaseUI.panelRune; 

        ConditionRune.runeGem = cell.gem.libItem.id;
        ConditionRune.runeCell = new Vector2(cell.col, cell.row);

        level.RemoveRuneGem(cell.gem);
        gemsLayer.CarryOutRune(cell.gem);

        level.AddScore(runeGoalScore);
        ShowScorePopupAtCell(cell, runeGoalScore);

        cell.gem = null;
        ProcessCellFillIn(cell);

		if (onHitCellComplete != null)
		{
			if (cell.topLeftCell != null)
			{
				onHitCellComplete(cell.topLeftCell);
			}
			if (cell.topCell != null)
			{
				onHitCellComplete(cell.topCell);
			}
			if (cell.topRightCell != null)
			{
				onHitCellComplete(cell.topRightCell);
			}
		}

        Debug.Log("CarryOutRuneFromCell(");
    }

	/// <summary>
	/// True when neither mainCell nor any matched cell holds a gem with a known view that is
	/// neither sphere nor crystal, for example when every gem has a sphere view. Such matches
	/// create no special gem.
	/// </summary>
	private bool CheckIsAllSnacks(CellData mainCell, List<CellData> matchedCells)
	{
		if (mainCell.gem != null && gemsLayer.gemViews.ContainsKey(mainCell.gem)
			&& !gemsLayer.gemViews[mainCell.gem].isSphere && !gemsLayer.gemViews[mainCell.gem].isCrystall)
		{
			return false;
		}

		foreach (CellData cell in matchedCells)
		{
			if (cell.gem != null && gemsLayer.gemViews.ContainsKey(cell.gem)
				&& !gemsLayer.gemViews[cell.gem].isSphere && !gemsLayer.gemViews[cell.gem].isCrystall)
			{
				return false;
			}
		}

		return true;
	}

    /// <summary>
    /// Resolves one match. It scores the match, locks its cells, may turn one gem into a line, bomb
    /// or color bomb, and hits the matched cells, simple gems first. It then hits fog, blocks,
    /// ravels and garbage in the orthogonal neighbours, and unlocks the cells so they can refill.
    /// </summary>
    private void ProcessCellMatch(GemData mainGem, CellData mainCell, MatchType matchType, List<CellData> matchedCells) {
        if (onHitCell != null) {
            onHitCell();
        }

        matchChainCounter++;

        AddInteractionLock("ProcessCellMatch");

        ColorLibItem mainColor = mainGem.color;

        List<CellData> allInvolvedCells = new List<CellData>(matchedCells);
        List<CellData> involvedAdjacentCells = new List<CellData>();

        allInvolvedCells.Add(mainCell);

        // Score = scoreCoef * cells * simpleGemPoints * chain. With scoreCoef 1 and 20 points, a
        // three-gem match that is the second of a chain gives 1 * 3 * 20 * 2 = 120.
        int score = (int)(matchType.scoreCoef * allInvolvedCells.Count * simpleGemPoints * matchChainCounter);
        level.AddScore(score);
        ShowScorePopupAtCell(mainCell, score);
        List<CellData> clewReceivers = new List<CellData>(allInvolvedCells);

        GemLibItem clewItem = GemLibrary.instance.clewItem;
        // Neighbours are collected for every matched cell, so a cell beside two matched cells is
        // listed twice and gets two adjacent hits.
        foreach (CellData cell in clewReceivers) {
            if (cell.leftCell != null) {
                involvedAdjacentCells.Add(cell.leftCell);
            }
            if (cell.rightCell != null) {
                involvedAdjacentCells.Add(cell.rightCell);
            }
            if (cell.topCell != null) {
                involvedAdjacentCells.Add(cell.topCell);
            }
            if (cell.bottomCell != null) {
                involvedAdjacentCells.Add(cell.bottomCell);
            }

            cell.lockCount++;

            // If the match holds a clew, the whole match is kept out of that clew's blast.
            if (clewItem != null && cell.gem.libItem.id == clewItem.id) {
                clewIgnoredCells = new List<CellData>(clewReceivers);
            }
        }

        GemLibItem gemToCreateAfterMatch = null;
        CellData transformTargetCell = null;

        // The nut in the match is the main cell's gem if it is a nut; otherwise it is the last nut
        // in the list.
        CellData nutCell = mainCell.gem.IsNut ? mainCell : null;
        if (nutCell == null) {
            foreach (CellData cell in clewReceivers) {
                if (cell.gem != null && cell.gem.IsNut) {
                    nutCell = cell;
                }
            }
        }

        // The special gem depends on the shape. Four vertical makes a line gem with vertical
        // false, four horizontal makes one with vertical true, a figure of five makes a bomb, and
        // a line of five makes a color bomb. A nut in the match takes the same orientation. If
        // every gem is a sphere or crystal view, nothing is created and the special-match
        // statistics are not counted.
        if (matchType == MatchType.LINE_OF_THREE) {
			match3All.match3++;
            if (matchChainCounter == 1) {
                match3Self.match3++;
            }
        }
        else if (matchType == MatchType.LINE_OF_FOUR_VER) {
			if (!CheckIsAllSnacks(mainCell, matchedCells))
			{
				match3All.matchLine++;
				if (matchChainCounter == 1)
				{
					match3Self.matchLine++;
				}
				gemToCreateAfterMatch = GemLibrary.instance.lineItem;
				transformTargetCell = TryTransformGem(mainCell, matchedCells, gemToCreateAfterMatch);
				
				if (nutCell != null) {
					nutCell.gem.isVertical = false;
				}
			}
        }
        else if (matchType == MatchType.LINE_OF_FOUR_HOR) {
			if (!CheckIsAllSnacks(mainCell, matchedCells))
			{
				match3All.matchLine++;
				if (matchChainCounter == 1)
				{
					match3Self.matchLine++;
				}
				gemToCreateAfterMatch = GemLibrary.instance.lineItem;
				transformTargetCell = TryTransformGem(mainCell, matchedCells, gemToCreateAfterMatch, true);
				
				if (nutCell != null) {
					nutCell.gem.isVertical = true;
				}
			}
        }
        else if (matchType == MatchType.FIGURE_OF_FIVE) {
			if (!CheckIsAllSnacks(mainCell, matchedCells))
			{
				match3All.matchBomb++;
				if (matchChainCounter == 1)
				{
					match3Self.matchBomb++;
				}
				gemToCreateAfterMatch = GemLibrary.instance.bombItem;
				transformTargetCell = TryTransformGem(mainCell, matchedCells, gemToCreateAfterMatch);
				
				if (nutCell != null) {
					nutCell.gem.isVertical = false;
				}
			}
        }
        else if (matchType == MatchType.LINE_OF_FIVE) {
			if (!CheckIsAllSnacks(mainCell, matchedCells))
			{
				match3All.matchColor++;
				if (matchChainCounter == 1)
				{
					match3Self.matchColor++;
				}
				gemToCreateAfterMatch = GemLibrary.instance.colorBombItem;
				transformTargetCell = TryTransformGem(mainCell, matchedCells, gemToCreateAfterMatch);
				
				if (nutCell != null) {
					nutCell.gem.isVertical = false;
				}
			}
        }


        // TryTransformGem already put mainCell first in place of the transformed cell, so the
        // transformed cell is appended here. Without a transform, mainCell is added at the front.
        if (transformTargetCell != null) {
            matchedCells.Add(transformTargetCell);
        } else {
            matchedCells.Insert(0, mainCell); //We can't know whether mainCell contains coloured gem
        }

        // The nut is moved to the end so it is hit last. Other nuts without a fetter or hit lock
        // are aimed at it. The nut keeps the match type for its combo unless some matched cell has
        // a fetter or hit lock.
        if (nutCell != null) {
            matchedCells.Remove(nutCell);
            matchedCells.Add(nutCell);

            bool isValidForSequenceHitMatch = false;
            foreach (CellData cell in matchedCells) {
                isValidForSequenceHitMatch = isValidForSequenceHitMatch || cell.hasFetter || cell.hitLock;
                if (cell.gem is NutGemData) {
                    (cell.gem as NutGemData).TargetToBlowCell = null;
                    if (cell != nutCell && !cell.hasFetter && !cell.hitLock) {
                        (cell.gem as NutGemData).TargetToBlowCell = nutCell;
                    }
                }
            }
            (nutCell.gem as NutGemData).MatchType = isValidForSequenceHitMatch ? null : matchType;
        }

        // Simple gems are hit before special ones. The transformed cell is hit with fromGem true,
        // so its new gem survives and only its cell layers are hit.
        foreach (CellData cell in matchedCells) {
            if (cell.gem != null && GemLibrary.instance.IsSimpleItem(cell.gem.libItem)) {
                CheckNeedHitCell(cell, cell == transformTargetCell, 0, false, mainColor, true);
            }
        }
        foreach (CellData cell in matchedCells) {
            if (cell.gem != null && !GemLibrary.instance.IsSimpleItem(cell.gem.libItem)) {
                CheckNeedHitCell(cell, cell == transformTargetCell, 0, false, mainColor, true);
            }
        }

        // Adjacent hits skip disabled cells.
        foreach (CellData cell in involvedAdjacentCells) {
            if(cell.enabled)
            {
                HitCellAdjacent(cell);
            }            
        }

        foreach (CellData cell in allInvolvedCells) {
            cell.lockCount--;
            CheckCellUnlock(cell);
        }

        RemoveInteractionLock("ProcessCellMatch");
    }

    /// <summary>
    /// Side effects of a hit beside a match or on a covered cell. Fog, block and ravel each take a
    /// hit. Garbage gems are hit only when the cell is unlocked, not fettered, and skipGarbage is
    /// false, which leaves garbage in locked cells to the effect that locked them.
    /// </summary>
    private void HitCellAdjacent(CellData cell, bool skipGarbage = false) {

        if (cell.hasFog) {
            HitCellFog(cell);
        }
        if (cell.block != null) {
            HitCellBlock(cell);
        }
        if (cell.ravel != null) {
            HitCellRavel(cell);
        }
        if (!skipGarbage && !cell.hasFetter && cell.lockCount == 0) {
            if (cell.hasMovableGarbageGem) {
                HitMovableGarbage(cell);
            }
            if (cell.hasAntilineGarbageGem) {
                HitAntilineGarbage(cell);
            }
        } 
    }

    /// <summary>
    /// Antiline garbage is blown like a gem and adds its own score.
    /// </summary>
    private void HitAntilineGarbage(CellData cell) { 
        HitGem(cell.gem, cell, true);
        level.AddScore(antilineGarbageHitScore);
        ShowScorePopupAtCell(cell, antilineGarbageHitScore, 9936524);
    }

    /// <summary>
    /// Calls RemoveFog and scores the hit. Only when no fog is left is the cell locked for
    /// BLOW_ANIM_TIMEOUT and then refilled.
    /// </summary>
    private void HitCellFog(CellData cell) {
        Action OnFogBlowDone = () => {
            cell.lockCount--;
            ProcessCellFillIn(cell);
            RemoveInteractionLock("HitCellFog");
        };

        if (cell.hasFog) {
            level.cells.needCreateNewFog = false;

            cell.RemoveFog();
            cellsLayer.BlowFog(cell);
            level.AddScore(fogHitScore);
            ShowScorePopupAtCell(cell, fogHitScore);
            if (!cell.hasFog) {
                cell.lockCount++;

                AddInteractionLock("HitCellFog");
                allqueue.AddSimple(QueueEnum.CellWallHit, new QueueData(BLOW_ANIM_TIMEOUT, OnFogBlowDone));
            }                       
        }
    }

    /// <summary>
    /// Weakens the block. When it is gone, the cell is locked for BLOW_ANIM_TIMEOUT, then unlocked
    /// and refilled.
    /// </summary>
    private void HitCellBlock(CellData cell) {
        Action OnTransformDone = () => {
            cell.lockCount--;
            CheckCellUnlock(cell);
            ProcessCellFillIn(cell);
            RemoveInteractionLock("HitCellBlock");
        };

        if (cell.block != null) {
            cell.TransformBlock();
            cellsLayer.TransformBlock(cell);
            level.AddScore(blockHitScore);
            ShowScorePopupAtCell(cell, blockHitScore);
            if (cell.block == null) {
                cell.lockCount++;
                AddInteractionLock("HitCellBlock");
                allqueue.AddSimple(QueueEnum.CellWallHit, new QueueData(BLOW_ANIM_TIMEOUT, OnTransformDone));
            }
        }
    }

    /// <summary>
    /// A ravel under a block or a fetter is not hit. When TransformRavel leaves no ravel, the
    /// view's removal calls OnBlowDone, which unlocks and refills the cell.
    /// </summary>
    private void HitCellRavel(CellData cell) {
        if (cell.block != null || cell.hasFetter) {
            return;
        }

        Action OnBlowDone = () => {
            cell.lockCount--;
            CheckCellUnlock(cell);
            ProcessCellFillIn(cell);
            RemoveInteractionLock("unknown");
        };

        if (cell.ravel != null) {
			cell.TransformRavel();
			cellsLayer.TransformRavel(cell);
			if (cell.ravel == null) {
				CellView cellView = cellsLayer.cellViews[cell];
				cellView.RemoveRavel(OnBlowDone);
                level.IncreaseCurrentRavelCount();
				cell.lockCount++;
				AddInteractionLock("unknown");
			}
        }
    }

    private void HitMovableGarbage(CellData cell) {
        HitGem(cell.gem, cell, true);
        level.AddScore(movableGarbageHitScore);
        ShowScorePopupAtCell(cell, movableGarbageHitScore);
    }

    /// <summary>
    /// Applies a hit to a cell, top layer first: an ivy leg, else a fetter, else fog, block or
    /// ravel, else a shell; a colored shell needs hitColor to match or to be null. A shell pearl is
    /// hit in every case. The gem is hit only when fromGem is false, no ivy leg or fetter took the
    /// hit, and the gem is fixed and not hit-locked. onHitCellComplete is raised last.
    /// </summary>
    private void CheckNeedHitCell(CellData cell, bool fromGem, float gemBlowScoreCoef = 0.0f, bool hitGemAsSimple = false, ColorLibItem hitColor = null, bool isMatchHit = false) { 
        bool hasCallGemHit = !fromGem;
        // Fetters on mechanics body cells are not removed here.
        bool hasUnlockedFetter = (cell.hasFetter && !cell.isMechanicsBody);

        if (cell.mechanics is IvyMechanics && !cell.isMechanicsBody) {
            hasCallGemHit = false;
            BlowIvyLeg(cell);
        }
        else if (hasUnlockedFetter) {
            // The freed gem may now match, so the cell is queued for the next calm.
            AudioManager.instance.Play("unlock_level");

            hasCallGemHit = false;
            cell.RemoveFetter();
            cellsLayer.BlowFetter(cell);
            level.AddScore(iceHitScore);
            ShowScorePopupAtCell(cell, iceHitScore);
            CheckCellUnlock(cell);
            delayedMatchCheck.Add(cell);
        }
        else if (cell.hasFog || cell.block != null || cell.ravel != null)
        {
            // hasUnlockedFetter is false in this branch, so garbage is never skipped here.
            HitCellAdjacent(cell, hasUnlockedFetter && !cell.hasFetter);
        }
        else if (cell.shell != null) { 
            bool hasSameColor = !cell.shell.isColored || hitColor == null || hitColor.id == cell.shellColor.id;

            if (hasSameColor) {
                cell.TransformShell();
                cellsLayer.TransformShell(cell);
                level.AddScore(shellHitScore);
                ShowScorePopupAtCell(cell, shellHitScore);
            }
        }

        if (cell.shellPearl != null) {
            cell.TransformShellPearl();
            cellsLayer.TransformShellPearl(cell);
        } else if (cell.row == 1 && cell.col == 0) {
            if (cell.lockCount > 0 && cell.hasPearl) {
                Debug.Log("ЧТО ЗА БРЕД))) " + cell.lockCount);
            } else if (cell.lockCount == 0 && cell.hasPearl) {
                Debug.Log("ЧТО ЗА БРЕД ЕЩЕ БОЛЬШЕ БРЕД))) " + cell.lockCount);
            }
        }

        // fromGem is true when the gem has already been blown, so only the cell is hit. When the
        // gem is not hit, a nut in the cell loses its crash target.
        if (hasCallGemHit) {
            GemData gem = cell.gem;
            if (gem != null && gem.isFixed && !gem.isHitLocked) {
                HitGem(gem, cell, true, gemBlowScoreCoef, hitGemAsSimple, isMatchHit);
            }
        } else { 
            if (cell.gem != null && cell.gem.IsNut) {
                (cell.gem as NutGemData).TargetToBlowCell = null;
            }
        }

        if (onHitCellComplete != null) {
            onHitCellComplete(cell);
        }
    }

    /// <summary>
    /// Dispatches a gem hit by kind; hitAsSimple forces a plain blow whatever the kind. The
    /// explosion sound comes from the chain counter passed through MathHelper.Limit(…, 1, 7).
    /// </summary>
    private void HitGem(GemData gem, CellData cell, bool fromCell, float blowScoreCoef = 0.0f, bool hitAsSimple = false, bool isMatchHit = false) {
        AudioManager.instance.Play("gem_expl_" + MathHelper.Limit(matchChainCounter, 1, 7));

        GemLibItem libItem = gem.libItem;
        if (hitAsSimple) {
            HitSimpleGem(gem, cell, fromCell, blowScoreCoef);

        } else if (GemLibrary.instance.IsSimpleItem(libItem)) {
            HitSimpleGem(gem, cell, fromCell, blowScoreCoef);

        } else if (GemLibrary.instance.IsLineItem(libItem)) {
            HitLineGem(gem, cell, fromCell, blowScoreCoef);

        } else if (GemLibrary.instance.IsBombItem(libItem)) {
            HitBombGem(gem, cell, fromCell, false, blowScoreCoef);

        } else if (GemLibrary.instance.IsSecondaryBombItem(libItem)) {
            HitBombGem(gem, cell, fromCell, true, blowScoreCoef);

        } else if (GemLibrary.instance.IsColorBombItem(libItem)) {
            // A color bomb hit outside a swap takes a color drawn from the board. If no colored
            // gem is left, it simply disappears.
            ColorLibItem colorToBlow = GetColorToBlow();
            if (colorToBlow != null) {
                HitColorBombGem(gem, cell, fromCell, colorToBlow, false);
            } else {
                HitSimpleGem(gem, cell, fromCell);
            }

        } else if (GemLibrary.instance.IsClewItem(libItem)) {
            HitClewGem(gem, cell, fromCell);

        } else if (GemLibrary.instance.IsMovableGarbageItem(libItem)) {
            HitSimpleGem(gem, cell, fromCell, blowScoreCoef);

        } else if (GemLibrary.instance.IsAntilineGarbageItem(libItem)) {
            HitSimpleGem(gem, cell, fromCell, blowScoreCoef);
            
        } else if (GemLibrary.instance.IsBirdItem(libItem)) {
            HitBirdGem(gem, cell, fromCell, blowScoreCoef);
        }
        else if( GemLibrary.instance.IsTimerBombItem(libItem)) {
            HitTimerBombGem(gem, cell, fromCell, blowScoreCoef);
        } else if (GemLibrary.instance.IsNutItemState(libItem)) {
            HitNutGem(gem, cell, fromCell);
        } else if (GemLibrary.instance.IsBubbleItem(libItem)) {
            HitBubbleGem(gem, isMatchHit);
        }
    }

    /// <summary>
    /// Collects the color of every enabled, fixed, colored gem, one entry per gem, so a color with
    /// more gems has more entries. Returns one entry picked by PFGetRandomElement.
    /// </summary>
    private ColorLibItem GetColorToBlow() {
        List<ColorLibItem> availableColors = new List<ColorLibItem>();

        int rowCount = level.cells.rowCount;
        int colCount = level.cells.colCount;
        CellData[][] matrix = level.cells.matrix;

        for (int r = 0; r < rowCount; r++) {
            CellData[] row = matrix[r];
            for (int c = 0; c < colCount; c++) {
                CellData cell = row[c];
                if (!cell.enabled) {
                    continue;
                }
                GemData gem = cell.gem;
                if (gem != null && gem.isFixed && gem.libItem.isColored) {
                    availableColors.Add(gem.color);
                }
            }
        }

        return PFExtension.PFGetRandomElement(availableColors);
    }

    /// <summary>
    /// Line gem. Locks every enabled, non-tornado cell of its row or column, with each arm ending
    /// after antiline garbage, then blows the gem and hits the others from the LineHit queue at
    /// 0.08 s per step plus 0.1 s. A cell four steps away is hit at 0.42 s, and the release follows
    /// BLOW_ANIM_TIMEOUT after the last hit.
    /// </summary>
    private void HitLineGem(GemData mainGem, CellData mainCell, bool fromCell, float blowScoreCoef = 0) { 
        AddInteractionLock("HitLineGem");

        bool isVertical = mainGem.isVertical;
        List<CellData> involvedCells = new List<CellData>();

        Action OnBlowAnimDone = () => {
            foreach (CellData cell in involvedCells)
            {
                if (onHitCellComplete != null) {
                    onHitCellComplete(cell);
                }
                cell.lockCount--;
                CheckCellUnlock(cell);
            }
            RemoveInteractionLock("HitLineGem");
        };
        if (isVertical) {
            CellData cell = mainCell;
            while (cell != null) {
                if (cell.enabled && !cell.hasTornado) {
                    cell.lockCount++;
                    involvedCells.Add(cell);
                }
                if (cell.hasAntilineGarbageGem) {
                    break;
                }
                cell = cell.bottomCell;
            }
            cell = mainCell.topCell;
            while (cell != null) {
                if (cell.enabled && !cell.hasTornado) {
                    cell.lockCount++;
                    involvedCells.Add(cell);
                }
                if (cell.hasAntilineGarbageGem) {
                    break;
                }
                cell = cell.topCell;
            }
        } else { 
            CellData cell = mainCell;
            while (cell != null) {
                if (cell.enabled && !cell.hasTornado) {
                    cell.lockCount++;
                    involvedCells.Add(cell);
                }
                if (cell.hasAntilineGarbageGem) {
                    break;
                }
                cell = cell.leftCell;
            }
            cell = mainCell.rightCell;
            while (cell != null) {
                if (cell.enabled && !cell.hasTornado) {
                    cell.lockCount++;
                    involvedCells.Add(cell);
                }
                if (cell.hasAntilineGarbageGem) {
                    break;
                }
                cell = cell.rightCell;
            }
        }

        HitSimpleGem(mainGem, mainCell, fromCell, blowScoreCoef);


        float maxHitDelay = 0.0f;
        involvedCells.Sort((a, b) => {
            int xDist = System.Math.Abs(a.row - mainCell.row) + System.Math.Abs(a.col - mainCell.col);
            int yDist = System.Math.Abs(b.row - mainCell.row) + System.Math.Abs(b.col - mainCell.col);
            return xDist - yDist;
        });

        
        foreach (CellData cell in involvedCells) {
            if (cell == mainCell || cell.hasTornado) {
                continue;
            }
            int distance = Mathf.Abs(cell.row - mainCell.row) + Mathf.Abs(cell.col - mainCell.col);
            float hitDelay = LINE_HIT_WAVE_SPEED * distance + 0.1f;
            if (hitDelay > maxHitDelay) { 
                maxHitDelay = hitDelay;
            }
            allqueue.AddSimple(QueueEnum.LineHit,new QueueData(hitDelay, cell, lineHitScoreCoef, "CheckNeedHitCell"));
        }

        allqueue.AddSimple(QueueEnum.LineHit, new QueueData(maxHitDelay + BLOW_ANIM_TIMEOUT, OnBlowAnimDone));
        gemsLayer.BlowLine(mainCell, isVertical);
    }

    /// <summary>
    /// Bomb. Locks the enabled, non-tornado cells in a square of half-size blowRadius around the
    /// gem and hits them from the BombHit queue at 0.08 s per step. The first explosion turns the
    /// gem into a secondary bomb, hit-locked and scheduled, so the calm handler blows it a second
    /// time. On that second pass the bomb cell is skipped and the gem is blown plainly during the
    /// release.
    /// </summary>
    private void HitBombGem(GemData mainGem, CellData mainCell, bool fromCell, bool isSeondary, float blowScoreCoef = 0) {
        AddInteractionLock("HitBombGem");

        int rowCount = level.cells.rowCount;
        int colCount = level.cells.colCount;
        CellData[][] matrix = level.cells.matrix;

        int size = mainGem.blowRadius;
        List<CellData> involvedCells = new List<CellData>();

        Action OnBlowAnimDone = () => {
            if (isSeondary) {
                HitSimpleGem(mainGem, mainCell, fromCell); 
            }
            foreach (CellData cell in involvedCells)
            {   
                if (onHitCellComplete != null) {
                    onHitCellComplete(cell);
                }
                cell.lockCount--;
                CheckCellUnlock(cell);
            }
            RemoveInteractionLock("HitBombGem");
        };

        for (int deltaRow = -size; deltaRow <= size; deltaRow++) {
            int row = mainCell.row + deltaRow;
            if (row < 0 || row >= rowCount) {
                continue;
            }
            CellData[] targetRow = matrix[row];

            for (int deltaCol = -size; deltaCol <= size; deltaCol++) {
                int col = mainCell.col + deltaCol;
                if (col < 0 || col >= colCount) {
                    continue;
                }
                CellData cell = targetRow[col];
                if (cell.hasTornado) {
                    continue;
                }
                if (cell.enabled) {
                    cell.lockCount++;
                    involvedCells.Add(cell);
                }
            }
        }

        if (!isSeondary) {
            TransformGem(mainGem, GemLibrary.instance.secondaryBombItem);
            mainGem.AddHitLock();
            sheduledSecondaryBombGems.Add(mainGem);
        }
		
        AudioManager.instance.Play("gem_exp_3_x_3");

        float maxHitDelay = 0.0f;
        involvedCells.Sort((a, b) => {
            int xDist = System.Math.Abs(a.row - mainCell.row) + System.Math.Abs(a.col - mainCell.col);
            int yDist = System.Math.Abs(b.row - mainCell.row) + System.Math.Abs(b.col - mainCell.col);
            return xDist - yDist;
        });
        foreach (CellData cell in involvedCells) {
            if (cell == mainCell && isSeondary) {
                continue;
            }
            int distance = Mathf.Abs(cell.row - mainCell.row) + Mathf.Abs(cell.col - mainCell.col);
            float hitDelay = LINE_HIT_WAVE_SPEED * distance;
            if (hitDelay > maxHitDelay) {
                maxHitDelay = hitDelay;
            }
            allqueue.AddSimple(QueueEnum.BombHit, new QueueData(hitDelay, cell, 0, "CheckNeedHitCell"));
        }

        // The score counts the full square even at the board edge: radius 1 gives 9 gems and
        // radius 2 gives 25.
        int gemCount = (1 + 2 * size) * (1 + 2 * size);
        int score = (int)(bombHitScoreCoef * gemCount * simpleGemPoints);
        level.AddScore(score);

        if (size > 1) {
            gemsLayer.BlowBigBomb(mainCell);
        } else {
            gemsLayer.BlowBomb(mainCell);
        }
        ShowScorePopupAtCell(mainCell, score);

        allqueue.AddSimple(QueueEnum.BombHit, new QueueData(maxHitDelay + BLOW_ANIM_TIMEOUT, OnBlowAnimDone));
    }

    /// <summary>
    /// Clew. Picks up to blowClewCount random cells holding fixed gems of the clew's color, outside
    /// clewIgnoredCells. Tornado cells that are drawn are removed from the pool, and repeats are
    /// drawn again. The clew is blown, and each picked cell is hit when its blast animation calls
    /// MakeBlast.
    /// </summary>
    private void HitClewGem(GemData mainGem, CellData mainCell, bool fromCell) {
        Controls controls = Controls.instance;
        float hitScoreCoef = controls.clewHitScoreCoef;

        AddInteractionLock("HitClewGem");
        ColorLibItem color = ColorLibrary.instance.GetItem(mainGem.color.id);

        int blowCount = controls.blowClewCount;
        int rowCount = level.cells.rowCount;
        int colCount = level.cells.colCount;
        CellData[][] matrix = level.cells.matrix;

        List<CellData> availableCells = new List<CellData>();
        for (int r = 0; r < rowCount; r++) {
            CellData[] row = matrix[r];
            for (int c = 0; c < colCount; c++) {
                CellData cell = row[c];
                if (!cell.enabled || clewIgnoredCells.IndexOf(cell) >= 0) {
                    continue;
                }
                GemData gem = cell.gem;
                if (gem != null && gem.isFixed && gem.libItem != null && gem.libItem.isColored && color != null && gem.color != null && gem.color.id == color.id) {
                    availableCells.Add(cell);
                }
            } //collecting all such gems
        }

        int gemCount = availableCells.Count;

        List<CellData> involvedCells = new List<CellData>();
        // i counts distinct picks, and gemCount shrinks with each tornado cell removed, so the
        // loop ends when the wanted count is reached or the pool is used up.
        for (int i = 0; i < gemCount && i < blowCount; ) {
            CellData cell = PFExtension.PFGetRandomElement(availableCells);
			if (cell.hasTornado)
			{
				availableCells.Remove(cell);
				gemCount--;
				continue;
			}
            if (involvedCells.IndexOf(cell) >= 0) {
                continue;
            }
            ++i;
            involvedCells.Add(cell);
            cell.lockCount++;
        }

        involvedCells.Add(mainCell);
        mainCell.lockCount++;

        HitSimpleGem(mainGem, mainCell, fromCell, hitScoreCoef);

        // Same start-at-1 guard as in HitColorBombGem.
        int blastCount = 1;

        Action OnBlowAnimDone = () => {
            foreach (CellData cell in involvedCells)
            {
                if (onHitCellComplete != null) {
                    onHitCellComplete(cell);
                }
                cell.lockCount--;
                CheckCellUnlock(cell);
            }
            clewIgnoredCells.Clear();
            RemoveInteractionLock("HitClewGem");
        };

        Action CheckBlastCount = () => {
            if (blastCount == 0) {
                OnBlowAnimDone();
            }
        };

        Action<CellData> MakeBlast = (cell) => {
            CheckNeedHitCell(cell, false, hitScoreCoef);
            --blastCount;
            CheckBlastCount();
        };

        involvedCells.Sort((a, b) => {
            return (int)(CellData.GetNormalDistance(mainCell, a) - CellData.GetNormalDistance(mainCell, b));
        });

        foreach (CellData cell in involvedCells) {
            if (cell == mainCell) {
                continue;
            }
            ++blastCount;
            allqueue.AddSpecial(QueueEnum.Clew, new QueueData(0, MakeBlast, cell, -1));
            gemsLayer.ShowClewBlast(mainCell, color, cell, MakeBlast);
        }
        --blastCount;
        CheckBlastCount();
    }

    /// <summary>
    /// Blows one gem. It locks the cell and counts the gem toward the level's color and special-gem
    /// totals. It then removes the gem from level and view, scores blowScoreCoef * simpleGemPoints
    /// when the coefficient is positive, and grants extra time if the gem carried it and time
    /// remains. The cell is released BLOW_ANIM_TIMEOUT later. With fromCell false, the cell's own
    /// layers are hit as well.
    /// </summary>
    public void HitSimpleGem(GemData gem, CellData cell, bool fromCell, float blowScoreCoef = 0) {
        Action OnBlowAnimDone = () => {
            if (onHitCellComplete != null) {
                onHitCellComplete(cell);
            }
            cell.lockCount--;
            CheckCellUnlock(cell);
            RemoveInteractionLock("HitSimpleGem");
        };

        AddInteractionLock("HitSimpleGem");
        
        cell.lockCount++;
        cell.lastGemFallSpeed = 0.0f;

        // Read before the gem is removed and cleaned up.
        int extraTime = gem.containsExtraTime ? Controls.instance.extraTimeBonus : 0;

        if (gem.libItem != null) {
            
            if (gem.libItem.isColored) {
                level.IncrementColorCollection(gem.color);
            }

            if (GemLibrary.instance.IsColorBombItem(gem.libItem)) {
                level.IncreaseCurrentDestroyedColorBombCount();
            }

            if (GemLibrary.instance.IsBombItem(gem.libItem) || GemLibrary.instance.IsSecondaryBombItem(gem.libItem)) {
                level.IncreaseCurrentDestroyedBombCount();
            }

            if (GemLibrary.instance.IsLineItem(gem.libItem)) { 
                if (gem.isVertical) { 
                    level.IncreaseCurrentDestroyedVPolosatCount();
                } else { 
                    level.IncreaseCurrentDestroyedHPolosatCount();
                }
            }
        }

        level.gems.RemoveGem(gem);
        gemsLayer.BlowGem(gem);
        gem.Cleanup();
        cell.gem = null;

        if (blowScoreCoef > 0) {
            int score = (int)(blowScoreCoef * simpleGemPoints); 
            level.AddScore(score);
            ShowScorePopupAtCell(cell, score);
        }

        int timestamp = PFExtension.GetTimestamp();
        if (extraTime > 0 && level.GetLeftTime(timestamp) > 0) {
            level.ForcedAddTime(extraTime);
        }

        allqueue.AddSimple(QueueEnum.SimpleHit, new QueueData(BLOW_ANIM_TIMEOUT, OnBlowAnimDone));

        if (!fromCell) {
            CheckNeedHitCell(cell, true);
        }
    }
    
    /// <summary>
    /// Bird: like HitSimpleGem, except the gem flies away, is removed as a bird, and the cell is
    /// released after 0.4 s. No color or special-gem counts are made.
    /// </summary>
    private void HitBirdGem(GemData gem, CellData cell, bool fromCell, float blowScoreCoef = 0) {

        Action OnBlowAnimDone = () => {
            if (onHitCellComplete != null) {
                onHitCellComplete(cell);
            }
            cell.lockCount--;
            CheckCellUnlock(cell);
            RemoveInteractionLock("HitBirdGem");
        };

        AddInteractionLock("HitBirdGem");

        cell.lockCount++;
        cell.gem = null;
        cell.lastGemFallSpeed = 0.0f;

        level.RemoveBirdGem(gem);
        gemsLayer.BirdFly(gem);
        gem.Cleanup();

        if (blowScoreCoef > 0) {
            int score = (int)(blowScoreCoef * simpleGemPoints);
            level.AddScore(score);
            ShowScorePopupAtCell(cell, score);
        }

        allqueue.AddSimple(QueueEnum.Other, new QueueData(0.4f, OnBlowAnimDone));

        if (!fromCell) {
            CheckNeedHitCell(cell, true);
        }
    }


    
    /// <summary>
    /// Timer bomb: counted for its color, reported as destroyed, removed, and pushed back for
    /// generation so it can return later. The cell is released after 0.4 s.
    /// </summary>
    private void HitTimerBombGem( GemData gem, CellData cell, bool fromCell, float blowScoreCoef = 0 ) {
        AddInteractionLock("HitTimerBombGem");

        cell.lockCount++;
        cell.gem = null;
        cell.lastGemFallSpeed = 0.0f;

        ColorLibItem color = gem.color;
        if(gem.libItem.isColored) {
            level.IncrementColorCollection(gem.color);
        }
        level.notifyTimerBombIsDestroyed();
        level.gems.RemoveGem(gem);
        gemsLayer.BlowGem(gem);

        level.PushTimerBombForGeneration(gem);

        if (blowScoreCoef > 0) {
            int score = (int)(blowScoreCoef * simpleGemPoints);
            level.AddScore(score);
            ShowScorePopupAtCell(cell, score, color.id );

        }
        Action OnBlowAnimDone = () => {
            if (onHitCellComplete != null) {
                onHitCellComplete(cell);
            }
            cell.lockCount--;
            CheckCellUnlock(cell);
            RemoveInteractionLock("HitTimerBombGem");
        };
        if (!fromCell) {
            CheckNeedHitCell(cell, true);
        }
        allqueue.AddSimple(QueueEnum.Other, new QueueData(0.4f, OnBlowAnimDone));
    }
    
    /// <summary>
    /// Places the timer-bomb explosion effect under targetDisplayObject, at an offset from the
    /// panel's cached position and size, and hides the bomb's gem view.
    /// </summary>
    public void animateTimerBombExplosion( GemData targetGem, GameObject targetDisplayObject, Action callback ) { 
        GameObject explosion = GameObject.Instantiate(ContentHelper.instance.specialEffect.timerBomb) as GameObject;
        explosion.transform.parent = targetDisplayObject.transform;
        GemView gemView = gemsLayer.gemViews[targetGem];
        explosion.transform.localPosition = new Vector3(playPanelPos.x + width/2 - 75f, playPanelPos.y + height/2 - 87.5f);
        gemView.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Refreshes the countdown shown on each timer bomb. Every gem must have a view whose state is
    /// a TimerBombViewState.
    /// </summary>
    public void updateTimerBombs( List<GemData> timerBombs ) {
        foreach( GemData gem in timerBombs ) {
            GemView gemView = gemsLayer.gemViews[gem];
            (gemView.State as TimerBombViewState).updateTimer();
        }
    }
    
    /// <summary>
    /// Shows the timer sprite of each bomb view again.
    /// </summary>
    public void restoreTimerBombsAfterExplosion( List<GemData> timerBombs ) {
        
        foreach( GemData gem in timerBombs ) {
            GemView gemView = gemsLayer.gemViews[gem];
            gemView.gameObject.transform.Find( "timer_bomb" ).gameObject.SetActive( true );
        }
    }

	/// <summary>
	/// Moves gems down once a cell has no locks left. A cell with a movable gem passes it straight
	/// down, through portals and over disabled cells, or else diagonally. The cell is then
	/// rechecked as empty, which pulls the next gem in, and afterwards stays locked for a random
	/// 0.02 to 0.05 s. An empty cell goes straight to ProcessCellFillIn. Gems that are already
	/// falling are moved on by OnDropAnimDone.
	/// </summary>
	public void CheckCellUnlock(CellData cell) {

        // Ends the short post-fall lock and checks the cell again.
        Action<CellData> OnHandCatchAnimDone = (targetCell) => {
            targetCell.lockCount--;
            CheckCellUnlock(targetCell);
            RemoveInteractionLock("CheckCellUnlock");
        };

		if (cell.lockCount != 0) {
			return;
		}
        if (cell.gem != null && !cell.gem.isCellLocked) {
            bool needProcessFillIn = false;

            if (cell.IsAllowsVerticalFallOut()) {
                CellData destCell = FindLowerDestCellForFillIn(cell);
                if (destCell != null && destCell.lockCount == 0 && destCell.gem == null) {
                    needProcessFillIn = true;
                    // The gem data moves before the animation, and the destination stays locked
                    // until the drop ends, so no other fall can claim it.
                    destCell.gem = cell.gem;
                    destCell.gem.cell = destCell;
                    cell.lastGemFallSpeed = 0;
                    cell.gem = null;

                    destCell.lockCount++;
                    AddInteractionLock("CheckCellUnlock 1");

                    if (cell.hasPortal) {
                        gemsLayer.DropPortalGem(cell, destCell, ProcessPortalColorConvertion, OnDropAnimDone, destCell);
                    } else {
                        gemsLayer.DropDownGem(destCell, OnDropAnimDone, destCell);
                    }

                    CheckCellUnlock(cell);
                }
            }
            // A diagonal fall needs a free, unlocked neighbour below left or below right that
            // accepts diagonal fall-in. When both qualify, one is chosen at random.
            if (!needProcessFillIn && cell.IsAllowsDiagonalFallOut() && cell.row + 1 < level.cells.rowCount) {
                List<CellData> nextCells = new List<CellData>();

                CellData checkCell = cell.bottomLeftCell;
                if (checkCell != null && checkCell.enabled && checkCell.gem == null && checkCell.lockCount == 0 && level.cells.IsAllowsFallInDiagonal(checkCell)) {
                    nextCells.Add(checkCell);
                }

                checkCell = cell.bottomRightCell;
                if (checkCell != null && checkCell.enabled && checkCell.gem == null && checkCell.lockCount == 0 && level.cells.IsAllowsFallInDiagonal(checkCell)) {
                    nextCells.Add(checkCell);
                }

                CellData destCell = nextCells.PFGetRandomElement();

                if(destCell != null) {
                    needProcessFillIn = true;
                    destCell.gem = cell.gem;
                    destCell.gem.cell = destCell;
                    cell.lastGemFallSpeed = 0;
                    cell.gem = null;

                    destCell.lockCount++;
                    AddInteractionLock("CheckCellUnlock 2");
                    gemsLayer.DropDownGem(destCell, OnDropAnimDone, destCell);

                    CheckCellUnlock(cell);
                }
            }
            if (needProcessFillIn) {
                cell.lockCount++;
                AddInteractionLock("CheckCellUnlock 3");
                float delay = Garmerel.Random.Range(MIN_TEMP_FILLNESS_TIME, MAX_TEMP_FILLNESS_TIME);
                allqueue.AddSimple(QueueEnum.Fall, new QueueData(delay, OnHandCatchAnimDone, cell, -1));
            }
        } else { 
            ProcessCellFillIn(cell); //there is no gem in cell
        }
    }
    
    /// <summary>
    /// Portal color converter: a colored gem other than a bird, secondary bomb or timer bomb that
    /// comes out here gets a color picked from the level's colors, with its current color not
    /// excluded.
    /// </summary>
    private void ProcessPortalColorConvertion( CellData cell ) { 
        if( cell.hasPortalColorConverter && ( cell.gem.libItem.isColored && !GemLibrary.instance.IsBirdItem( cell.gem.libItem ) && !GemLibrary.instance.IsSecondaryBombItem( cell.gem.libItem ) && !GemLibrary.instance.IsTimerBombItem( cell.gem.libItem ) ) ) {
            GemData oldGem = cell.gem;

            cell.gem.ChangeColor( ColorLibrary.instance.GetItem( level.levelLib.colors.PFGetRandomElement() ) );
            gemsLayer.TransformColor( oldGem, cell.gem );
        }
    }

    /// <summary>
    /// Fills an empty, unlocked, uncovered cell. A generator cell spawns a new gem one row above
    /// itself. Other cells take the nearest movable gem above, following portals, or, when that
    /// source is not busy, one from the top-left or top-right. The taken gem becomes unfixed, the
    /// cell is locked, and the drop animation ends in OnDropAnimDone.
    /// </summary>
    public void ProcessCellFillIn(CellData cell) {
        Action<CellData> OnHandCatchAnimDone = (targetCell) => {
            
            targetCell.lockCount--;
            CheckCellUnlock(targetCell);
            RemoveInteractionLock("ProcessCellFillIn");
        };

        // A diagonal source must be free, allow diagonal fall-out, and hold a fixed gem that is
        // not cell-locked.
        Func<CellData, bool> TestDiagonalLowerCell = (c) => {
            return c != null && c.enabled && c.lockCount == 0 && c.IsAllowsDiagonalFallOut() && c.gem != null && c.gem.isFixed && !c.gem.isCellLocked;
        };

        if (cell.lockCount > 0 || cell.gem != null || cell.block != null || cell.hasFog || cell.isMechanicsBody || cell.ravel != null) {
            return;
        }

        GemData gemForFill = null;
        CellData sourceCell = null;
        GemData topGem = null;

        if (cell.hasGenerator) {
            gemForFill = level.GenerateNewGem(cell);
            // The new gem starts at the speed the last gem left this cell with, so a stream of
            // gems keeps its speed.
            gemForFill.fallSpeed = cell.lastGemFallSpeed;
            level.gems.AddGem(gemForFill);
            gemsLayer.AddGem(gemForFill, cell.row - 1, cell.col);
            // After the win with all stars, each generated gem counts down the allowance that
            // TryProcessCellMatch checks.
            if (generatorGemBound && level.IsAllStars()) {
                colOfGenerateGemsAfrerWin--;
            }
        }
        else if (cell.row >= 0) { 
            sourceCell = FindUpperSourceCellForFallOut(cell);
            if (sourceCell != null && sourceCell.lockCount == 0) {
                topGem = sourceCell.gem;
                if (topGem != null && topGem.isFixed && !topGem.isCellLocked) {
                    gemForFill = topGem;
                    sourceCell.gem = null;
                    // The source cell stays locked for a random 0.02 to 0.05 s, then is rechecked
                    // and refilled in its turn.
                    sourceCell.lockCount++;
                    AddInteractionLock("ProcessCellFillIn 1");
                    float delay = Garmerel.Random.Range(MIN_TEMP_FILLNESS_TIME, MAX_TEMP_FILLNESS_TIME);
                    allqueue.AddSimple(QueueEnum.Fall, new QueueData(delay, OnHandCatchAnimDone, sourceCell, -1));
                }
            }
            if (gemForFill == null && level.cells.IsAllowsFallInDiagonal(cell)) {
                // Diagonal filling is tried only when the cell above is not in the middle of its
                // own fall.
                if (sourceCell == null || sourceCell.lockCount <= 0 || sourceCell.gem == null) {
                    List<CellData> checkCells = new List<CellData>();

                    CellData checkCell = cell.topLeftCell;
                    if (TestDiagonalLowerCell(checkCell)) {
                        checkCells.Add(checkCell);
                    }

                    checkCell = cell.topRightCell;
                    if (TestDiagonalLowerCell(checkCell)) {
                        checkCells.Add(checkCell);
                    }

                    CellData destCell = checkCells.PFGetRandomElement();
                    if (destCell != null) {
                        gemForFill = destCell.gem;
                        destCell.gem = null;
                        destCell.lockCount++;
                        AddInteractionLock("ProcessCellFillIn 2");
                        float delay = Garmerel.Random.Range(MIN_TEMP_FILLNESS_TIME, MAX_TEMP_FILLNESS_TIME);
                        allqueue.AddSimple(QueueEnum.Fall, new QueueData(delay, OnHandCatchAnimDone, destCell, -1));
                    }
                }
            }
        }

        if (gemForFill != null) {
			gemForFill.isFixed = false;
			cell.gem = gemForFill;
			gemForFill.cell = cell;
            cell.lockCount++;

            AddInteractionLock("ProcessCellFillIn 3");

            if (cell.hasPortal && sourceCell != null && topGem != null) {
                gemsLayer.DropPortalGem(sourceCell, cell, ProcessPortalColorConvertion, OnDropAnimDone, cell);
            } else { 
                gemsLayer.DropDownGem(cell, OnDropAnimDone, cell);
            }

            if (cell.hasGenerator && bubblesManager != null)
            {
                bubblesManager.GenerateBubble(cell);
            }
        } 

        if (onHitCellComplete != null) {
            onHitCellComplete(cell);
        }
    }
   
    /// <summary>
    /// Called when a drop animation ends. The gem keeps falling while a free cell lies below it or
    /// diagonally below. A rune gem on a receiver is carried out. Otherwise the gem lands, becomes
    /// fixed, and either starts a match or bounces. The finished drop's lock is still held on
    /// entry, and the branch that ends this call releases it; each continuing branch first takes a
    /// lock for the next drop.
    /// </summary>
    private void OnDropAnimDone(CellData cell) {
        // This pair leaves the count unchanged, because the finished drop's lock is still held.
        AddInteractionLock("OnDropAnimDone 1");
        RemoveInteractionLock("OnDropAnimDone");
        if (cell.IsAllowsVerticalFallOut()) { 
            CellData destCell = FindLowerDestCellForFillIn(cell);
            if (destCell != null && destCell.lockCount == 0 && destCell.gem == null) {
                cell.lockCount--;
                destCell.gem = cell.gem;
                destCell.gem.cell = destCell;
                // The vacated cell remembers this speed for the next gem generated there.
                cell.lastGemFallSpeed = cell.gem.fallSpeed;
                cell.gem = null;

                destCell.lockCount++;
                AddInteractionLock("OnDropAnimDone 2");

                if (cell.hasPortal) {
                    gemsLayer.DropPortalGem(cell, destCell, ProcessPortalColorConvertion, OnDropAnimDone, destCell);
                } else { 
                    gemsLayer.DropDownGem(destCell, OnDropAnimDone, destCell);
                }
                    

                CheckCellUnlock(cell);
                RemoveInteractionLock("OnDropAnimDone 2");
                return;
            }
        }
        if (cell.IsAllowsDiagonalFallOut() && cell.row + 1 < level.cells.rowCount) {
            List<CellData> nextCells = new List<CellData>();

            CellData checkCell = cell.bottomLeftCell;
            if (checkCell != null && checkCell.enabled && checkCell.gem == null && checkCell.lockCount == 0 && level.cells.IsAllowsFallInDiagonal(checkCell)) {
                nextCells.Add(checkCell);
            }

            checkCell = cell.bottomRightCell;
            if (checkCell != null && checkCell.enabled && checkCell.gem == null && checkCell.lockCount == 0 && level.cells.IsAllowsFallInDiagonal(checkCell)) {
                nextCells.Add(checkCell);
            }

            CellData destCell = nextCells.PFGetRandomElement();

            if (destCell != null)
            {
                cell.lockCount--;
                destCell.gem = cell.gem;
                destCell.gem.cell = destCell;
                cell.lastGemFallSpeed = cell.gem.fallSpeed;
                cell.gem = null;

                destCell.lockCount++;
                AddInteractionLock("OnDropAnimDone 3");
                gemsLayer.DropDownGem(destCell, OnDropAnimDone, destCell);

                CheckCellUnlock(cell);
                RemoveInteractionLock("OnDropAnimDone 3");
                return;
            }
        }
        if (cell.hasRuneReceiver && cell.gem.libItem.isGuidable) {
            cell.lockCount--;
            CarryOutRuneFromCell(cell);
            RemoveInteractionLock("OnDropAnimDone 4");
            return;
        }

        if (cell.gem != null)
        { 
            cell.gem.isFixed = true;
            float fallSpeed = cell.gem.fallSpeed;
            cell.gem.fallSpeed = 0.0f;
            cell.lastGemFallSpeed = 0.0f;
            gemsLayer.LandGem(cell.gem);
            AudioManager.instance.Play("gem_fall");
            cell.lockCount--;

            // The landing speed drives the bounce when no match forms.
            if (!TryProcessCellMatch(cell.gem, cell)) { 
                gemsLayer.BounceGem(cell.gem, fallSpeed);
            }
        }

        RemoveInteractionLock("OnDropAnimDone 5");
    }

    /// <summary>
    /// Match check for a landed gem. If more gems of the same color are still falling into the
    /// line, the match waits. The fixed-only count is compared with the count that includes falling
    /// and locked gems; while it is smaller, the check retries after 1 s under a lock, provided the
    /// gem is still there and fixed. Three fixed reds with a fourth still falling wait for the
    /// four-match.
    /// </summary>
    private bool TryProcessCellMatch(GemData mainGem, CellData mainCell) {
        // After the win, once the post-win generation allowance is used up, landed gems form no
        // matches.
        if(generatorGemBound && specialWin && colOfGenerateGemsAfrerWin < 0) {
			return false;
		}
        Action OnProcessDone = () => {
            if (mainCell.gem == mainGem && mainGem.isFixed) {
                TryProcessCellMatch(mainGem, mainCell);
            }
            RemoveInteractionLock("TryProcessCellMatch");
        };


        if (mainCell.gem == null && !mainGem.libItem.isColored) {
            return false;
        }

        MatchType matchType = GetMatchType(mainCell);
        if (matchType != null) {
            MatchType reverseMatchType = GetMatchType(mainCell, false);
            if (matchType.size >= reverseMatchType.size) {
                List<CellData> matchedCells = GetMatchedCells(mainCell);
                ProcessCellMatch(mainGem, mainCell, matchType, matchedCells);
                return true;
            }
            AddInteractionLock("TryProcessCellMatch");
            allqueue.AddSimple(QueueEnum.Other,new QueueData(1, OnProcessDone));
            return false;
        }
        return false;
    }

    /// <summary>
    /// Nearest source for a fall into target. It goes up the column, or from a portal cell without
    /// portal input to its topPortalCell, passing disabled cells. It returns null at a cell that
    /// blocks vertical fall-out, or, for a target without a portal, at a cell with portal input.
    /// </summary>
    private CellData FindUpperSourceCellForFallOut(CellData target) {
        CellData sourceCell;

        if (target.hasPortal && !target.hasPortalInput) {
            sourceCell = target.topPortalCell;
        } else { 
            sourceCell = target.topCell;
        }

        while (sourceCell != null) {
            if (!target.hasPortal && sourceCell.hasPortalInput) {
                return null;
            }
            if (sourceCell.IsAllowsVerticalFallOut()) {
                if (sourceCell.enabled) {
                    return sourceCell;
                }
            } else {
                return null;
            }

            if (sourceCell.hasPortal && !sourceCell.hasPortalInput) {
                sourceCell = sourceCell.topPortalCell;
            } else {
                sourceCell = sourceCell.topCell;
            }
        }
        return null;
    }

    /// <summary>
    /// Nearest destination below target. It goes down the column, or from a portal cell with portal
    /// input to its bottomPortalCell, passing disabled cells. It returns null at a cell that
    /// refuses vertical fall-in.
    /// </summary>
    private CellData FindLowerDestCellForFillIn(CellData target) {
        CellData destCell;

        if (target.hasPortal && target.hasPortalInput) {
            destCell = target.bottomPortalCell;
        } else {
            destCell = target.bottomCell;
        }

        while (destCell != null) {
            if (destCell.IsAllowsVerticalFallIn()) {
                if (destCell.enabled) {
                    return destCell;
                }
            } else {
                return null;
            }

            if (destCell.hasPortal && destCell.hasPortalInput) {
                destCell = destCell.bottomPortalCell;
            } else {
                destCell = destCell.bottomCell;
            }
        }
        return null;
    }

    /// <summary>
    /// Shows a score popup over a cell, at the panel position plus (col * 70, -row * 70); cell (2,
    /// 3) is 210 to the right and 140 down.
    /// </summary>
    private void ShowScorePopupAtCell(CellData cell, int score, int color = 0) {
        ScorePopup popup = (ScorePopup)Instantiate(scorePopupPrefab);
        popup.Load((int)score);
        popup.SetPosition(transform.position + 
            new Vector3(cell.col * CELL_WIDTH, -cell.row * CELL_HEIGHT, -10f));
    }

    /// <summary>
    /// Picks the cell whose gem becomes the special gem and transforms it. If that cell is in
    /// cellsToHit, it is replaced by mainCell at the front, so the list then names the cells to
    /// destroy. With main M, cells [A, B, C] and A chosen, the list becomes [M, B, C].
    /// </summary>
    private CellData TryTransformGem(CellData mainCell, List<CellData> cellsToHit, GemLibItem targetGemLibItem, bool vertical = false) {
        CellData transformTargetCell = SelectCellForTransform(mainCell, cellsToHit);
        if (transformTargetCell == null) {
            return null;
        }
        int index = cellsToHit.IndexOf(transformTargetCell);
        if (index >= 0) {
            cellsToHit.RemoveRange(index, 1);
            cellsToHit.Insert(0, mainCell);
        }

        if (transformTargetCell != null) {
            TransformGem(transformTargetCell.gem, targetGemLibItem, vertical);
        }
        return transformTargetCell;
    }

    /// <summary>
    /// Transforms a gem in level data and in the view, plays the sound, and grants extra time if
    /// the gem carried it and time remains.
    /// </summary>
    public void TransformGem(GemData gem, GemLibItem targetGemLibItem, bool vertical = false) {
        if (gem == null) {
            Debug.LogError("gem is null!");
            return;
        }

        AudioManager.instance.Play("special_gem");


        int extraTime = gem.containsExtraTime ? Controls.instance.extraTimeBonus : 0;

        level.gems.TransformGem(gem, targetGemLibItem, vertical);
        gemsLayer.ShowTransformation(gem);

        int timestamp = PFExtension.GetTimestamp();
        if (extraTime > 0 && level.GetLeftTime(timestamp) > 0) {
            level.ForcedAddTime(extraTime);
        }
    }

    /// <summary>
    /// Prefers mainCell, then the first matched cell whose gem is simple and whose view is neither
    /// sphere nor crystal.
    /// </summary>
    private CellData SelectCellForTransform(CellData mainCell, List<CellData> otherVariants) {
        Func<CellData, bool> TestCell = (cell) => {
            GemView gemView;
            gemsLayer.gemViews.TryGetValue(cell.gem, out gemView);
            if (gemView != null) {
                return GemLibrary.instance.IsSimpleItem(cell.gem.libItem) && !gemView.isSphere && !gemView.isCrystall;  
            } else {
                Debug.LogError("Can't find gem in gemViews!");
            }
            return false;
        };

        if (TestCell(mainCell)) {
            return mainCell;
        }

        foreach (CellData cell in otherVariants) {
            if (TestCell(cell)) {
                return cell;
            }
        }
        return null;
    }

    /// <summary>
    /// Collects the straight runs from mainCell in the four directions. Each run continues through
    /// unlocked cells holding a colored gem of the same color that is itself part of a match.
    /// </summary>
    private List<CellData> GetMatchedCells(CellData mainCell) {
        List<CellData> matchedCells = new List<CellData>();
        ColorLibItem mainColor = mainCell.gem.color;

        Action<int, int> AddMatchedCells = (rowDelata, colDelata) => {
            for (CellData nextCell = mainCell.GetAdjacentCell(rowDelata, colDelata); nextCell != null; nextCell = nextCell.GetAdjacentCell(rowDelata, colDelata)) {
                if (nextCell.lockCount > 0) {
                    break;
                }
                GemData gem = nextCell.gem;
                if (gem != null && gem.libItem.isColored && gem.color.id == mainColor.id && GetMatchType(nextCell) != null) {
                    matchedCells.Add(nextCell);
                } else { 
                    break;
                }
            }
        };

        AddMatchedCells(0, 1);
        AddMatchedCells(0, -1);
        AddMatchedCells(1, 0);
        AddMatchedCells(-1, 0);

        return matchedCells;
    }

    /// <summary>
    /// Counts same-colored gems on each side of targetCell and asks MatchType for the shape. With
    /// isFixed true, counting stops at locked cells and includes only fixed gems; with false,
    /// falling and locked gems count too. One same-colored gem to the left and two to the right
    /// give a horizontal count of 3.
    /// </summary>
    private MatchType GetMatchType(CellData targetCell, bool isFixed = true) {
        GemData gem = targetCell.gem;
        if (!gem.libItem.isColored) {
            return null;
        }

		ColorLibItem mainColor = gem.color;
		Func<int, int, int> countAdjacentWithSameColor = (rowDelata, colDelta) =>
        {
            int counter = 0;
            for (CellData nextCell = targetCell.GetAdjacentCell(rowDelata, colDelta); nextCell != null; nextCell = nextCell.GetAdjacentCell(rowDelata, colDelta))
            {
                if (nextCell.lockCount > 0 && isFixed)
                {
                    break;
                }
                GemData nextGem = nextCell.gem;
                if (nextGem != null)
                {
                    if (!isFixed || nextGem.isFixed)
                    {
                        if (nextGem.libItem != null && nextGem.libItem.isColored && nextGem.color != null && mainColor != null && nextGem.color.id == mainColor.id)
                        {
                            counter++;
                            continue;
                        }
                    }
                }
                break;
            }
            return counter;
        };

        int horzMatchedCount = countAdjacentWithSameColor(0, 1) + countAdjacentWithSameColor(0, -1);
        int vertMatchedCount = countAdjacentWithSameColor(1, 0) + countAdjacentWithSameColor(-1, 0);

        return MatchType.GetByMatchCounts(horzMatchedCount, vertMatchedCount);
    }

    /// <summary>
    /// Hides the selection mark and forgets the selected cell.
    /// </summary>
    private void KillSelection() {
        if (selectedCell != null) { 
            gemsLayer.VisibleSelection(selectedCell.gem, false);
            selectedCell = null;
        }
    }
    
    /// <summary>
    /// Takes an interaction lock and cancels the pending move hint.
    /// </summary>
    public void AddInteractionLock(string label = "unknown") {
        ClearTurnHint();

        bool wasInteractionAllowed = interactionAllowed;
        interactionLockCount++;
        
        if (interationLockCountChange != null) {
            interationLockCountChange(interactionLockCount);
        }
                
    }

    /// <summary>
    /// Releases one lock without going below zero. Reaching zero starts the calm handler.
    /// </summary>
    public void RemoveInteractionLock(string label = "unknown") {
        bool wasInteractionAllowed = interactionAllowed;
        interactionLockCount--;

        if (interactionLockCount < 0) {
            interactionLockCount = 0;
        }

        if (interationLockCountChange != null) {
            interationLockCountChange(interactionLockCount);
        }

        if (interactionLockCount == 0) {
            OnInteractionBecomeAllowed();
        }
    }

    public bool interactionAllowed {
        get {
            return interactionLockCount == 0;
        }
    }

    /// <summary>
    /// True after five shuffles in a row without a move.
    /// </summary>
    public bool IsShuffleOverturn() {
        return noTurnShuffle >= 5;
    }

    /// <summary>
    /// Runs each time the board comes to rest. Pending work is taken one step at a time: a queued
    /// match, a secondary bomb, bubbles, tornados, chameleons, fog growth or an expired timer bomb
    /// each return early, and the work started brings the count back to zero and this handler back.
    /// Only when none is left does it stop the clock and choose between continuing, shuffling,
    /// finishing the level and losing.
    /// </summary>
    private void OnInteractionBecomeAllowed() {
        int timestamp = PFExtension.GetTimestamp();

        // Out of moves or time without reaching the goal: PlayDone under a lock that stays.
        Action TryBuyBoost = () => {
            AddInteractionLock("OnInteractionBecomeAllowed 2");
            PlayDone();
            return;
        };

        // With moves: reset the shuffle count, re-arm the hint, and save once per changed turn.
        // Without moves: shuffle, at most five times in a row; the sixth time without moves ends
        // play.
        Action ContinuePlay = () => {
            matchChainCounter = 0;
            bool hasMoves = level.gems.CheckHasMoves();
            if (!hasMoves && noTurnShuffle < 5) {
                Pause();
                AddInteractionLock("OnInteractionBecomeAllowed 1");
                Invoke("ShuffleGems", 0.3f);
                noTurnShuffle++;
            } else {
                if (hasMoves) {
                    noTurnShuffle = 0;
                    TryStartHintTimer();
                    if (needSave) {
                        needSave = false;
                        SaveLevelState();
                    }
                } else {
                    PlayDone();
                }
            }
        };

        // Restarts the clock only if a CheckTimer call is pending, that is, on time levels that
        // still have time left.
        Action ContinuePlayWithTimerRestart = () => { 
            if (IsInvoking("CheckTimer")) {
                level.StartTimer();
                CheckTimer();
            }
            ContinuePlay();
        };

        Action TryOverflowTimer = () => {
            if (level.ChckOutOfMoves(timestamp)) {
                TryBuyBoost();
            } else {
                ContinuePlayWithTimerRestart();
            }
        };

        Action TryShowFinalEffectPopup = () => {
            if (!finalEffectPopupDone) {
                finalEffectPopupDone = true;
            }
        };

        // Goal met. Remaining special gems are set off first, one per pass. Then, in the primary
        // loop with moves left, the leftover moves become line gems. Otherwise play continues if
        // moves remain, or the score goal decides between PlayDone and TryBuyBoost.
        Action TryProcessWinOutOfMoves = () => {
            Action TryShowScoreGoalDone = () => {
                if (level.TestScoreGoalDone()) {
                    Debug.Log("show score by all");
                    Action PlayDoneWithDelay = () =>
                    {
                        StartCoroutine(PlayDoneAwait(0.9f));
                    };
                    // After a special win with all stars and the generation allowance used, every
                    // cell with a gem gets a bonus of 30 to 90 (UnityEngine.Random.Range(3, 10)
                    // excludes 10, then times 10) before PlayDone 0.9 s later.
                    if (specialWin && level.IsAllStars() && colOfGenerateGemsAfrerWin < 0) {
                        int score = UnityEngine.Random.Range(3, 10) * 10;

                        StartCoroutine(ByAllCellsShowScore(PlayDoneWithDelay, score));
                    } else {
                        PlayDone();
                    }
                } else {
                    TryBuyBoost();
                }
            };
            if (isPrimaryPlayLoop || level.CheckOutOfMoves(timestamp)) {
                if (TryProcessFinalEffects()) {
                    TryShowFinalEffectPopup();
                    return;
                }
            }
            if (isPrimaryPlayLoop && !level.CheckOutOfMoves(timestamp)) {
                generatorGemBound = true;
                specialWin = true;
                ProcessWinningActionBonus();

            } else if (!level.CheckOutOfMoves(timestamp)) {
                ContinuePlayWithTimerRestart();
            } else {
                generatorGemBound = true;
				TryShowScoreGoalDone();
            }

        };

        // Outside tutorials, any armed boost is disarmed when the board calms.
        if (TutorialLevel.instance == null) {
            ResetActiveBoost();
        }

        if (isPaused) {
            level.StopTimer();
            return;
        }

        // A queued match starts new work, so the handler returns and runs again when that work is
        // done.
        while (delayedMatchCheck.Count > 0) {
            CellData checkCell = delayedMatchCheck[0];
            delayedMatchCheck.RemoveAt(0);
            if (checkCell.gem != null) {
                if (TryProcessCellMatch(checkCell.gem, checkCell)) { 
                    return;
                }
            }
            
        }

        // One secondary bomb per pass. Before the final effects have started, the pass ends here.
        if (sheduledSecondaryBombGems.Count > 0) {
            GemData bombGem = sheduledSecondaryBombGems[0];
            sheduledSecondaryBombGems.RemoveAt(0);
            bombGem.RemoveHitLock();
            HitGem(bombGem, bombGem.cell, false);
            if (!finalEffectPopupDone) {
                return;
            }
        }

        if (bubblesManager != null && bubblesManager.CheckBubbleMatches())
        {
            return;
        }

        if (onFieldCalmed != null) {
            onFieldCalmed();
        }

        // Tornados rotate once per turn, and while they do, the pass stops.
        if (level.cells.tornadoModeLevel) {
            if (RotateTornados()) { 
                return;
            }
        }

        if (level.cells.chameleonModeLevel)
        {
            if (bNeedActivateChameleons)
            {
                DoChameleonAction();
                return;
            }
        }

        UpdateAllTornadoCounterText();

        if (level.cells.fogModeLevel) {
            if (CheckFogGrowth(level.cells.GetFogGrowth())) { 
                return;
            }
        }
        // If a timer bomb has run out, it blows and the purchase offer takes over.
        if( needDecrimentTimerBombs && !level.TestConditionComplete( timestamp ) ) {
            needDecrimentTimerBombs = false;
            if( level.hasExpiredTimerBombs() != null ) {
                level.DecrementTimerBombsTurns( 1 );
                TryBuyTimerBombBoost( timestamp, level.hasExpiredTimerBombs() );
                return;
            }
        }

        level.StopTimer();
        ClearTimerCheck();
        
        if (!level.TestConditionComplete(timestamp)) {
            TryOverflowTimer();
        } else { 
			TryProcessWinOutOfMoves();
        }

        // Raised once per successful swap, at the first pass that reaches this point.
        if (OnPlayProcessesDone != null && !isProcessesDone)
        {
            isProcessesDone = true;
            OnPlayProcessesDone();
        }
    }

    /// <summary>
    /// Bonus wave. Rows run alternately left to right and right to left, with a 0.02 s wait before
    /// each row and a random 0 to 0.015 s wait before each cell that holds a gem; that cell adds
    /// score and shows a popup. On a 3-row board: row 0 left to right, row 1 right to left, row 2
    /// left to right.
    /// </summary>
    private IEnumerator ByAllCellsShowScore(Action onEndShowScoreAction, int score) {
        for (int i = 0; i < level.cells.matrix.GetLength(0); i++) { 
            bool isLeft = i % 2 == 0 ? true : false;
            int beginStep = isLeft ? 0 : level.cells.matrix[i].Length - 1;

            yield return new WaitForSeconds(MIN_TEMP_FILLNESS_TIME);

            while(true) {
                if (level.cells.matrix[i].Length == 0) {
                    break;
                }

                if (level.cells.matrix[i][beginStep].gem != null) { 
                    float randT = UnityEngine.Random.Range(0, BLOW_ALL_BLAST_SPEED);

                    yield return new WaitForSeconds(randT);

                    level.AddScore(score);
                    ShowScorePopupAtCell(level.cells.matrix[i][beginStep], score);
                }

                if (isLeft) { 
                    beginStep++;
                    if (beginStep >= level.cells.matrix[i].Length) {
                        break;
                    }
                } else {
                    beginStep--;
                    if (beginStep < 0) {
                        break;
                    }
                }
            } //one row
        }

        onEndShowScoreAction();
    }


    /// <summary>
    /// Ticks the timer bombs one turn after a turn-limited swap, unless the goal is already met.
    /// </summary>
    public void DecrementTimerBomb() {
        int timestamp = PFExtension.GetTimestamp();
        if( needDecrimentTimerBombs && !level.TestConditionComplete( timestamp ) ) {

            level.DecrementTimerBombsTurns( 1 );
            updateTimerBombs( level.TimerBombs );
        }
    }

    /// <summary>
    /// An expired timer bomb blows. Play then resumes and, if an additional-turn offer exists, its
    /// window is shown, with the clock stopped on time levels. Accepting restores the bombs and
    /// then either checks the score goal (when out of moves) or restarts the clock.
    /// </summary>
    private void TryBuyTimerBombBoost( int timeStamp, GemData gem ) {
        Debug.Log( "Buy timer boost" );

        BoostLibItem boost = null;
        
        Action TryBuyBoost = () => {
            AddInteractionLock( "TryBuyTimerBombBoost" );
            PlayDone();
        };
        
        Action TryCheckScoreGoal = () => {
            
            if( level.TestScoreGoalDone() ) {
                PlayDone();
            }
            else {
                TryBuyBoost();
            }
        };
        
        Action StartTimer = () => {
            if( !level.levelLib.restriction.isTurnType ) {
                level.StartTimer();
            }
        };
        
        Action done = () => {
            
            if( level.CheckOutOfMoves( timeStamp ) ) {
                restoreTimerBombs( TryCheckScoreGoal );
            }
            else {
                restoreTimerBombs( StartTimer );
            }
        };
        
        Action callback = () => {
            
            instance.Resume();
            boost = BoostLibrary.instance.items.Find( i => i.id == BoostLibrary.ID_ADDITIONAL_TURN_AFTER_LOSE_BOMB );
            
            if( boost == null ) {
                PlayDone();
            }
            else {
                WindowsManager.instance.ShowAdditionalMoves( LevelScene.levelData, boost, done );
                
                if( !level.levelLib.restriction.isTurnType ) {
                    level.StopTimer();
                }
            }
        };
        gemsLayer.BlowTimerBomb( callback, gem );
    }
    
    /// <summary>
    /// Resets the bombs in level data, shows their timers again, refreshes the countdowns and calls
    /// callback.
    /// </summary>
    public void restoreTimerBombs( Action callback = null ) {
        
        level.restoreTimerBombs();
        restoreTimerBombsAfterExplosion( level.TimerBombs );
        updateTimerBombs( level.TimerBombs );
        if( callback != null ) {
            callback();
        }
    }

    /// <summary>
    /// Sets off one remaining special gem, scanning rows top to bottom and cells left to right,
    /// past plain, guidable, garbage, bird, nut and bubble gems. The first such gem is taken at
    /// once, because targetGem is still null when the timestamp test first runs, and it is also
    /// recorded in the GemHitOnWin queue. A coin fires at a random neighbour; other gems are hit.
    /// When the scan finds none, canHitActionGems lets CheckGemHitOnWinQueue drain that queue.
    /// </summary>
    private bool TryProcessFinalEffects() {
        GemData targetGem = null;
        CellData targetCell = null;
        int xCell = 0;
        int yCell = 0;
        bool finish = false;

        foreach (CellData[] row in level.cells.matrix) {

            foreach (CellData cell in row)
            {

                if (!cell.enabled) {
                    continue;
                }

                GemData gem = cell.gem;
                if (gem == null) {
                    continue;
                }

                if (GemLibrary.instance.IsSimpleItem(gem.libItem) || gem.libItem.isGuidable ||
                    GemLibrary.instance.IsMovableGarbageItem(gem.libItem) ||
                    GemLibrary.instance.IsAntilineGarbageItem(gem.libItem) ||
                    GemLibrary.instance.IsBirdItem(gem.libItem) || 
                    GemLibrary.instance.IsNutItemState(gem.libItem) ||
                    GemLibrary.instance.IsBubbleItem(gem.libItem)) {

                    continue;
                } 
                if (targetGem == null || gem.lastTransformTimeStamp < targetGem.lastTransformTimeStamp) {
                    targetGem = gem;
                    targetCell = cell;

                    allqueue.AddSimple(QueueEnum.GemHitOnWin, new QueueData(targetCell, targetGem));
                    finish = true;
                    break;
                } 
                yCell++;
            }
            if (finish) {
                break;
            }
            xCell++;
        }

        // xCell reaches the row count only when no row broke out early.
        if (xCell >= level.cells.matrix.GetLength(0)) {
            canHitActionGems = true;
        }

        if (targetGem != null) {
            if (GemLibrary.instance.IsCoinItem(targetGem.libItem)) {
                ProcessCoinEffect(targetCell, GetRandomTargetCellForCoinEffect(targetCell));
            }
            else {
                HitGem(targetGem, targetCell, false);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// A random existing orthogonal neighbour of the coin.
    /// </summary>
    private CellData GetRandomTargetCellForCoinEffect(CellData coinCell) {
        List<CellData> cellCandidates = new List<CellData>();

        foreach(CellData cell in new CellData[] { coinCell.leftCell, coinCell.rightCell, coinCell.topCell, coinCell.bottomCell })
        {
            if (cell != null)
            {
                cellCandidates.Add(cell);
            }
        }

        return cellCandidates.PFGetRandomElement();
    }

    /// <summary>
    /// Turns leftover turns or seconds into line gems: ceil(left / coef) random simple fixed gems,
    /// transformed 0.2 s apart through the ProcessAction queue, each showing up to coef score
    /// popups. With 7 turns and coef 3, three gems show 3, 3 and 1 popups. The level counter is
    /// then set to zero.
    /// </summary>
    public bool ProcessWinningActionBonus() {
        int convertingCount = 0;
        int rowsCount = level.cells.rowCount;
        int colCount = level.cells.colCount;
        CellData[][] matrix = level.cells.matrix;

        List<CellData> availableCells = new List<CellData>();
        int plusTime = level.levelLib.restriction.isTurnType ? level.turnLeftCount : level.GetLeftTime(PFExtension.GetTimestamp());

        if (plusTime == 0) {
            return false;
        }

        int divideTime = 0;
        if (level.levelLib.restriction.isTurnType) {
            divideTime = Controls.instance.convertingTurnsToLineGemCoef;
        } else {
            divideTime = Controls.instance.convertingTimeToLineGemCoef;
        }

        convertingCount = Mathf.CeilToInt((float)plusTime / divideTime);
        if (convertingCount == 0) {
            level.SetCounterToZero();
            specialWin = false;
        }

        AddInteractionLock("ProcessWinningActionBonus");
        for (int r = 0; r < rowsCount; r++) {
            CellData[] row = matrix[r];
            for (int c = 0; c < colCount; c++) {
                CellData cell = row[c];
                if (!cell.enabled) { 
                    continue;
                }
                GemData gem = cell.gem;
                if (gem != null && gem.isFixed && GemLibrary.instance.IsSimpleItem(gem.libItem)) {
                    availableCells.Add(cell);
                }
            } //collecting all such gems
        }

        int gemCount = availableCells.Count;

        List<CellData> involvedCells = new List<CellData>();
        for (int i = 0; i < gemCount && i < convertingCount; ) {
            CellData cell = PFExtension.PFGetRandomElement(availableCells);
			if (cell.hasTornado)
			{
				availableCells.Remove(cell);
				gemCount--;
				continue;
			}
            if (involvedCells.IndexOf(cell) >= 0) {
                continue;
            }
            ++i;
            involvedCells.Add(cell);
        }

        float maxTransformDelay = 0.0f;
        int transformCounter = 1;

        Action OnTransformationDone = () => {
            foreach (CellData cell in involvedCells)
            {
                cell.lockCount--;
                CheckCellUnlock(cell);
            }
            RemoveInteractionLock("ProcessWinningActionBonus");
        };

        Action CheckEndTransformation = () => {
            if (transformCounter > 0) {
                return;
            }
            OnTransformationDone();
        };

        Action<CellData> MakeTransform = (cell) => {
            transformCounter--;
            TransformGem(cell.gem, GemLibrary.instance.lineItem, (Garmerel.Random.Range(0f, 1f) > 0.5f));
            CheckEndTransformation();
        };

        int rest = plusTime;
        foreach (CellData cell in involvedCells) {
            cell.lockCount++;
            transformCounter++;
            allqueue.AddSimple(QueueEnum.ProcessAction, new QueueData(maxTransformDelay, MakeTransform, cell, -1));
            AddAndShowWinningBonusScore(cell, Mathf.Min(rest, divideTime));
            rest -= divideTime;
            maxTransformDelay += 0.2f;
        }
        // Opens the ProcessAction queue. The start-at-1 guard is removed afterwards, so an empty
        // pick releases the lock at once.
        canBeginActionProcess = true;
        transformCounter--;
        CheckEndTransformation();
        level.SetCounterToZero();
        return true;
    }

    /// <summary>
    /// Schedules count popups of the turn or time score, 0.3 s apart. Nothing is scheduled when
    /// that score is zero or less.
    /// </summary>
    private void AddAndShowWinningBonusScore(CellData target, int count) {
        int scorePoints = level.levelLib.restriction.isTurnType ? Controls.instance.convertingTurnsToScore : Controls.instance.convertingTimeToScore;
        Action calcPoints = () => {
            level.AddScore(scorePoints);
            ShowScorePopupAtCell(target, scorePoints);
        };
        if (scorePoints <= 0) {
            return;
        }
        for (int i = 0; i < count; i++) {
            this.Invoke(i * WINNING_BONUS_POINTS_DELAY, calcPoints);
        }
    }


    /// <summary>
    /// Pause and Resume re-run the calm handler when the board is idle, so pausing stops the clock
    /// and resuming re-evaluates the board.
    /// </summary>
    public void Pause() {
        isPaused = true;
        if (interactionAllowed) {
            OnInteractionBecomeAllowed();
        }
    }

    /// <summary>
    /// Shuffles the gems. The level picks a new layout, the views whirl into the board centre on
    /// layer 1 and back out, and any matches the shuffle made are queued. Resume runs before the
    /// lock is released, so the release reaches the calm handler unpaused; the lock itself is taken
    /// by the caller. If the shuffle fails, play ends.
    /// </summary>
    public void ShuffleGems() {
        int centerX = Mathf.FloorToInt(level.cells.colCount * 0.5f) * CELL_WIDTH;
        int centerY = Mathf.FloorToInt(level.cells.rowCount * 0.5f) * CELL_HEIGHT;

        Action OnShuffleComplete = () => {
            gemsLayer.TransferGemsToLayer(0);
            BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();

            if (boosts != null) {
                boosts.SetEnabled(true);
            }
            CheckMatches();
            Resume();
            RemoveInteractionLock("ShuffleGems");
        };

        Action OnWhirlInComplete = () => {
            gemsLayer.WhirlOutShuffleGems(centerX, centerY, OnShuffleComplete);
        };

		Action<bool> OnShuffleReady = (success) =>
		{
            if (!success)
            {
                Resume();
                PlayDone();
                return;
            }
            
			gemsLayer.TransferGemsToLayer(1);
			gemsLayer.WhirlInShuffleGems(centerX, centerY, OnWhirlInComplete);
		};
			
        level.gems.StuporShuffle(OnShuffleReady);
    }

    private IEnumerator PlayDoneAwait(float t) {
        yield return new WaitForSeconds(t);
        PlayDone();
    }

    /// <summary>
    /// Ends play under a lock that is never released here; ResumeGame zeroes the count to continue.
    /// </summary>
    private void PlayDone() {
        Debug.Log("PlayDone");
        AddInteractionLock("PlayDone");
        OnPlayDoneCallback();

    }

    public void Resume() {
        isPaused = false;
        if (interactionAllowed) {
            OnInteractionBecomeAllowed();
        }
    }

    /// <summary>
    /// Queues every cell that currently matches for the next calm. Returns whether any match check
    /// is pending, including ones queued earlier.
    /// </summary>
    public bool CheckMatches() {
        foreach (CellData cell in level.cells.list) {
            if (cell.gem != null) {
                MatchType matchType = GetMatchType(cell);
                if (matchType != null) {
                    delayedMatchCheck.Add(cell);
                }
            }
        }
        return delayedMatchCheck.Count > 0;
    }

    /// <summary>
    /// Grows fog into the cell the level chose, destroying its gem; timer bombs go back for
    /// generation. Returns true when fog grew, which ends the calm pass.
    /// </summary>
    private bool CheckFogGrowth(CellData targetCell) {
        if (targetCell != null) {
            level.cells.needCreateNewFog = false;
            AddInteractionLock("CheckFogGrowth");
            targetCell.lockCount++;
            GemData gem = targetCell.gem;

            Action OnComplete = () => {
                if (gem != null) {
                    gemsLayer.SilentRemoveGem(gem);
                }
                targetCell.lockCount--;
                CheckCellUnlock(targetCell);
                RemoveInteractionLock("CheckFogGrowth");
            };
            if (gem != null) {
                level.gems.RemoveGem(gem);
                if (GemLibrary.instance.IsTimerBombItem(gem.libItem)) {
                    level.PushTimerBombForGeneration(gem);
                }
                gem.Cleanup();
                targetCell.gem = null;
            }
            targetCell.AddFog();
            cellsLayer.ShowFog(targetCell, OnComplete);

            return true;
        }
        return false;
    }

    #region Tornado
    /// <summary>
    /// Refreshes the counters shown on tornados, on tornado levels only.
    /// </summary>
    private void UpdateAllTornadoCounterText() {
        if (level.cells.tornadoModeLevel) {
            foreach (TornadoController it in tornadoList) {
                it.UpdateCounterText();
            }
        }
    }

    /// <summary>
    /// Advances each tornado's counters after a successful swap.
    /// </summary>
    private void UpdateTornadoCounters() {
        if (level.cells.tornadoModeLevel) {
            foreach (TornadoController it in tornadoList) {
                it.UpdateCounters();
            }
        }
    }

    /// <summary>
    /// Runs once per turn: every tornado acts, and if any of them could act, one interaction lock
    /// is taken for all of them.
    /// </summary>
    private bool RotateTornados() {
        bool bResult = false;
        if (bCanMakeTornado) {
            bCanMakeTornado = false;
            foreach (TornadoController it in tornadoList) {
                if (!bResult && it.CanMakeAction()) {
                    bResult = true;

                    AddInteractionLock("unknown");
                    KillSelection();
                }

                it.DoTornadoAction();
            }
        }
        return bResult;
    }

    int rotatedTornadoCount = 0;
    /// <summary>
    /// Releases that lock once the callback has been called as many times as there are controllers.
    /// </summary>
    private void OnTornadoRotationDone() {
        if (++rotatedTornadoCount == tornadoList.Count) {
            rotatedTornadoCount = 0;
            UpdateAllTornadoCounterText();
            RemoveInteractionLock("unknown");
        }
    }

    /// <summary>
    /// One controller per tornado cell, in list order; UpdateTornadoCenterCells relies on that
    /// order.
    /// </summary>
    public void SetupTornadoControllers() {
        tornadoList.Clear();
        foreach (CellData cell in level.cells.tornadoCellList) {
            tornadoList.Add(new TornadoController(cell, OnTornadoRotationDone));
        }
    }

    public void UpdateTornadoCenterCells() {
        for (int i = 0; i < level.cells.tornadoCellList.Count; i++) { 
            tornadoList[i].SetCenterCell(level.cells.tornadoCellList[i]);
        }
    }
    #endregion
    #region Timer
    void ClearTimerCheck() {
    }

    /// <summary>
    /// Time levels only. Re-invokes itself after the seconds left, for example 45 s. At zero it
    /// stops the clock and, if the board is idle, lets the calm handler settle the level.
    /// </summary>
    void CheckTimer() {
        if (level.levelLib.restriction.isTurnType) {
            return;
        }

        ClearTimerCheck();
        
        int timestamp = PFExtension.GetTimestamp();
        int leftTime = level.GetLeftTime(timestamp);
        if (leftTime > 0) {
            Invoke("CheckTimer", leftTime);
        } else {
            level.StopTimer();
            if (interactionAllowed)
            {
                OnInteractionBecomeAllowed();
            }
        }

    }
    #endregion
    void OnDestroy() {
        ClearTimerCheck();
    }
    #region Boosts
    /// <summary>
    /// The armed boost, or null. OnPressDown routes presses to it.
    /// </summary>
    public BoostItemController ActiveBoost { get; set; } 

    /// <summary>
    /// A boost button click arms the boost and shows its stick.
    /// </summary>
    public void OnBoostClick(BoostItemController boostItem) {
        AfterStartBoostActivated(boostItem);
        boostItem.BoostStick.TryShow();
    }

    /// <summary>
    /// Ignored while effects run, and clicking the armed boost disarms it. Targeted boosts wait for
    /// a press in OnPressDown; vortex, extra turns, fire drops and nut cracker run at once.
    /// </summary>
    private void AfterStartBoostActivated(BoostItemController boostItem) {
        if (!interactionAllowed) {
            return;
        }
        if (movingGemLock) {
            return;
        }
        if (ActiveBoost == boostItem) {
            ActiveBoost = null;
            return;
        }

        KillSelection();
        ActiveBoost = boostItem;
        level.useBoost = true;

        if (boostItem.boostData.isGhostFire) {
            if (onGhostFireChooseCell != null) {
                onGhostFireChooseCell();
            }
        } else if (boostItem.boostData.isMovingGems) {

        } else if (boostItem.boostData.isLineTransformer) {

        } else if (boostItem.boostData.isMysticalVortex) {
            BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
            boosts.SetEnabled(false);
            ProcessBoostMysticalVortex();
        } else if (boostItem.boostData.isAddTurnBoost) {
            ProcessBoostAddTurns();
        } else if (boostItem.boostData.isMagicCross) {
			
		} else if (boostItem.boostData.isFireDrops) {
			BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
			boosts.SetEnabled(false);
            ProcessBoostFireDrops();
        } else if (boostItem.boostData.isNutCracker) {
            BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
            boosts.SetEnabled(false);
            ProcessNutCrackerBoost();
        }
    }

    /// <summary>
    /// Blocks a second vortex or fire drops for 0.1 s or 0.3 s after one starts.
    /// </summary>
    public static bool isOnActiveBoost = false;

    /// <summary>
    /// Spends the boost, applies its effectCounter to the level restriction, and saves a snapshot.
    /// </summary>
    private void ProcessBoostAddTurns() {
        UserData.instance.DecrementBoost(ActiveBoost.boostData.id);
        LogTable.AddTransactionSpend(level.levelLib.id, ActiveBoost.boostData.id);
        level.ApplyRestrictionBoost(ActiveBoost.boostData, ActiveBoost.boostData.effectCounter);
        ActiveBoost = null;
        SaveLevelState();
        BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
        boosts.UnactiveAll();
    }

    /// <summary>
    /// Vortex: spends the boost and shuffles. The ShuffleGems lock taken here is released by
    /// ShuffleGems.
    /// </summary>
    private void ProcessBoostMysticalVortex() {
        Action OnProcessDone = () => {
            isOnActiveBoost = false;
        };
        if (!isOnActiveBoost) {
			UserData.instance.DecrementBoost(ActiveBoost.boostData.id);
 			LogTable.AddTransactionSpend(level.levelLib.id, ActiveBoost.boostData.id);
            isOnActiveBoost = true;
            AddInteractionLock("ShuffleGems");
            ShuffleGems();
            this.Invoke(0.1f, OnProcessDone);
            ActiveBoost = null;
        }
        BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
        boosts.UnactiveAll();
    }

    /// <summary>
    /// Fire drops: spends the boost and launches two drops, each of which hits one random cell.
    /// </summary>
    private void ProcessBoostFireDrops() {
		BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
        Action OnProcessDone = () => {
            isOnActiveBoost = false;
        };
        if (!isOnActiveBoost) {
			UserData.instance.DecrementBoost(ActiveBoost.boostData.id);
 			LogTable.AddTransactionSpend(level.levelLib.id, ActiveBoost.boostData.id);
            isOnActiveBoost = true;
            ActiveFireDrops();
            this.Invoke(0.3f, OnProcessDone);
            ActiveBoost = null;
        }
        boosts.UnactiveAll();
    }

	Transform fireDrops0;
	TweenPosition tween0;

	Transform fireDrops1;
	TweenPosition tween1;

    /// <summary>
    /// Picks two distinct random cells that hold a gem, are not a mechanics body and are not a bare
    /// coin, retrying until one is found; width / 70 is the column count because CELL_WIDTH is 70.
    /// Each drop flies in at -20 degrees from 400 units away in 0.3 s. On arrival it flags its
    /// special Boost entry, so CheckSpecialQueue runs DropsBoom0 or DropsBoom1.
    /// </summary>
    private void ActiveFireDrops() {
        cellData[0] = null;
        cellData[1] = null;

        for (int i = 0; i < 2; i++) {
            while (true) {
                int c = Garmerel.Random.Range(0, width / 70);
                int r = Garmerel.Random.Range(0, height / 70);

                if (cellData[0] != null && r == cellData[0].row && c == cellData[0].col) {
                    continue;
                }

                foreach (CellData key in cellsLayer.cellViews.Keys) {
                    if (key.gem == null) {
                        continue;
                    }
                    if (key.isMechanicsBody) {
                        continue;
                    }
                    if (key.gem.libItem.id == GemLibrary.ID_COIN && 
                        !key.hasFetter && key.shell == null && 
                        key.shellColor == null) {

                        continue;
                    }
                    if (key.col == c && key.row == r) {
                        cellData[i] = key;
                        break;
                    }
                }

                if (cellData[i] != null) {
                    break;
                }
            }
        }

		fireDrops0 = Instantiate(ContentHelper.instance.specialEffect.boostFireDrops) as Transform;
        fireDrops0.name = "Fire Drops 1";
		fireDrops0.parent = transform;
		int targetX = cellData[0].col * CELL_WIDTH;
		int targetY = cellData[0].row * CELL_HEIGHT;
		fireDrops0.localScale = new Vector3(RADIUS_DISPERSION, RADIUS_DISPERSION, 1f);

		QueueData obj = new QueueData(0, null, -1, "DropsBoom0");
		allqueue.AddSpecial (QueueEnum.Boost, obj);

        tween0 = fireDrops0.GetComponent<TweenPosition>();
		EventDelegate.Add (tween0.onFinished, delegate {
            obj.OtherParam = 1;
        });
		tween0.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        tween0.style = UITweener.Style.Once;
        tween0.gameObject.transform.eulerAngles = new Vector3(0, 0, -20);
        tween0.to = new Vector3(targetX, -targetY, -9f);
        // With the -20 degree tilt, sin is about -0.342, so the drop starts 136.8 units to the
        // right of its target.
        tween0.from = new Vector3(tween0.to.x - (float)System.Math.Sin(Mathf.Deg2Rad * tween0.gameObject.transform.eulerAngles.z) * 400f,
                                (float)System.Math.Cos(Mathf.Deg2Rad * tween0.gameObject.transform.eulerAngles.z) * 400f - tween0.to.y,
                                -9f);
        tween0.duration = WINNING_BONUS_POINTS_DELAY;
        tween0.PlayForward();

		Action SecondDrop = () => {
			fireDrops1 = Instantiate(ContentHelper.instance.specialEffect.boostFireDrops) as Transform;            
            fireDrops1.name = "Fire Drops 2";
			fireDrops1.parent = transform;
			int targetX1 = cellData[1].col * CELL_WIDTH;
			int targetY1 = cellData[1].row * CELL_HEIGHT;
			fireDrops1.localScale = new Vector3(RADIUS_DISPERSION, RADIUS_DISPERSION, 1f);

			var obj1 = new QueueData(0, null, -1, "DropsBoom1");
			allqueue.AddSpecial (QueueEnum.Boost, obj1);
            tween1 = fireDrops1.GetComponent<TweenPosition>();
			EventDelegate.Add (tween1.onFinished, delegate {
                obj1.OtherParam = 1;
            });
			tween1.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
            tween1.style = UITweener.Style.Once;
            tween1.gameObject.transform.eulerAngles = new Vector3(0, 0, -20);
            tween1.to = new Vector3(targetX1, -targetY1, -9f);
            tween1.from = new Vector3(tween1.to.x - (float)System.Math.Sin(Mathf.Deg2Rad * tween1.gameObject.transform.eulerAngles.z) * 400f,
                                    (float)System.Math.Cos(Mathf.Deg2Rad * tween1.gameObject.transform.eulerAngles.z) * 400f - tween1.to.y,
                                    -9f);
            tween1.duration = WINNING_BONUS_POINTS_DELAY;
            tween1.PlayForward();
		};
		// The second drop starts Range(0, 40) / 100 s later; a draw of 25 gives 0.25 s.
		this.Invoke (Garmerel.Random.Range(0, 40) / RADIUS_DISPERSION, SecondDrop);
    }

    /// <summary>
    /// First drop's landing: snaps to the target, plays the boom, and 0.2 s later hits the cell, or
    /// an ivy leg if the gem cannot be hit; the effect is removed 0.4 s after that. Simple Boost
    /// entries wait while any Boost special entry is pending, so these timers start only once both
    /// drops have landed.
    /// </summary>
    private void DropsBoom0() {
       
		Action OnFireDropsAnimDone = () => {
			if (fireDrops0 != null) {
				Destroy(fireDrops0.gameObject);
				fireDrops0 = null;
			}
		};
		Action callback = () => {
            if (cellData[0].gem != null && !cellData[0].gem.libItem.isGuidable && !cellData[0].isUntouchable) {
				CheckNeedHitCell(cellData[0], false);
			}
            else if (cellData[0].mechanics != null) {
                BlowIvyLeg(cellData[0]);
            }
			allqueue.AddSimple(QueueEnum.Boost,new QueueData(0.4f, OnFireDropsAnimDone));
		};
		fireDrops0.localPosition = new Vector3(tween0.to.x, tween0.to.y, -9f);
		fireDrops0.GetComponent<Animator>().SetBool("isBoom", true);
		allqueue.AddSimple(QueueEnum.Boost, new QueueData(0.2f, callback));
    }

	/// <summary>
	/// Second drop's landing, as in DropsBoom0; it also re-enables the boost panel when done.
	/// </summary>
	private void DropsBoom1() {
		Action OnFireDropsAnimDone = () => {
			if (fireDrops1 != null) {
				Destroy(fireDrops1.gameObject);
				fireDrops1 = null;
			}

			BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
			boosts.SetEnabled(true);
		};
		Action callback = () => {
            if (cellData[1].gem != null && !cellData[1].gem.libItem.isGuidable && !cellData[1].isUntouchable) {
				CheckNeedHitCell(cellData[1], false);
			}
            else if (cellData[1].mechanics != null) {
                BlowIvyLeg(cellData[1]);
            }
			allqueue.AddSimple(QueueEnum.Boost, new QueueData(0.4f, OnFireDropsAnimDone));
		};
		fireDrops1.localPosition = new Vector3(tween1.to.x, tween1.to.y, -9f);
		fireDrops1.GetComponent<Animator>().SetBool("isBoom", true);
		allqueue.AddSimple(QueueEnum.Boost, new QueueData(0.2f, callback));
	}

    /// <summary>
    /// Cancel-turn boost. It needs at least two snapshots; with fewer, an alert pauses play.
    /// Otherwise it spends the boost and restores the previous snapshot under a lock.
    /// </summary>
    private void ProcessBoostCancelTurn() {
        Debug.Log("ProcessBoostCancelTurn");

        BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
        boosts.UnactiveAll();

        if (saveList.Count < 2) {
            ActiveBoost = null;
            Pause();
            WindowsManager.instance.ShowAlert("Title", LocaleManager.instance.GetItem("alert-no-moves-to-cancel"), false, () => {
                Resume();
            });
            return;
        }

        AddInteractionLock("ProcessBoostCancelTurn");
        UserData.instance.DecrementBoost(ActiveBoost.boostData.id);
 		LogTable.AddTransactionSpend(level.levelLib.id, ActiveBoost.boostData.id);

        Action OnFadeInComplete = () => {
            ActiveBoost = null;
            needSave = true;
            if (bubblesManager != null) {
                bubblesManager.isMatchCheckNeeded = false;
            }
            RemoveInteractionLock("ProcessBoostCancelTurn");
        };

        Action StartFadeIn = () => {
            OnFadeInComplete();
        };

        Action tryRewindTurnBack = () => {
            TryRewindTurnBack(StartFadeIn);
        };


        if (saveList.Count < 2) {
            ActiveBoost = null;
            return;
        }
        tryRewindTurnBack();
    }

    /// <summary>
    /// Drops the newest snapshot, which is the current state, then restores the one before it and
    /// removes that too. needSave then saves the restored state again at the next calm, so the
    /// stack stays in step.
    /// </summary>
    private void TryRewindTurnBack(Action callback) {
        Action OnRestore = () => {
            cellsLayer.Load(level.cells);
            gemsLayer.LoadFromSave(level);
            LoadColorRunnersForChameleons();
            UpdateTornadoCenterCells();

            callback();
        };

        ClearForRestore();
        saveList.RemoveAt(saveList.Count - 1);
        LevelDataSaver save = saveList[saveList.Count - 1];
        saveList.RemoveAt(saveList.Count - 1);
        level.RestoreFromSave(save, OnRestore);
    }

    /// <summary>
    /// Clears views, the move hint and the selection before a restore.
    /// </summary>
    private void ClearForRestore() {
        cellsLayer.Clear();
        gemsLayer.Clear();
        ClearTurnHint();
        ClearTimerCheck();
        KillSelection();
    }

    #endregion
    #region Clear
    /// <summary>
    /// Resets panel and level state when the level is left or reloaded.
    /// </summary>
    public void Clear() {
        saveList.Clear();
        delayedMatchCheck.Clear();
        isPrimaryPlayLoop = true;
        finalEffectPopupDone = false;
        needDecrimentTimerBombs = false;
        ClearTurnHint();
        ClearTimerCheck();
        needSave = false;
        KillSelection();
        gemsLayer.Clear();
        cellsLayer.Clear();
        level.Clear();
    }
    #endregion
    #region Turn Hint
    List<GemData> hintGemsArray = new List<GemData>();

    /// <summary>
    /// Highlights one available move and re-arms the hint timer.
    /// </summary>
    private void ShowAvailableTurn() {
        hintGemsArray = level.gems.GetRandomTurnVariant();
        if (hintGemsArray != null) {
            foreach (GemData gem in hintGemsArray) {
                gemsLayer.ShowHint(gem);
            }
            TryStartHintTimer();
        }
    }

    /// <summary>
    /// Shows the move hint after hintDelayTime seconds of idle play; each AddInteractionLock
    /// cancels it.
    /// </summary>
    private void TryStartHintTimer() {
        Invoke("ShowAvailableTurn", hintDelayTime);
    }

    private void ClearTurnHint() {
        CancelInvoke("ShowAvailableTurn");
    }
    #endregion

    /// <summary>
    /// Continues after PlayDone: clears every lock directly, restarts the timer checks and
    /// re-enables the boosts.
    /// </summary>
    public void ResumeGame() {
        LevelScene.playDone = false;
        interactionLockCount = 0;
        CheckTimer();

        BoostsPanelController boosts = FindObjectOfType<BoostsPanelController>();
        if (boosts != null) {
            boosts.SetEnabled(true);
        }
    }

    /// <summary>
    /// Reloads the level with the given start boosts, or with those of the current run.
    /// </summary>
    public void Replay(List<int> startBoost)
    {
        if (startBoost == null)
        {
            startBoost = LevelScene.startBoosts;
        }
        SceneManager.instance.ShowLevel(level.levelLib, startBoost);
    }

    /// <summary>
    /// Clears an ivy leg from the cell, queues a match check and lets the cell settle.
    /// </summary>
    private void BlowIvyLeg(CellData cell) { 
		(cell.mechanics as IvyMechanics).CleanCell(cell);
        delayedMatchCheck.Add(cell);
        CheckCellUnlock(cell);
    }

    public void BlowMechanicsBody(CellData cell) {
        CheckCellUnlock(cell);
    }

    /// <summary>
    /// Hits every other unlocked nut on the board, whatever its color, with a blast from mainCell.
    /// Blasts go out in ring order around the board centre, 0.015 s apart on the Nuts queue, and
    /// all locks are released when the last one lands.
    /// </summary>
    private void ProcessBlowAllSameColoredNuts(CellData mainCell) {
        AddInteractionLock("processBlowAllNutsEffect");
        mainCell.lockCount++;

        int rowCount = level.cells.rowCount;
        int colCount = level.cells.colCount;
        CellData[][] matrix = level.cells.matrix;

        List<CellData> involvedCells = new List<CellData>();

        foreach (CellData cell in instance.cellsLayer.cellViews.Keys) {
            if (cell.gem != null && cell.gem.IsNut && cell.lockCount == 0 && cell != mainCell) {
                involvedCells.Add(cell);
                cell.lockCount++;
            }
        }

        int colCentr = Mathf.FloorToInt(level.cells.colCount * 0.5f);
        int rowCentr = Mathf.FloorToInt(level.cells.rowCount * 0.5f);

        Func<CellData, int> Dist = (cell) => {
            float dx = cell.col - colCentr;
            float dy = cell.row - rowCentr;
            return (int)(Mathf.Sqrt(dx * dx + dy * dy) * 10);
        };

        Func<CellData, int> Angle = (cell) => {
            float dx = cell.col - colCentr;
            float dy = cell.row - rowCentr;
            return (int)(Mathf.Atan2(dy, dx) * 1000);
        };

        involvedCells.Sort((cell1, cell2) => {
            int dDist = Dist(cell1) - Dist(cell2); 
            if (dDist < -5 || dDist > 5) {
                return dDist;
            }
            int dAngle = Angle(cell1) - Angle(cell2); 
            return dAngle;
        });

        // No guard is needed here, because ColorBoom counts every blast before the queue fires any
        // of them.
        int blastCount = 0;

        Action OnHitsDone = () => {
            mainCell.lockCount--;
            CheckCellUnlock(mainCell);
            foreach (CellData cell in involvedCells)
            {
                cell.lockCount--;
                CheckCellUnlock(cell);
            }
            RemoveInteractionLock("ProcessBlowAllNutsEffect");
        };

        Action<CellData> OnNutBlastDone = (cellAfterBlast) => {
            CellData targetCell = cellAfterBlast;
            --blastCount;

            // Birds, timer bombs, coins, mice, guidable gems, nuts and bubbles keep their own hit
            // behaviour; all other gems are hit as simple ones.
            bool hitGemAsSimple = targetCell.gem != null ? !GemLibrary.instance.IsBirdItem(targetCell.gem.libItem) : true;
            hitGemAsSimple = hitGemAsSimple && (targetCell.gem == null || !GemLibrary.instance.IsTimerBombItem(targetCell.gem.libItem));
            hitGemAsSimple = hitGemAsSimple && (targetCell.gem == null || !GemLibrary.instance.IsCoinItem(targetCell.gem.libItem));
            hitGemAsSimple = hitGemAsSimple && (targetCell.gem == null || !GemLibrary.instance.IsMouseItem(targetCell.gem.libItem));
            hitGemAsSimple = hitGemAsSimple && (targetCell.gem == null || !GemLibrary.instance.guidableGemList.Contains(targetCell.gem.libItem.id));
            hitGemAsSimple = hitGemAsSimple && (targetCell.gem == null || !GemLibrary.instance.IsNutItemState1(targetCell.gem.libItem));
            hitGemAsSimple = hitGemAsSimple && (targetCell.gem == null || !GemLibrary.instance.IsNutItemState2(targetCell.gem.libItem));
            hitGemAsSimple = hitGemAsSimple && (targetCell.gem == null || !GemLibrary.instance.IsBubbleItem(targetCell.gem.libItem));
            
            CheckNeedHitCell(targetCell, false, colorBombHitScoreCoef, hitGemAsSimple);
            if (blastCount <= 0) {
                OnHitsDone();
            }
        };

        Action<CellData> MakeBlast = (cell) => { 
            gemsLayer.ShowColorBombBlast(mainCell, cell, OnNutBlastDone, true, false);
            AudioManager.instance.Play("fireball");
        };

        Action ColorBoom = () => {
            for (int i = 0; i < involvedCells.Count; i++) {
                ++blastCount;
                CellData cell = involvedCells[i];
                float blastMoment = i * 0.015f;
                allqueue.AddSimple(QueueEnum.Nuts, new QueueData(blastMoment, MakeBlast, cell, -1));
            }
        };

        if (involvedCells.Count == 0) {
            OnHitsDone();
        } else {
            ColorBoom();
        }
    }

    public void TransformGemToBubble(GemData gem)
    {
        TransformGem(gem, GemLibrary.instance.bubbleItem);
    }

    private void HitBubbleGem(GemData gem, bool isMatchHit)
    {
        if(gem.bubbleController != null)
        {
            gem.bubbleController.Hit(isMatchHit);
        }
    }

    /// <summary>
    /// Nut line: hits its row, its column, or both when isFull is set, with each arm ending after
    /// antiline garbage. Unlike HitLineGem, tornado cells are included. The other cells are hit at
    /// 0.08 s per step plus 0.215 s, and the release comes at the last hit time. With isFull,
    /// mainCell is listed twice, so it is locked and released twice.
    /// </summary>
    private void ProcessBlowNutsLine(CellData mainCell, bool isVertical, bool isFull = false, bool fromCell = false, int blowScoreCoef = 0) {
        Debug.Log("fdsfsdfsdfdsfwefe");
        AddInteractionLock("ProcessBlowNutLine");

        int rowCount = level.cells.rowCount;
        int colCount = level.cells.colCount;
        Array matrix = level.cells.matrix;

        List<CellData> involvedCells = new List<CellData>();

        if (isVertical || isFull) {
            CellData cell = mainCell;
            while (cell != null) {
                if (cell.enabled) {
                    involvedCells.Add(cell);
                }
                if (cell.hasAntilineGarbageGem) {
                    break;
                }
                cell = cell.bottomCell;
            }
            cell = mainCell.topCell;
            while (cell != null) {
                if (cell.enabled) {
                    involvedCells.Add(cell);
                }
                if (cell.hasAntilineGarbageGem) {
                    break;
                }
                cell = cell.topCell;
            }
        } 
        if (!isVertical || isFull) {
            CellData cell = mainCell;
            while (cell != null) {
                if (cell.enabled) {
                    involvedCells.Add(cell);
                }
                if (cell.hasAntilineGarbageGem) {
                    break;
                }
                cell = cell.leftCell;
            }
            cell = mainCell.rightCell;
            while (cell != null) {
                if (cell.enabled) {
                    involvedCells.Add(cell);
                }
                if (cell.hasAntilineGarbageGem) {
                    break;
                }
                cell = cell.rightCell;
            }
        }

        foreach (CellData cell in involvedCells) {
            cell.lockCount++;
        }

        float maxHitDelay = 0.0f;
        float hitDelay = 0.0f;

        involvedCells.Sort((a, b) => {
            int xDist = System.Math.Abs(a.row - mainCell.row) + System.Math.Abs(a.col - mainCell.col);
            int yDist = System.Math.Abs(b.row - mainCell.row) + System.Math.Abs(b.col - mainCell.col);
            return xDist - yDist;
        });

        foreach (CellData cell in involvedCells) {
            if (cell == mainCell) {
                continue;
            }
            int distance = Mathf.Abs(cell.row - mainCell.row) + Mathf.Abs(cell.col - mainCell.col);
            hitDelay = LINE_HIT_WAVE_SPEED * distance + 0.5f * 0.43f;
            if (hitDelay > maxHitDelay) {
                maxHitDelay = hitDelay;
            }
            allqueue.AddSimple(QueueEnum.Nuts, new QueueData(hitDelay, cell, lineHitScoreCoef, "CheckNeedHitCell"));
        }
        if (isFull) {
            gemsLayer.BlowLine(mainCell, true);
            gemsLayer.BlowLine(mainCell, false);
        } else {
            gemsLayer.BlowLine(mainCell, isVertical);
        }

        Action OnBlowAnimDone = () => {
            foreach (CellData cell in involvedCells)
            {
                cell.lockCount--;
                CheckCellUnlock(cell);
            }
            RemoveInteractionLock("ProcessBlowNutLine OnBlowAnimDone");
        };

        allqueue.AddSimple(QueueEnum.Nuts, new QueueData(maxHitDelay, OnBlowAnimDone));
    }

    public Vector3 GetCellViewGlobalPosition(CellData cellData) {
        return cellsLayer.cellViews[cellData].transform.position;
    }

    /// <summary>
    /// Nut hit. The nut goes to its second state. A matched nut with no other nut to crash into
    /// registers a combo for its match shape. It then either blows in place, flies out or is
    /// removed. After a delay the cell unlocks, a match check is queued and pending nut combos run.
    /// </summary>
    private void HitNutGem(GemData gem, CellData cell, bool fromCell = false) { 
        AddInteractionLock("_hitNutGem");
        cell.lockCount++;

        NutGemData nutGem = gem as NutGemData;

        TransformGem(gem, null, nutGem.isVertical); //from state1 to state2

        bool isReadyToFlyOut = NutManager.Instance.IsReadyToFlyOut(nutGem);
        bool isNoOtherNutsToCrashWith = nutGem.TargetToBlowCell == null;

        NutGemViewState.timeBeforeBlowEffect = nutGem.MatchType != null ? 0.275f : 0.1f;

        if (isNoOtherNutsToCrashWith && nutGem.MatchType == MatchType.LINE_OF_FIVE) {
            NutManager.Instance.PushNutForComboBlastBoom(cell);
        }
        if (isNoOtherNutsToCrashWith) {
            if (nutGem.MatchType == MatchType.LINE_OF_FOUR_HOR || nutGem.MatchType == MatchType.LINE_OF_FOUR_VER) {
                NutManager.Instance.PushNutForComboBlastLine(cell, cell.gem.isVertical);
            }
        }
        if (isNoOtherNutsToCrashWith && nutGem.MatchType == MatchType.FIGURE_OF_FIVE) {
            NutManager.Instance.PushNutForComboBlastLine(cell, cell.gem.isVertical, true);
        }

        nutGem.MatchType = null;

        Action onFlyOutCallback = () => {
            RemoveInteractionLock("waitNutClear");
        };

        if (isNoOtherNutsToCrashWith && !isReadyToFlyOut) {
            GemView gemView = gemsLayer.gemViews[gem];
            if (gemView != null) {
                (gemView.State as NutGemViewState).Blow(null, null);
            }
        } else {
            if (isReadyToFlyOut && !isNoOtherNutsToCrashWith) {
                AddInteractionLock("waitNutClear");
                gemsLayer.NutFlyOutAndRemove(gem, onFlyOutCallback);
            } else {
                gemsLayer.BlowGem(gem);
            }
            cell.gem = null;
            cell.lastGemFallSpeed = 0.0f;
            level.RemoveNut(gem, isReadyToFlyOut && isNoOtherNutsToCrashWith, isNoOtherNutsToCrashWith);
        }

        if (!fromCell) {
            CheckNeedHitCell(cell, true);
        }

        // A matched nut with no crash target waits 0.275 + 0.75 = 1.025 s; an unmatched nut with a
        // crash target waits 0.275 + 0.1 + 0.75 = 1.125 s.
        float delayAfterNutHitStart = !isNoOtherNutsToCrashWith
            ? 0.275f + NutGemViewState.timeBeforeBlowEffect + 0.75f
            : NutGemViewState.timeBeforeBlowEffect + 0.75f;

        Action onWaitBeforeComboCast = () => {

            if (onHitCellComplete != null) {
                onHitCellComplete(cell);
            }
            cell.lockCount--;
            CheckCellUnlock(cell);
            delayedMatchCheck.Add(cell);
			TryProcessNutsCombos(cell);
            RemoveInteractionLock("_hitNutGem");
        };

        allqueue.AddSimple(QueueEnum.Nuts, new QueueData(delayAfterNutHitStart, onWaitBeforeComboCast));
    }

    /// <summary>
    /// Runs at most one pending nut boom and one pending line combo per call.
    /// </summary>
    private void TryProcessNutsCombos(CellData cell) {
        CellData comboBoomCell = NutManager.Instance.ComboBoomBlastCellPop();
        if (comboBoomCell != null) {
            ProcessBlowAllSameColoredNuts(comboBoomCell);
        }

        LineCombo linecombo = NutManager.Instance.ComboLineBlastCellPop();
        if (linecombo != null) {
            ProcessBlowNutsLine(linecombo.cell, linecombo.isVertical, linecombo.isFull);
        }
    }

    /// <summary>
    /// Panel points in local space, where the centre of cell (0,0) is the origin. On a 9 by 9 board
    /// the centre is (280, -280), the centre of cell (4,4).
    /// </summary>
    public Vector3 GetPlayPanelLocalCenter() {
        return new Vector3(width * 0.5f - CELL_WIDTH / 2, -(height * 0.5f - CELL_HEIGHT / 2), 0.0f);
    }

    public Vector3 GetPlayPanelLocalTopCenter() {
        return new Vector3(width * 0.5f - CELL_WIDTH / 2, 0, 0.0f);
    }

    public Vector3 GetPlayPanelLocalTopLeftCorner() {
        return Vector3.zero;
    }

    public Vector3 GetPlayPanelLocalTopRightCorner() {
        return new Vector3(width - CELL_WIDTH, 0, 0.0f);
    }

    public Vector3 GetPlayPanelLocalBottomCenter() {
        return new Vector3(width * 0.5f - CELL_WIDTH / 2, -height + CELL_HEIGHT, 0.0f);
    }

    public Vector3 GetPlayPanelGlobalCenter() {
        return transform.TransformPoint(GetPlayPanelLocalCenter());
    }

    public Vector3 GetPlayPanelGlobalTopCenter() {
        return transform.TransformPoint(GetPlayPanelLocalTopCenter());
    }

    public Vector3 GetPlayPanelGlobalBottomCenter() {
        return transform.TransformPoint(GetPlayPanelLocalBottomCenter());
    }

    public Vector3 GetPlayPanelGlobalTopRightCorner() {
        return transform.TransformPoint(GetPlayPanelLocalTopRightCorner());
    }

    public Vector3 GetPlayPanelGlobalTopLeftCorner() {
        return transform.TransformPoint(GetPlayPanelLocalTopLeftCorner());
    }

    /// <summary>
    /// Recolors each chameleon cell and runs its color runner under one lock, which the first
    /// runner's finish callback releases; matches are then queued.
    /// </summary>
    private void DoChameleonAction()
    {
        if (level == null || level.cells == null || !level.cells.chameleonModeLevel)
        {
            return;
        }
        AddInteractionLock("unknown");

        for (int i = 0; i < level.cells.chameleonCellList.Count; i++)
        {
            ChangeCellColorToRandom(level.cells.chameleonCellList[i]);
            colorRunnersList[i].Run();
        }
        bNeedActivateChameleons = false;
        CheckMatches();
    }

    private void OnChameleonActionFinish()
    {
        RemoveInteractionLock("unknown");
    }

    private List<ColorRunner> colorRunnersList = new List<ColorRunner>();

    /// <summary>
    /// Runners are stored in chameleonCellList order, and only the first gets the finish callback.
    /// </summary>
    private void LoadColorRunnersForChameleons()
    {
        colorRunnersList.Clear();
        for (int i = 0; i < level.cells.chameleonCellList.Count; i++)
        {
            ColorRunner colorRunner = (ColorRunner)cellsLayer.cellViews[level.cells.chameleonCellList[i]].GetComponentInChildren(typeof(ColorRunner));
            if (i == 0)
            {
                colorRunner.AddFinishCallback(OnChameleonActionFinish);
            }
            colorRunnersList.Add(colorRunner);

        }
    }

    /// <summary>
    /// Gives the cell's gem a color different from its current one. Uncolored gems, birds,
    /// secondary bombs, timer bombs, crystal or sphere views and nuts are skipped.
    /// </summary>
    private void ChangeCellColorToRandom(CellData cell)
    {
        if (cell == null || cell.gem == null)
        {
            return;
        }

        var gem = cell.gem;
        if (!gem.libItem.isColored || GemLibrary.instance.IsBirdItem(gem.libItem)
            || GemLibrary.instance.IsSecondaryBombItem(gem.libItem)
            || GemLibrary.instance.IsTimerBombItem(gem.libItem)
            || gemsLayer.gemViews[gem].isCrystall || gemsLayer.gemViews[gem].isSphere || gem.IsNut)
        {
            return;
        }

        List<int> colors = new List<int>();
        foreach (var color in level.levelLib.colors)
        {
            if (color != cell.gem.color.id)
            {
                colors.Add(color);
            }
        }

        cell.gem.ChangeColor(ColorLibrary.instance.GetItem(colors.PFGetRandomElement()));
        gemsLayer.TransformColor(gem, cell.gem);
    }
    #region UI
    /// <summary>
    /// NGUI camera used to map boost button positions into the board's world.
    /// </summary>
    public UICamera nguiCamera;
    #endregion
}
