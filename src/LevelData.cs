/*
 * Holds the live state of one match-3 level: the goal conditions read from a LevelLibItem, queues
 * of special gems waiting to be dropped onto the board, the turn or time limit, score, goal
 * progress counters and the friend-invite lists. Load builds all of this, and GenerateNewGem then
 * draws from the queues by fixed priority whenever a cell needs a gem. The
 * Increase/Remove/Decrement methods update counters and raise the public delegate callbacks so
 * that UI listeners can redraw. CheckAllCondition and TestVictory combine the per-goal tests.
 * CreateSave and RestoreFromSave move this state to and from a LevelDataSaver, RestoreFromSave
 * needs Load to have run first, and Clear tears the level down.
 */
using UnityEngine;
using System.Collections.Generic;

using ZalmeNex;
using Garmerel;
using Garmerel.Native.Crossplatform;

public class LevelData {
    public LevelData() {
        cells = new CellListData();
        gems = new GemListData();
    }

    /// <summary>
    /// Each callback below is invoked after the matching value changes. Most call sites check for
    /// null first, but AddScore, ForcedAddTurns, SetCounterToZero and RestoreFromSave call
    /// OnAddScore or OnMoveCountChange directly, so those two need a subscriber before such calls.
    /// </summary>
    public delegate void OnAddScoreDelegate(int score);
    public OnAddScoreDelegate OnAddScore;

    public delegate void OnMoveCountChangeDelegate(int moveLeftCount);
    public OnMoveCountChangeDelegate OnMoveCountChange;

    public delegate void DropDownCountChangeDelegate();
    public DropDownCountChangeDelegate onDropDownCountChange;

    public delegate void GemCollectedCountChangeDelegate();
    public GemCollectedCountChangeDelegate onColorCollectedCountChange;

    public delegate void RavelCollectedCountChangeDelegate();
    public RavelCollectedCountChangeDelegate onRavelCollectedCountChange;

    public delegate void BirdCollectedChangeDelegate();
    public BirdCollectedChangeDelegate onBirdCollectedCountChange;

    public delegate void NutCollectedChangeDelegate(int count);
    public NutCollectedChangeDelegate onNutCollectedCountChange;

    public delegate void TimerBombCollectedChangeDelegate();
    public TimerBombCollectedChangeDelegate onTimerBombCollectedCountChange;

    public delegate void BurstBubblesCollectedChangeDelegate();
    public BurstBubblesCollectedChangeDelegate onBurstBubblesCollectedCountChange;

    public delegate void DestroyedColorBombsCollectedChangeDelegate();
    public DestroyedColorBombsCollectedChangeDelegate onDestroyedColorBombsCollectedCountChange;

    public delegate void DestroyedHPolosatCollectedChangeDelegate();
    public DestroyedHPolosatCollectedChangeDelegate onDestroyedHPolosatCollectedCountChange;

    public delegate void DestroyedVPolosatCollectedChangeDelegate();
    public DestroyedVPolosatCollectedChangeDelegate onDestroyedVPolosatCollectedCountChange;

    public delegate void DestroyedBombCollectedChangeDelegate();
    public DestroyedBombCollectedChangeDelegate onDestroyedBombCollectedCountChange;

    public delegate void CatchedPearlDelegate();
    public CatchedPearlDelegate onCatchedPearlDelegate;

    /// <summary>
    /// Queues of prepared special gems. GenerateNewGem pops from them, and the Push methods return
    /// gems to them. A null queue means the level does not use that kind of gem.
    /// </summary>
    private List<GemData> coinsToGenerate;
    private List<GemData> clewsToGenerate;
    /// <summary>
    /// Holds a single pending color bomb rather than a list. Null means none is pending.
    /// </summary>
    private GemData colorBombToGenerate;
    private List<GemData> runesToGenerate;
    private List<GemData> birdsToGenerate;
    private List<GemData> timerBombToGenerate;


    /// <summary>
    /// Seconds remaining as of the moment in timeLeftStamp. It is used only on time-limited levels.
    /// </summary>
    private int timeLeft;
    /// <summary>
    /// Timestamp at which the clock was last started. Zero is a sentinel meaning the clock is
    /// stopped, so elapsed time is then not subtracted from timeLeft.
    /// </summary>
    private int timeLeftStamp;

    /// <summary>
    /// Palette used instead of levelLib.colors after SetProhibitedColor. Null means the full level
    /// palette.
    /// </summary>
    private List<int> altColors;

    private bool restrictionIsBoosted;

    private int currentScore;

    /// <summary>
    /// Turns counted since the last rune was generated. A rune becomes due when this reaches
    /// nextRuneTurnsCount.
    /// </summary>
    private int runeAppearTurnsInterval;
    /// <summary>
    /// Randomly chosen gap, in counted turns, before the next rune may appear. It is re-rolled each
    /// time a rune is handed out.
    /// </summary>
    private int nextRuneTurnsCount;

    private int birdAppearTurnsInterval;
    private int nextBirdTurnsCount;

	private ShellLevelCondition shellCondition;
	private PearlLevelCondition _pearlCondition;
	private GuideLevelCondition guideCondition;
	private ColorLevelCondition colorCondition;
	private IvyMechanicsLevelCondition ivyCondition;
	public BirdLevelCondition birdCondition;
	private ColorBirdLevelCondition colorBirdCondition;
	private TimerBombLevelCondition timerBombCondition;
	private NutLevelCondition nutsCondition;
	private RavelLevelCondition _ravelCondition;
	private BubbleLevelCondition burstBubbleCondition;
	private ColorBombCondition _colorBombCondition;
	private HPolosatCondition _hPolosatCondition;
	private VPolosatCondition _vPolosatCondition;
	private BombCondition _bombCondition;

    /// <summary>
    /// Copies of the condition's per-id counts of what is still left to collect. They are
    /// decremented as pieces are collected, so the level library data stays untouched.
    /// </summary>
    private Dictionary<int, int> colorCountsToCollect;
    private Dictionary<int, int> runeCountsToCollect;
    public Dictionary<int, int> ColorBirdCountsToCollect;
    /// <summary>
    /// Remaining bird count for a plain BIRD condition. TryLoadBirdCondition adds one per queued
    /// bird, and only Clear zeroes it.
    /// </summary>
    private int birdCountToCollect;

    public bool helpAsked = false;
    public bool boostAsked = false;

	public MechanicsConditionData mouseMechanicsConditionData = new MechanicsConditionData();
	public MechanicsConditionData ivyMechanicsConditionData = new MechanicsConditionData();
	public GoodMechanicsConditionData goodMechanicsConditionData = new GoodMechanicsConditionData();
	public BadMechanicsConditionData badMechanicsConditionData = new BadMechanicsConditionData();

    private int nutCountToCollect;
    public int currentBurstBubbleCount;
    public int currentDestroyedColorBombCount;
    public int currentDestroyedHPolosatCount;
    public int currentDestroyedVPolosatCount;
    public int currentDestroyedBombCount;
    public int currentCatchedPearlCount;

    private int timerBombAppearTurnsInterval;
    private int timerBombsDestroyed;
    /// <summary>
    /// Timer bombs currently on the board with their fuse counters. They are created by
    /// PopTimerBombForGenerationByColor and leave through PushTimerBombForGeneration or
    /// onTimerBombTransformedOut.
    /// </summary>
    private List<GemData> timerBombs;
    private int nextTimerBombTurnsCount;

    public int turnsCount = 0;
    public bool useBoost = false;
    public bool useTurns = false;

    public List<BaseFriendData> notAppFriendsForInvite = new List<BaseFriendData>();
    public List<BaseFriendData> friendsForInvite = new List<BaseFriendData>();
    public BaseFriendData friendForInvite;

    public int currentRavelCount;

    public LevelLibItem levelLib { get; private set; }
    public CellListData cells { get; private set; }
    public GemListData gems { get; private set; }
    public int turnLeftCount { get; private set; }
    public int score { get; private set; }

    public bool hasClewStartBoost { get; private set; }
    public bool hasCoinStartBoost { get; private set; }
    public TutorialLevel tutorialLevel;

    /// <summary>
    /// True when at least one friend of either kind is left to invite.
    /// </summary>
    public bool HasFriendsForInvite
    {
        get
        {
            return notAppFriendsForInvite.Count > 0 || friendsForInvite.Count > 0;
        }
    }

    /// <summary>
    /// Adds to the ravel count with clamping, notifies listeners and then re-evaluates every goal
    /// through CheckAllCondition. The re-evaluation's result is discarded here.
    /// </summary>
    public void IncreaseCurrentRavelCount(int v = 1) {
        SilentlyIncreaseCurrentRavelCount(v);
        if(onRavelCollectedCountChange != null) {
            onRavelCollectedCountChange();
        }
        CheckAllCondition();
    }

    /// <summary>
    /// Re-sends the ravel notification and re-runs the goal check without changing the count. This
    /// is useful after the count was changed silently.
    /// </summary>
    public void UpdateCurrentRavelCount() {
        if(onRavelCollectedCountChange != null) {
            onRavelCollectedCountChange();
        }
        CheckAllCondition();
    }

    /// <summary>
    /// Clamps to the condition total. For example, with a total of 5 and a current count of 4,
    /// adding 3 gives 5. Without a ravel condition the total is 0, so the count always ends at 0.
    /// </summary>
    public void SilentlyIncreaseCurrentRavelCount(int v) {
        currentRavelCount += v;
        if(currentRavelCount > GetRavelTotalCount()) {
            currentRavelCount = GetRavelTotalCount();
        }
    }

    private PearlGenerator pearlGenerator = new PearlGenerator();

    /// <summary>
    /// Number of timer bombs the goal asks for, or 0 when the level has no timer bomb condition.
    /// </summary>
    public int TimerBombsToDestroy()
    {
        if (timerBombCondition != null)
        {
            return timerBombCondition.value;
        }

        return 0;
    }

    /// <summary>
    /// Resets score and generation timers, then builds level state in a fixed order. Start boosts
    /// come first, then cells, condition references and generation queues, then gems.Load receiving
    /// this object, then the turn or time limit. Load does not zero the collection counters or
    /// birdCountToCollect; Clear does, so a reused instance needs Clear between levels.
    /// </summary>
    public void Load(LevelLibItem level, List<int> startBoosts, bool needLoadPearlGenerator = true) {
       
        levelLib = level;

        AdditionalMovesWindowController.levelId = 0;

        score = 0;
        currentScore = 0;

        restrictionIsBoosted = false;

        // Each appearance gap starts from a random roll between 1 and the configured maximum, so
        // the first rune, bird and timer bomb do not arrive on a fixed turn.
        nextRuneTurnsCount = Garmerel.Random.Range(1, Controls.instance.runeAppearTurnsMaxInterval);
        runeAppearTurnsInterval = 0;

        nextBirdTurnsCount = Garmerel.Random.Range(1, Controls.instance.birdAppearTurnsMaxInterval);
        birdAppearTurnsInterval = 0;

        nextTimerBombTurnsCount = Garmerel.Random.Range(1, levelLib.timerBombMaxInterval);
        timerBombAppearTurnsInterval = 0;
        // A fresh list is made on every Load. PopTimerBombForGenerationByColor adds to it, so it
        // must exist before any gem is generated.
        timerBombs = new List<GemData>();

        // This runs before the board loads, so the coin queue already exists when generation
        // starts.
        LoadStartBoosts(startBoosts);

        cells.Load(level);
        LoadConditions();
        // By this point the condition references and special-gem queues are already built, so
        // gems.Load sees the full level setup.
        gems.Load(this);
        LoadRestrictions(startBoosts);
        LoadFrendsForInvite();

        // Callers may pass false to reuse the pearl generator's current state instead of reloading
        // it.
        if (needLoadPearlGenerator)
        {
            pearlGenerator.Load(this);
        }
    }

    /// <summary>
    /// Does nothing unless the network is available and settings are synchronized. Otherwise it
    /// hands the friend lists to UserData, appends them to the two invite lists, and fires
    /// onBoostCountChange when someone listens.
    /// </summary>
    public void LoadFrendsForInvite() {
        if(DeviceInfo.IsNetworkAvailable() && SettingsManager.IsSynchronized) {
            UserData.instance.InitializeViralityFriends(FriendsManager.nonAppFriendsList, FriendsManager.appFriendsList);

            if(SettingsManager.IsPlatform(PlatformFB.name)) {
                notAppFriendsForInvite.AddRange(FriendsManager.nonAppFriendsList);
                friendsForInvite.AddRange(FriendsManager.appFriendsList);
            } else {
                notAppFriendsForInvite.AddRange(FriendsManager.nonAppFriendsList);
                friendsForInvite.AddRange(FriendsManager.appFriendsList);
            }

            if(UserData.instance.onBoostCountChange != null) {
                UserData.instance.onBoostCountChange();
            }
        }
    }

    /// <summary>
    /// Prefers friends who do not have the app. It falls back to app friends only when that list is
    /// empty.
    /// </summary>
    public void TryLoadRandomFriendForInvite() {
        friendForInvite = notAppFriendsForInvite.Count > 0 ? notAppFriendsForInvite.GetRandomElement() : friendsForInvite.GetRandomElement();
    }

    /// <summary>
    /// Works on the static LevelScene.levelData instance, which need not be this object. The chosen
    /// friend is removed from both invite lists, and a life request is recorded with the friend's
    /// full name on the Facebook platform or the social id elsewhere.
    /// </summary>
    public void RemoveCurrentFriendForInvite() {
        LevelScene.levelData.notAppFriendsForInvite.Remove(LevelScene.levelData.friendForInvite);
        LevelScene.levelData.friendsForInvite.Remove(LevelScene.levelData.friendForInvite);
        UserData.instance.AddFriendsRequestLife(SettingsManager.IsPlatform(PlatformFB.name) ? LevelScene.levelData.friendForInvite.FirstName + " " + LevelScene.levelData.friendForInvite.LastName : LevelScene.levelData.friendForInvite.SocialId);
    }

    /// <summary>
    /// Only the magic wave boost affects level data here. It turns into queued coins.
    /// </summary>
    private void LoadStartBoosts(List<int> boosts) {
        if(boosts.IndexOf(BoostLibrary.ID_MAGIC_WAVE) >= 0) {
            LoadMagicWaveGeneration();
        }
    }

    /// <summary>
    /// Queues two coins and marks the coin start boost. GenerateNewGem releases them one at a time,
    /// and only while no coin is on the board.
    /// </summary>
    private void LoadMagicWaveGeneration() {
        hasCoinStartBoost = true;
        coinsToGenerate = new List<GemData>();
        for(int i = 0, cnt = 2; i < cnt; i++) {
            GemData gem = new GemData();
            gem.LoadCoin();
            coinsToGenerate.Add(gem);
        }
    }

    /// <summary>
    /// Prepares a single color bomb for PopColorBombForGeneration.
    /// </summary>
    private void LoadColorBombGeneration() {
        colorBombToGenerate = new GemData();
        colorBombToGenerate.LoadColorBomb();
    }

    /// <summary>
    /// Each TryLoad method stores the condition as its typed reference, or null when the level
    /// lacks it. CheckAllCondition later checks only the non-null ones. Color bird loading runs
    /// before bird loading, so if both exist, the bird loader replaces birdsToGenerate with its own
    /// list.
    /// </summary>
    private void LoadConditions() {
        TryLoadPearlCondition();
        TryLoadShellCondition();
        TryLoadGuideCondition();
        TryLoadColorCondition();
        TryLoadColorBirdCondition();
        TryLoadBirdCondition();
        TryLoadTimerBombCondition();
        TryLoadNuts();
        TryLoadRavelCondition();
        TryLoadBubbleCondition();
        TryLoadColorBombCondition();
        TryLoadHPolosatCondition();
        TryLoadVPolosatCondition();
        TryLoadBombCondition();
    }

    private void TryLoadShellCondition() {
        shellCondition = levelLib.FindCondition((int)ConditionTypes.SHELL) as ShellLevelCondition;
    }

    private void TryLoadPearlCondition() {
        _pearlCondition = levelLib.FindCondition((int)ConditionTypes.PEARL) as PearlLevelCondition;
    }

    private void TryLoadRavelCondition() {
        _ravelCondition = levelLib.FindCondition((int)ConditionTypes.RAVEL_WALL) as RavelLevelCondition;
    }

    private void TryLoadBubbleCondition() {
        burstBubbleCondition = levelLib.FindCondition((int)ConditionTypes.BUBBLE) as BubbleLevelCondition;
    }

    private void TryLoadColorBombCondition() {
        _colorBombCondition = levelLib.FindCondition((int)ConditionTypes.COLOR_BOMB) as ColorBombCondition;
    }

    private void TryLoadHPolosatCondition() {
        _hPolosatCondition = levelLib.FindCondition((int)ConditionTypes.H_POLOSAT) as HPolosatCondition;
    }

    private void TryLoadVPolosatCondition() {
        _vPolosatCondition = levelLib.FindCondition((int)ConditionTypes.V_POLOSAT) as VPolosatCondition;
    }

    private void TryLoadBombCondition() {
        _bombCondition = levelLib.FindCondition((int)ConditionTypes.BOMB) as BombCondition;
    }

    /// <summary>
    /// For a GUIDE condition, builds one rune gem per required piece. For example, counts {7:2,
    /// 9:1} give three runes, two of them for id 7, which are then shuffled so they drop in random
    /// order.
    /// </summary>
    private void TryLoadGuideCondition() {
        guideCondition = levelLib.FindCondition((int)ConditionTypes.GUIDE) as GuideLevelCondition;
        if(guideCondition == null) {
            return;
        }

        runesToGenerate = new List<GemData>();
        runeCountsToCollect = new Dictionary<int, int>(guideCondition.counts.GetDict());
        foreach(int id in guideCondition.counts.Keys) {
            int cnt = guideCondition.counts.GetValue(id);
            for(int i = 0; i < cnt; i++) {
                GemData gem = new GemData();
                gem.LoadRune(GemLibrary.instance.GetItem(id));
                runesToGenerate.Add(gem);
            }
        }
        runesToGenerate.PFShuffle<GemData>();
    }

    /// <summary>
    /// Clamps to the bubble goal total like the ravel counter, but it does not re-run
    /// CheckAllCondition.
    /// </summary>
    public void IncreaseCurrentBurstBubbleCount(int v)
    {
        currentBurstBubbleCount += v;
        if (currentBurstBubbleCount > GetBurstBubbleTotalCount()) {
            currentBurstBubbleCount = GetBurstBubbleTotalCount();
        }
        if (onBurstBubblesCollectedCountChange != null) {
            onBurstBubblesCollectedCountChange();
        }
    }

    public void UpdateCurrentBurstBubblesCount()
    {
        if (onBurstBubblesCollectedCountChange != null)
        {
            onBurstBubblesCollectedCountChange();
        }
    }

    /// <summary>
    /// The color bomb, horizontal, vertical and bomb counters share one pattern: add, clamp to the
    /// goal total (0 when the condition is absent) and notify through the matching Update method.
    /// </summary>
    public void IncreaseCurrentDestroyedColorBombCount(int v = 1) {
        currentDestroyedColorBombCount += v;
        if (currentDestroyedColorBombCount > GetColorBombTotalCount()) {
            currentDestroyedColorBombCount = GetColorBombTotalCount();
        }
        UpdateCurrentDestroyedColorBombCount();
    }

    public void UpdateCurrentDestroyedColorBombCount() {
        if (onDestroyedColorBombsCollectedCountChange != null) {
            onDestroyedColorBombsCollectedCountChange();
        }
    }

    public void IncreaseCurrentDestroyedHPolosatCount(int v = 1) {
        currentDestroyedHPolosatCount += v;
        if (currentDestroyedHPolosatCount > GetHPolosatTotalCount()) {
            currentDestroyedHPolosatCount = GetHPolosatTotalCount();
        }
        UpdateCurrentDestroyedHPolosatCount();
    }

    public void UpdateCurrentDestroyedHPolosatCount() {
        if (onDestroyedHPolosatCollectedCountChange != null) {
            onDestroyedHPolosatCollectedCountChange();
        }
    }

    public void IncreaseCurrentDestroyedVPolosatCount(int v = 1) {
        currentDestroyedVPolosatCount += v;
        if (currentDestroyedVPolosatCount > GetVPolosatTotalCount()) {
            currentDestroyedVPolosatCount = GetVPolosatTotalCount();
        }
        UpdateCurrentDestroyedVPolosatCount();
    }

    public void UpdateCurrentDestroyedVPolosatCount() {
        if (onDestroyedVPolosatCollectedCountChange != null) {
            onDestroyedVPolosatCollectedCountChange();
        }
    }

    public void IncreaseCurrentDestroyedBombCount(int v = 1) {
        currentDestroyedBombCount += v;
        if (currentDestroyedBombCount > GetBombTotalCount()) {
            currentDestroyedBombCount = GetBombTotalCount();
        }
        UpdateCurrentDestroyedBombCount();
    }

    public void UpdateCurrentDestroyedBombCount() {
        if (onDestroyedBombCollectedCountChange != null) {
            onDestroyedBombCollectedCountChange();
        }
    }

    /// <summary>
    /// Clamps to the pearl total. TestPearlGoalDone compares for exact equality, and the clamp
    /// keeps the count from stepping past it.
    /// </summary>
    public void IncreaseCurrentCatchedPearlCount(int v = 1)
    {
        currentCatchedPearlCount += v;
        if (currentCatchedPearlCount > GetPearlTotalCount())
        {
            currentCatchedPearlCount = GetPearlTotalCount();
        }
        UpdateCurrentPearlCount();
    }

    public void UpdateCurrentPearlCount()
    {
        if (onCatchedPearlDelegate != null)
        {
            onCatchedPearlDelegate();
        }
    }

    /// <summary>
    /// Copies the per-color targets so IncrementColorCollection can count them down.
    /// </summary>
    private void TryLoadColorCondition() {
        colorCondition = levelLib.FindCondition((int)ConditionTypes.COLOR) as ColorLevelCondition;
        if(colorCondition != null) {
            colorCountsToCollect = new Dictionary<int, int>(colorCondition.counts.GetDict());
        }
    }

    /// <summary>
    /// Creates birdCondition.value birds, each with a random color from altColors or the level
    /// palette, counts each one in birdCountToCollect and shuffles the queue.
    /// </summary>
    private void TryLoadBirdCondition() {
        birdCondition = levelLib.FindCondition((int)ConditionTypes.BIRD) as BirdLevelCondition;
        if(birdCondition == null) {
            return;
        }

        birdsToGenerate = new List<GemData>();

        for(int i = birdCondition.value; i > 0; i--) {
            int colorID = altColors != null ? altColors.PFGetRandomElement<int>() : levelLib.colors.PFGetRandomElement<int>();
            GemData gem = new GemData();
            gem.LoadBird(ColorLibrary.instance.GetItem(colorID));
            birdsToGenerate.Add(gem);
            birdCountToCollect++;
        }

        birdsToGenerate.PFShuffle<GemData>();
    }

    /// <summary>
    /// Builds the exact colored birds the goal requires. For example, counts {2:3} give three birds
    /// of color 2. ColorBirdCountsToCollect is a copy used for progress.
    /// </summary>
    private void TryLoadColorBirdCondition() {
        colorBirdCondition = levelLib.FindCondition((int)ConditionTypes.COLOR_BIRD) as ColorBirdLevelCondition;
        if(colorBirdCondition == null) {
            return;
        }

        birdsToGenerate = new List<GemData>();

        ColorBirdCountsToCollect = new Dictionary<int, int>(colorBirdCondition.counts.GetDict());
        foreach(int colorID in colorBirdCondition.counts.Keys) {
            int cnt = colorBirdCondition.counts.GetValue(colorID);
            for(int i = 0; i < cnt; i++) {
                GemData gem = new GemData();
                gem.LoadBird(ColorLibrary.instance.GetItem(colorID));
                birdsToGenerate.Add(gem);
            }
        }

        birdsToGenerate.PFShuffle<GemData>();
    }

    /// <summary>
    /// Prepares condition.value timer bombs with random colors. This queue feeds
    /// hasTimerBombForGeneration, while GenerateNewGem creates fresh bombs through
    /// PopTimerBombForGeneration.
    /// </summary>
    private void TryLoadTimerBombCondition() {
        timerBombCondition = levelLib.FindCondition((int)ConditionTypes.TIME_BOMB) as TimerBombLevelCondition;
        if(timerBombCondition == null) {
            return;
        }

        timerBombToGenerate = new List<GemData>();

        for(int i = timerBombCondition.value; i > 0; i--) {
            int colorID = altColors != null ? altColors.PFGetRandomElement<int>() : levelLib.colors.PFGetRandomElement<int>();
            GemData gem = new GemData();
            gem.LoadTimerBomb(ColorLibrary.instance.GetItem(colorID));
            timerBombToGenerate.Add(gem);
        }

        timerBombToGenerate.PFShuffle<GemData>();
    }

    /// <summary>
    /// On turn levels the limit is the level count plus the user's turn bonus. Time levels get the
    /// level count in seconds, with the clock stopped until StartTimer.
    /// </summary>
    private void LoadRestrictions(List<int> startBoosts) {
        int turnCntBonus = 0;

        if(levelLib.restriction.isTurnType) {
            // On turn levels the user's buffTurnsBonus is added. For example, a level count of 20
            // with a bonus of 3 starts with 23 turns.
            turnLeftCount = levelLib.restriction.count + UserData.instance.buffTurnsBonus + turnCntBonus;
        } else {
            // The clock starts stopped with stamp 0 and runs only after StartTimer.
            timeLeft = levelLib.restriction.count;
            timeLeftStamp = 0;
        }
    }

    /// <summary>
    /// Passing notDispatch true updates the score without firing OnAddScore. Otherwise a subscriber
    /// must be present.
    /// </summary>
    public void AddScore(int delta, bool notDispatch = false) {
        score += delta;
        if(!notDispatch) {
            OnAddScore(score);
        }
    }

    /// <summary>
    /// Clamps at zero. For example, 2 turns left minus 3 gives 0, and listeners receive the clamped
    /// value.
    /// </summary>
    public void DecrementTurnCount(int delta = 1) {
        turnLeftCount = Mathf.Max(0, turnLeftCount - delta);

        if(OnMoveCountChange != null) {
            OnMoveCountChange(turnLeftCount);
        }
    }

    /// <summary>
    /// Advances the appearance counters once per matching condition in the level list. A level with
    /// both BIRD and COLOR_BIRD therefore advances the bird counter by 2 per call. The timer bomb
    /// counter advances once when the level has any timer bombs.
    /// </summary>
    public void IncrementAppearInterval() {
        foreach(BaseLevelCondition condition in levelLib.conditions.allConditions) {
            if(condition.type == (int)ConditionTypes.GUIDE) {
                runeAppearTurnsInterval++;
            } else if(condition.type == (int)ConditionTypes.COLOR_BIRD
                      || condition.type == (int)ConditionTypes.BIRD) {
                birdAppearTurnsInterval++;
            }
        }

        if (hasTimerBombs)
        {
            timerBombAppearTurnsInterval++;
        }
    }

    /// <summary>
    /// Decrements a color's remaining target only while it is positive. Colors without a target
    /// read as 0 through TryGetValue and are ignored without any notification.
    /// </summary>
    public void IncrementColorCollection(ColorLibItem color) {
        if(colorCondition != null) {
            int collectCount;
            colorCountsToCollect.TryGetValue(color.id, out collectCount);
            if(collectCount > 0) {
                colorCountsToCollect[color.id] = collectCount - 1;

                if(onColorCollectedCountChange != null) {
                    onColorCollectedCountChange();
                }
            }
        }
    }

    /// <summary>
    /// A null queue and an empty queue both count as having nothing to generate.
    /// </summary>
    public bool hasRunesForGeneration {
        get {
            return runesToGenerate != null && runesToGenerate.Count > 0;
        }
    }

    public bool hasBubblesGenerator
    {
        get
        {
            return levelLib.HasGeneratorID(LevelLibItem.ID_BUBBLE_GENERATOR);
        }
    }

    /// <summary>
    /// The queue must be non-empty, so check hasRunesForGeneration first.
    /// </summary>
    public GemData PopRuneForGeneration() {
        return runesToGenerate.Pop<GemData>();
    }

    public void PushRuneForGeneration(GemData gem) {
        runesToGenerate.Add(gem);
    }

    public bool hasBirdForGeneration {
        get {
            return birdsToGenerate != null && birdsToGenerate.Count > 0;
        }
    }

    public bool hasTimerBombForGeneration {
        get {
            return timerBombToGenerate != null && timerBombToGenerate.Count > 0;
        }
    }

    /// <summary>
    /// True when either bird goal type exists, whether or not birds are still queued.
    /// </summary>
    public bool needBirdContentGeneration {
        get {
            return levelLib.FindCondition((int)ConditionTypes.BIRD) != null
                || levelLib.FindCondition((int)ConditionTypes.COLOR_BIRD) != null;
        }
    }

    public bool needTimerBombsContentGeneration {
        get {
            return hasTimerBombs;
        }
    }

    public int TimerBombsDestroyed {
        get {
            return timerBombsDestroyed;
        }
    }

    /// <summary>
    /// Returns the first tracked bomb whose fuse has reached zero or below, or null when none
    /// exists or the list is null.
    /// </summary>
    public GemData getAnyExpiredTimerBomb()
    {
        if (timerBombs == null) {
            return null;
        }

        foreach (GemData gem in timerBombs) {
            if (gem.turnsTillExplosion <= 0) {
                return gem;
            }
        }

        return null;
    }

    /// <summary>
    /// Resets every live bomb's fuse to the level's full turn count.
    /// </summary>
    public void restoreTimerBombs()
    {
        if (timerBombs == null) 
        {
            return;
        }

        foreach (GemData gem in timerBombs) 
        {
            gem.turnsTillExplosion = levelLib.timerBombTurnsCount;
        }
    }

    /// <summary>
    /// Needs a timer bomb condition. Unlike TestTimerBombGoalDone, it has no null guard.
    /// </summary>
    public bool chekTimerBombConditionDone() 
    {
        return timerBombsDestroyed >= timerBombCondition.value;
    }

    public GemData PopBirdForGeneration() {
        return birdsToGenerate.Pop<GemData>();
    }

    /// <summary>
    /// Ignores the prepared queue and creates a new bomb in a random allowed color, tracked in
    /// timerBombs.
    /// </summary>
    public GemData PopTimerBombForGeneration() {
        int colorID = altColors != null ? altColors.PFGetRandomElement<int>() : levelLib.colors.PFGetRandomElement<int>();
        return PopTimerBombForGenerationByColor(ColorLibrary.instance.GetItem(colorID));
    }

    public void PushBirdForGeneration(GemData gem) {
        birdsToGenerate.Add(gem);
    }

    /// <summary>
    /// Removes a bomb from play without counting it as destroyed. The gem must be in timerBombs,
    /// since IndexOf would return -1 and RemoveAt would throw.
    /// </summary>
    public void PushTimerBombForGeneration(GemData gem)
    {
        timerBombs.RemoveAt(timerBombs.IndexOf(gem));
        gem.Cleanup();
    }

    /// <summary>
    /// Same removal as PushTimerBombForGeneration, but it counts toward the destroyed goal and
    /// notifies listeners. The gem is not cleaned up here.
    /// </summary>
    public void onTimerBombTransformedOut(GemData gem)
    {
        timerBombs.RemoveAt(timerBombs.IndexOf(gem));
        notifyTimerBombIsDestroyed(); 
    }

    public List<GemData> TimerBombs {
        get{
            return timerBombs;
        }
        set{
            this.timerBombs = value;
        }
    }

    /// <summary>
    /// Fuses may go negative. The expiry checks treat any value of zero or below as expired.
    /// </summary>
    public void DecrementTimerBombsTurns(int delta = 1) {
        if (timerBombs == null) {
            return;
        }

        foreach (GemData bomb in timerBombs) {
            bomb.turnsTillExplosion -= delta;
        }
    }

    /// <summary>
    /// Returns an expired bomb or null. ApplyRestrictionBoost uses it to decide whether fuses need
    /// resetting.
    /// </summary>
    public GemData hasExpiredTimerBombs()
    {
        if (timerBombs == null) {
            return null;
        }

        foreach (GemData bomb in timerBombs) {
            if (bomb.turnsTillExplosion <= 0) {
                return bomb;
            }
        }

        return null;
    }

    /// <summary>
    /// Counts one destroyed timer bomb with no upper clamp and notifies listeners.
    /// </summary>
    public void notifyTimerBombIsDestroyed() {
        timerBombsDestroyed++;
        if (onTimerBombCollectedCountChange != null) {
            onTimerBombCollectedCountChange();
        }
    }

    /// <summary>
    /// Scans from the end of the queue for a bird of the requested color. Failing that, a plain
    /// BIRD level takes any queued bird and recolors it. A COLOR_BIRD-only level returns null,
    /// because bird colors are part of its goal.
    /// </summary>
    public GemData PopBirdForGenerationByColor(ColorLibItem color) {
        GemData gem = null;

        for(int i = birdsToGenerate.Count - 1; i >= 0; i--) {
            if(birdsToGenerate[i].color.id == color.id) {
                gem = birdsToGenerate[i];
                break;
            }
        }

        if(gem != null) {
            birdsToGenerate.Remove(gem);
        } else if(levelLib.FindCondition((int)ConditionTypes.BIRD) != null) {
            gem = birdsToGenerate.Pop<GemData>();
            gem.ChangeColor(color);
        }

        return gem;
    }

    /// <summary>
    /// Creates a new nut gem in the given state. No queue is consulted.
    /// </summary>
    public GemData PopNutGemByState(int nutLibItemID = 0) {
        
        NutGemData gem = new NutGemData();

        gem.loadNut(nutLibItemID);
        return gem;
    }

    /// <summary>
    /// Returns the last queued rune with this library id, removing it from the queue, or null when
    /// none matches.
    /// </summary>
    public GemData PopRuneForGenerationByID(int gemID) {
        GemData gem = null;

        for(int i = runesToGenerate.Count - 1; i >= 0; i--) {
            if(runesToGenerate[i].libItem.id == gemID) {
                gem = runesToGenerate[i];
                break;
            }
        }

        if(gem != null) {
            runesToGenerate.Remove(gem);
        }

        return gem;
    }

    /// <summary>
    /// Coins are released only when no coin is on the board, through the gems.coinCount check in
    /// GenerateNewGem.
    /// </summary>
    public bool hasCoinsForGeneration {
        get {
            return coinsToGenerate != null && coinsToGenerate.Count > 0;
        }
    }

    public GemData PopCoinForGeneration() {
        return coinsToGenerate.Pop<GemData>();
    }

    public void PushCoinForGeneration(GemData gem) {
        coinsToGenerate.Add(gem);
    }

    public bool hasClewForGeneration {
        get {
            return clewsToGenerate != null && clewsToGenerate.Count > 0;
        }
    }

    public GemData PopClewForGeneration() {
        return clewsToGenerate.Pop<GemData>();
    }

    public void PushClewForGeneration(GemData gem) {
        clewsToGenerate.Add(gem);
    }

    /// <summary>
    /// At most one color bomb is pending at a time. Pop clears the slot and Push refills it.
    /// </summary>
    public bool hasColorBombsForGeneration {
        get {
            return colorBombToGenerate != null;
        }
    }

    /// <summary>
    /// The level has movable garbage if it is generated by either setting or placed on the board at
    /// the start.
    /// </summary>
    public bool hasMovableGarbage
    {
        get
        {
            return levelLib.isGenerateMovableGarbage || levelLib.HasGeneratorID(LevelLibItem.ID_MOVABLE_GARBAGE_GENERATOR) || cells.hasMovableGarbageStartPosition;
        }
    }

    public bool hasAntilineGarbage
    {
        get
        {
            return levelLib.HasGeneratorID(LevelLibItem.ID_ANTILINE_GARBAGE_GENERATOR) || cells.hasAntilineGarbageStartPosition;
        }
    }

    /// <summary>
    /// Hands out the pending color bomb and leaves the slot empty, so hasColorBombsForGeneration
    /// turns false.
    /// </summary>
    public GemData PopColorBombForGeneration() {
        GemData gem = colorBombToGenerate;
        colorBombToGenerate = null;
        return gem;
    }

    public void PushColorBombForGeneration(GemData gem) {
        colorBombToGenerate = gem;
    }

    /// <summary>
    /// Subtracts elapsed time only while the clock runs. For example, timeLeft 60, started at stamp
    /// 1000 and checked at 1025, gives 35. A stopped clock returns timeLeft as is, and results
    /// never go below 0.
    /// </summary>
    public int GetLeftTime(int stamp) {
        int time = Mathf.Max(0, timeLeft - (timeLeftStamp == 0 ? 0 : stamp - timeLeftStamp));
        return Mathf.CeilToInt(time);
    }

    /// <summary>
    /// Adds seconds to the remaining time. For example, 10 seconds left, started at 100 and called
    /// at 108, leaves 2, so adding 15 stores 17 and restarts the count at 108.
    /// </summary>
    public void ForcedAddTime(int count, bool allowRestartTimer = false) {
        int stamp = PFExtension.GetTimestamp();
        int time = Mathf.Max(0, timeLeft - (timeLeftStamp == 0 ? 0 : stamp - timeLeftStamp));
        // An expired clock is not revived unless allowRestartTimer is set. Without it the call
        // does nothing.
        if(time == 0 && !allowRestartTimer) {
            return;
        }

        timeLeft = time + count;
        // A stopped clock stays stopped unless a restart is allowed. A running clock is re-based
        // on the new stamp because the elapsed time is now folded into timeLeft.
        if(timeLeftStamp != 0 || allowRestartTimer) {
            timeLeftStamp = stamp;
        }

        // Requires a RestrictionPanelController in the scene. It is asked to redraw immediately.
        RestrictionPanelController restrictionController = Object.FindObjectOfType<RestrictionPanelController>();
        restrictionController.ForcedUpdateTime();
    }

    /// <summary>
    /// Requires a guide condition, because the dictionary lookup throws when the rune id or
    /// dictionary is missing. The remaining count floors at 0, the gem leaves the board, and
    /// drop-down listeners are notified.
    /// </summary>
    public void RemoveRuneGem(GemData gem) {
        int collectCount = runeCountsToCollect[gem.libItem.id];

        if(collectCount > 0) {
            runeCountsToCollect[gem.libItem.id] = collectCount - 1;
        }

        gems.RemoveGem(gem);

        if(onDropDownCountChange != null) {
            onDropDownCountChange();
        }
    }

    /// <summary>
    /// Color bird levels count down per color. Plain bird levels count down birdCountToCollect.
    /// Listeners are notified before the gem leaves the board.
    /// </summary>
    public void RemoveBirdGem(GemData gem) {
        if(colorBirdCondition != null) {
            int collectCount = ColorBirdCountsToCollect[gem.color.id];

            if(collectCount > 0) {
                ColorBirdCountsToCollect[gem.color.id] = collectCount - 1;
            }
        } else if(birdCountToCollect > 0) {
            birdCountToCollect--;
        }

        if(onBirdCollectedCountChange != null) {
            onBirdCollectedCountChange();
        }

        gems.RemoveGem(gem);
    }

    /// <summary>
    /// Picks the next gem for an empty cell in priority order: due bird, due rune, due timer bomb,
    /// coin (only if none is on the board), clew, color bomb, movable garbage, antiline garbage,
    /// crystal, sphere, nut, and otherwise a plain colored gem. Only one branch runs per call.
    /// </summary>
    public GemData GenerateNewGem(CellData cell) {
        bool makeRune        = (runeAppearTurnsInterval >= nextRuneTurnsCount);
        bool makeBird        = (birdAppearTurnsInterval >= nextBirdTurnsCount);
        bool makeTimerBomb = (timerBombAppearTurnsInterval >= nextTimerBombTurnsCount);

        // The cell's sphere and crystal flags are cleared first, so only the crystal and sphere
        // branches below leave them set.
        cell.hasSphere = cell.hasCrystall = false;

        // A due bird re-rolls its gap and resets its counter. If a bird is due but none is queued,
        // the counter keeps growing and the rune check runs instead.
        if(hasBirdForGeneration && makeBird) {
            nextBirdTurnsCount = Garmerel.Random.Range(1, Controls.instance.birdAppearTurnsMaxInterval);
            birdAppearTurnsInterval = 0;

            GemData gem = PopBirdForGeneration();
            return gem;
        } else if(hasRunesForGeneration && makeRune) {
            nextRuneTurnsCount = Garmerel.Random.Range(1, Controls.instance.runeAppearTurnsMaxInterval);
            runeAppearTurnsInterval = 0;

            GemData gem = PopRuneForGeneration();
            return gem;
        } else if (levelLib.generateTimerBombs && makeTimerBomb) {
            nextTimerBombTurnsCount = Garmerel.Random.Range(1, levelLib.timerBombMaxInterval);
            timerBombAppearTurnsInterval = 0;

            GemData gem = PopTimerBombForGeneration();
            gem.skipNextturnsTillExplosionUpdate = true;
            gem.isPregenerated = false;
            return gem;
        } else if(hasCoinsForGeneration && gems.coinCount == 0) {
            return PopCoinForGeneration();
        } else if (hasClewForGeneration && gems.clewCount == 0) {
            return PopClewForGeneration();
        } else if (hasColorBombsForGeneration) {
            return PopColorBombForGeneration();
        } else if (Controls.instance.GenerateMovableGarbageGenerationDecision()
                   && (levelLib.HasGeneratorID(LevelLibItem.ID_MOVABLE_GARBAGE_GENERATOR) || levelLib.isGenerateMovableGarbage))
        {
            GemData gem = new GemData();
            gem.LoadMovableGarbage();
            return gem;
        }
        else if (Controls.instance.GenerateAntilineGarbageGenerationDecision() && levelLib.HasGeneratorID(LevelLibItem.ID_ANTILINE_GARBAGE_GENERATOR))
        {
            GemData gem = new GemData();
            gem.LoadAntilineGarbage();
            return gem;
        }
        else if(levelLib.HasGeneratorID(LevelLibItem.ID_CRYSTALL_GENERATOR)
          && Garmerel.Random.Range(0, (int)(1f / levelLib.crystallProbability)) == 0
          && PlayPanel.instance.badMechanics.count < levelLib.maxCrystallCount) {
            // Crystals appear when Garmerel.Random.Range(0, (int)(1 / crystallProbability)) gives
            // 0, and only while the bad mechanics count is below maxCrystallCount. For example, a
            // probability of 0.25 gives an upper bound of 4. The gem is a plain gem with the
            // cell's crystal flag set.
            GemData gem = CreateSimple();
            gem.cell = cell;
            gem.cell.hasCrystall = true;

            return gem;
        } else if(levelLib.HasGeneratorID(LevelLibItem.ID_SPHERE_GENERATOR)
            && Garmerel.Random.Range(0, (int)(1f / levelLib.sphereProbability)) == 0
            && PlayPanel.instance.goodMechanics.count < levelLib.maxSphereCount) {
            // Works like the crystal branch, but uses the sphere probability, the good mechanics
            // count and the cell's sphere flag.
            GemData gem = CreateSimple();
            gem.cell = cell;
            gem.cell.hasSphere = true;

            return gem;
        } else if(levelLib.HasGeneratorID(LevelLibItem.ID_NUTS_GENERATOR)
                  && Garmerel.Random.Range(0, (int)(1f / levelLib.nutProbability)) == 0) {

            // Generated nuts always start in the library's first nut state.
            int gemId = GemLibrary.instance.nutItemState1.id;
            NutGemData gem = new NutGemData();
            gem.loadNut(gemId);

            return gem;
        }

        // Reached when no special branch applies.
        return CreateSimple();
    }

    /// <summary>
    /// Picks a random color from altColors or the level palette.
    /// </summary>
    private GemData CreateSimple() {
        GemData gem = new GemData();

        int colorID = altColors != null ? altColors.PFGetRandomElement<int>() : levelLib.colors.PFGetRandomElement<int>();
        // Extra-time labels are possible only on time-limited levels, subject to a separate random
        // decision.
        bool isTimeLabel = levelLib.restriction.isTurnType ? false : Controls.instance.GenerateExtraTimeGenerationDecision();

        gem.LoadSimple(ColorLibrary.instance.GetItem(colorID), isTimeLabel);

        return gem;
    }

    /// <summary>
    /// Sets the start stamp to now without folding in earlier elapsed time. Calling it on a running
    /// clock therefore restarts the elapsed count from this moment.
    /// </summary>
    public void StartTimer() {
        timeLeftStamp = PFExtension.GetTimestamp();
    }

    /// <summary>
    /// Folds the elapsed time into timeLeft, then marks the clock stopped with stamp 0.
    /// </summary>
    public void StopTimer() {
        timeLeft = Mathf.Max(0, timeLeft - (timeLeftStamp == 0 ? 0 : PFExtension.GetTimestamp() - timeLeftStamp));
        timeLeftStamp = 0;
    }

    /// <summary>
    /// A level with no conditions is complete when moves or time run out. Otherwise completion
    /// means every active goal is met.
    /// </summary>
    public bool TestConditionComplete(int stamp) {
        if(levelLib.conditions.allConditions.Count == 0) {
            return TestOutOfMoves(stamp);
        }

        return CheckAllCondition();
    }

    /// <summary>
    /// Combines each active goal with &amp;&amp;, so once one fails the later tests are skipped.
    /// Absent conditions are ignored, and the four mechanics checks apply on every call.
    /// </summary>
    public bool CheckAllCondition() {
        bool result = true;

		if (shellCondition != null) {
            result = result && TestShellGoalDone();
        }

		if(_pearlCondition != null) {
            result = result && TestPearlGoalDone();
        }

		if(guideCondition != null) {
            result = result && TestGuideGoalDone();
        }

		if(colorCondition != null) {
            result = result && TestColorConditionComplete();
        }

		if(birdCondition != null) {
            result = result && TestBirdGoalDone();
        }

		if(colorBirdCondition != null) {
            result = result && TestColorBirdGoalDone();
        }

		if(timerBombCondition != null) {
            result = result && TestTimerBombGoalDone();
        }

		if(_ravelCondition != null) {
            result = result && TestRavelGoalDone();
        }

		if(burstBubbleCondition != null) {
            result = result && TestBurstBubblesGoalDone();
        }

		if(_colorBombCondition != null) {
            result = result && TestColorBombsGoalDone();
        }

		if(_hPolosatCondition != null) {
            result = result && TestHPolosatGoalDone();
        }

		if(_vPolosatCondition != null) {
            result = result && TestVPolosatGoalDone();
        }

		if(_bombCondition != null) {
            result = result && TestBombGoalDone();
        }

        // These mechanics objects are always created at construction, so they take part whether or
        // not the level uses them.
        result = result && mouseMechanicsConditionData.TestGoalDone() && ivyMechanicsConditionData.TestGoalDone() &&
            goodMechanicsConditionData.TestGoalDone() && badMechanicsConditionData.TestGoalDone();

        // The nut goal is met only when the remaining count is exactly 0.
        if(nutsCondition != null) {
            result = result && nutCountToCollect == 0;
        }

		return result;
    }

    /// <summary>
    /// True if timer bombs are generated, or if cells or gems have timer bomb start positions.
    /// </summary>
    public bool hasTimerBombs {
        get {
            return levelLib.generateTimerBombs || cells.hasTimerBombsStartPositions || gems.hasTimerBombsStartPositions;
        }
    }

    /// <summary>
    /// These flags pass straight through to the cell list.
    /// </summary>
    public bool hasIvy {
        get {
            return cells.hasIvy;
        }
        set {
            cells.hasIvy = value;
        }
    }

    public bool hasGood {
        get {
            return cells.hasGood;
        }
        set {
            cells.hasGood = value;
        }
    }

    public bool hasBad {
        get {
            return cells.hasBad;
        }
        set {
            cells.hasBad = value;
        }
    }

    public bool hasSphere {
        get {
            return cells.hasSphere;
        }
        set {
            cells.hasSphere = value;
        }
    }

    public bool hasCrystall {
        get {
            return cells.hasCrystall;
        }
        set {
            cells.hasCrystall = value;
        }
    }

    /// <summary>
    /// These lookups throw when the id or the dictionary is missing, so callers must only ask about
    /// goals the level has.
    /// </summary>
    public int GetRuneCountToCollect(GemLibItem gem) {
        return runeCountsToCollect[gem.id];
    }

    /// <summary>
    /// The total is the number of runes still needed across all ids.
    /// </summary>
    public int GetTotalRuneCountToCollect() {
        return GetTotalCollectedCount(runeCountsToCollect);
    }

    public int GetColorCountToCollect(ColorLibItem color) {
        return colorCountsToCollect[color.id];
    }

    public int GetTotalColorCountToCollect() {
        return GetTotalCollectedCount(colorCountsToCollect);
    }

    public int GetColorBirdCountToCollect(ColorLibItem color) {
        return ColorBirdCountsToCollect[color.id];
    }

    public int GetTotalColorBirdCountToCollect() {
        return GetTotalCollectedCount(ColorBirdCountsToCollect);
    }

    /// <summary>
    /// True when there is no condition, or when the destroyed count meets the target.
    /// </summary>
    public bool TestTimerBombGoalDone() {
        return timerBombCondition == null || timerBombsDestroyed >= timerBombCondition.value;
    }

    public bool TestNutGoalDone() {

        return nutCountToCollect == 0;
    }

    public bool TestRavelGoalDone() {
        Debug.Log("currentRavelCount = " + currentRavelCount + "; _ravelCondition.GetTotalCount() = " + _ravelCondition.value);
        return _ravelCondition == null || currentRavelCount >= _ravelCondition.value;
    }

    public bool TestBurstBubblesGoalDone() {
        return burstBubbleCondition == null || BurstBubbleCountRemainsToGoal() <= 0;
    }

    /// <summary>
    /// Requires a bubble condition. The result may be zero or negative once the goal is reached.
    /// </summary>
    public int BurstBubbleCountRemainsToGoal()
    {
        return burstBubbleCondition.GetTotalCount() - currentBurstBubbleCount;
    }

    public bool TestColorBombsGoalDone() {
        return _colorBombCondition == null || ColorBombsCountRemainsToGoal() <= 0;
    }

    /// <summary>
    /// The remaining-count helpers subtract progress from the total. The totals return 0 without a
    /// condition, which makes the remainder zero or negative.
    /// </summary>
    public int ColorBombsCountRemainsToGoal()
    {
        return GetColorBombTotalCount() - currentDestroyedColorBombCount;
    }

    public bool TestHPolosatGoalDone() {
        return _hPolosatCondition == null || HPolosatCountRemainsToGoal() <= 0;
    }

    public int HPolosatCountRemainsToGoal()
    {
        return GetHPolosatTotalCount() - currentDestroyedHPolosatCount;
    }

    public bool TestVPolosatGoalDone() {
        return _vPolosatCondition == null || VPolosatCountRemainsToGoal() <= 0;
    }

    public int VPolosatCountRemainsToGoal()
    {
        return GetVPolosatTotalCount() - currentDestroyedVPolosatCount;
    }

    public bool TestBombGoalDone() {
        return _bombCondition == null || BombCountRemainsToGoal() <= 0;
    }

    public int BombCountRemainsToGoal()
    {
        return GetBombTotalCount() - currentDestroyedBombCount;
    }

    public int PearlCountRemainsToGoal()
    {
        return GetPearlTotalCount() - currentCatchedPearlCount;
    }

    /// <summary>
    /// Each total getter returns the condition's total, or 0 when the level lacks that condition.
    /// </summary>
    public int GetRavelTotalCount() {
        if(_ravelCondition != null) {
            return _ravelCondition.GetTotalCount();
        }

        return 0;
    }

    public int GetColorBombTotalCount() {
        if(_colorBombCondition != null) {
            return _colorBombCondition.GetTotalCount();
        }

        return 0;
    }

    public int GetHPolosatTotalCount() {
        if(_hPolosatCondition != null) {
            return _hPolosatCondition.GetTotalCount();
        }

        return 0;
    }

    public int GetVPolosatTotalCount() {
        if(_vPolosatCondition != null) {
            return _vPolosatCondition.GetTotalCount();
        }

        return 0;
    }

    public int GetBombTotalCount() {
        if(_bombCondition != null) {
            return _bombCondition.GetTotalCount();
        }

        return 0;
    }

    public int GetPearlTotalCount()
    {
        if (_pearlCondition != null)
        {
            return _pearlCondition.GetTotalCount();
        }

        return 0;
    }

    /// <summary>
    /// Creates a bomb with a full fuse and registers it in timerBombs so fuse updates and expiry
    /// checks can see it.
    /// </summary>
    public GemData PopTimerBombForGenerationByColor(ColorLibItem color) {

        GemData gem = new GemData();
        gem.LoadTimerBomb(color);
        gem.turnsTillExplosion = levelLib.timerBombTurnsCount;

        timerBombs.Add(gem);
        return gem;
    }

    public int GetBurstBubbleTotalCount() {
        if(burstBubbleCondition != null) {
            return burstBubbleCondition.GetTotalCount();
        }

        return 0;
    }

    /// <summary>
    /// Checks turns only. It ignores the time limit, unlike CheckOutOfMoves.
    /// </summary>
    public bool CheckOutOfTurns() {
        return TestOutOfTurns();
    }
    private bool TestOutOfTurns() {
        return turnLeftCount == 0;
    }

    public bool CheckOutOfMoves(int stamp) {
        return TestOutOfMoves(stamp);
    }

    /// <summary>
    /// Returns false when any color still needs pieces. An empty dictionary counts as complete.
    /// </summary>
    public bool TestColorConditionComplete() {
		
        foreach(int count in colorCountsToCollect.Values) {
            if(count > 0) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Adds up the dictionary's values. For example, {1:2, 3:0, 5:4} gives 6, which for the
    /// to-collect dictionaries is the amount still outstanding.
    /// </summary>
    public int GetTotalCollectedCount(Dictionary<int, int> dict) {
        int retVal = 0;
        foreach(int count in dict.Values) {
            retVal += count;
        }

        return retVal;
    }

    /// <summary>
    /// The first grading threshold is the minimum score to pass, and the last one is the full-star
    /// score. For example, with [1000, 2500, 4000], a score of 2600 passes but is not all stars.
    /// </summary>
    public bool TestScoreGoalDone() {
		return score >= levelLib.gradingPoints[0];
    }

	public bool IsAllStars() {
		return score >= levelLib.gradingPoints[levelLib.gradingPoints.Count - 1];
    }

    /// <summary>
    /// On time levels the remaining seconds drop to 0 without notifying anyone.
    /// </summary>
    public void SetCounterToZero() {
		if(levelLib.restriction.isTurnType) {
            turnLeftCount = 0;
            this.OnMoveCountChange(turnLeftCount);
        } else {
            timeLeft = 0;
        }
    }

    /// <summary>
    /// Turn levels check the turn counter. Time levels ask GetLeftTime for the given stamp.
    /// </summary>
    private bool TestOutOfMoves(int stamp) {
		if(levelLib.restriction.isTurnType) {
            return turnLeftCount == 0;
        }

        int leftTime = GetLeftTime(stamp);
        return leftTime == 0;
    }

    /// <summary>
    /// Victory needs both goal completion and the minimum score.
    /// </summary>
    public bool TestVictory(int stamp) {
        return TestConditionComplete(stamp) && TestScoreGoalDone();
    }

    /// <summary>
    /// Load must already have built the queues and conditions, because restoring writes into them.
    /// Scalar timers and counters come first, then queued gems, the turn or time limit, cells,
    /// condition progress, gems and tornado counters, and finally the callback.
    /// </summary>
    public void RestoreFromSave(LevelDataSaver save, System.Action callback) {
        score         = save.score;
        currentScore  = save.currentScore;

        restrictionIsBoosted = save.restrictionIsBoosted;

        nextRuneTurnsCount    = save.nextRuneTurnsCount;
        runeAppearTurnsInterval = save.runeAppearTurnsInterval;

        nextBirdTurnsCount = save.nextBirdTurnsCount;
        birdAppearTurnsInterval = save.birdAppearTurnsInterval;

        timerBombAppearTurnsInterval = save.timerBombAppearTurnsInterval;
        timerBombsDestroyed = save.timerBombDestroed;
        nextTimerBombTurnsCount = save.nextTimerBombTurnsCount;

        // Refreshes the timer bomb display with the restored destroyed count.
        if(hasTimerBombs && onTimerBombCollectedCountChange != null)
        {
            onTimerBombCollectedCountChange();
        }

        // Each queue is refilled only when Load created it for this level and the save holds data
        // for it.
        TryRestoreSpecialGems(clewsToGenerate, save.clewsToGenerate);
        TryRestoreSpecialGems(coinsToGenerate, save.coinsToGenerate);
        TryRestoreSpecialGems(runesToGenerate, save.runeToGenerate);
        TryRestoreSpecialGems(birdsToGenerate, save.birdToGenerate);


        if(levelLib.restriction.isTurnType) {
            turnLeftCount = save.turnLeftCount;
            OnMoveCountChange(turnLeftCount);
        } else {
            timeLeft = save.timeLeft;
            // A restored time level resumes with the clock already running from now.
            timeLeftStamp = PFExtension.GetTimestamp();
        }

        cells.RestoreFromSave(save);
        RestoreConditions(save);
        gems.RestoreFromSave(save);

        // Saved tornado counters are matched to PlayPanel tornados by index, so the scene's
        // tornado list must hold at least as many entries as were saved.
        if (cells.tornadoModeLevel) {
            for (int i = 0; i < save.tornadoCounters.Count; i++) {
                PlayPanel.instance.tornadoList[i].SetCounters(save.tornadoCounters[i][0], save.tornadoCounters[i][1]);
            }
        }

        // The callback runs synchronously once everything is restored.
        callback();
    }

    /// <summary>
    /// A null target or a null saved list means nothing to restore. Otherwise the queue's contents
    /// are replaced by newly restored gems.
    /// </summary>
    private void TryRestoreSpecialGems(List<GemData> targetArray, GemListDataSaver savedGemDataList) {
        if(targetArray == null || savedGemDataList == null) {
            return;
        }

        targetArray.Clear();
        foreach(GemDataSaver gemData in savedGemDataList.saveList) {
            GemData gem = new GemData();

            gem.RestoreFromSave(gemData);
            targetArray.Add(gem);
        }
    }

    /// <summary>
    /// The progress dictionaries are replaced only for goals this level has, which keeps data from
    /// other level types out. Each restored counter triggers its listener so the UI shows loaded
    /// values.
    /// </summary>
    private void RestoreConditions(LevelDataSaver save) {
        if(colorCountsToCollect != null) {
            colorCountsToCollect = save.colorCountsToCollect;
        }

        if(runeCountsToCollect != null) {
            runeCountsToCollect = save.runeCountsToCollect;
        }

        if(ColorBirdCountsToCollect != null) {
            ColorBirdCountsToCollect = save.colorBirdCountToCollect;
        }

        // This restores even when the level has no bird condition.
        birdCountToCollect = save.birdCountToCollect;

        if(_ravelCondition != null) {
            currentRavelCount = save.ravelCount;
            if(onRavelCollectedCountChange != null) {
                onRavelCollectedCountChange();
            }
        }

        if(burstBubbleCondition != null) {
            currentBurstBubbleCount = save.burstBubbleCount;
            if(onBurstBubblesCollectedCountChange != null) {
                onBurstBubblesCollectedCountChange();
            }
        }

        if(_colorBombCondition != null) {
            currentDestroyedColorBombCount = save.colorBombsCount;
            if(onDestroyedColorBombsCollectedCountChange != null) {
                onDestroyedColorBombsCollectedCountChange();
            }
        }

        if(_hPolosatCondition != null) {
            currentDestroyedHPolosatCount = save.hPolosatCount;
            if(onDestroyedHPolosatCollectedCountChange != null) {
                onDestroyedHPolosatCollectedCountChange();
            }
        }

        if(_vPolosatCondition != null) {
            currentDestroyedVPolosatCount = save.vPolosatCount;
            if(onDestroyedVPolosatCollectedCountChange != null) {
                onDestroyedVPolosatCollectedCountChange();
            }
        }

        if(_bombCondition != null) {
            currentDestroyedBombCount = save.bombCount;
            if(onDestroyedBombCollectedCountChange != null) {
                onDestroyedBombCollectedCountChange();
            }
        }

        if(_pearlCondition != null) {
            currentCatchedPearlCount = save.pearlCount;
            UpdateCurrentPearlCount();
        }

        // Listeners receive the collected count, meaning the total minus the remaining count.
        if(nutsCondition != null) {
            nutCountToCollect = save.nutCount;
            if(onNutCollectedCountChange != null) {
                onNutCollectedCountChange(GetNutCollectedCount());
            }
        }
    }

    /// <summary>
    /// Copies the scalar counters, the special-gem queues, the board and the per-goal dictionaries
    /// into a new LevelDataSaver.
    /// </summary>
    public LevelDataSaver CreateSave() {
        LevelDataSaver save = new LevelDataSaver();

        save.currentScore = currentScore;
        save.restrictionIsBoosted = restrictionIsBoosted;
        save.nextRuneTurnsCount = nextRuneTurnsCount;
        save.runeAppearTurnsInterval = runeAppearTurnsInterval;
        save.nextBirdTurnsCount = nextBirdTurnsCount;
        save.birdAppearTurnsInterval = birdAppearTurnsInterval;
        save.nextTimerBombTurnsCount = nextTimerBombTurnsCount;
        save.timerBombAppearTurnsInterval = timerBombAppearTurnsInterval;
        save.timerBombDestroed = timerBombsDestroyed;

        save.ravelCount = currentRavelCount;

        save.burstBubbleCount = currentBurstBubbleCount;
        save.colorBombsCount = currentDestroyedColorBombCount;
        save.hPolosatCount = currentDestroyedHPolosatCount;
        save.vPolosatCount = currentDestroyedVPolosatCount;
        save.bombCount = currentDestroyedBombCount;
        save.pearlCount = currentCatchedPearlCount;
        save.nutCount = nutCountToCollect;

        if(coinsToGenerate != null) {
            save.SaveCoins(coinsToGenerate);
        }

        if(clewsToGenerate != null) {
            save.SaveClews(clewsToGenerate);
        }

        if(runesToGenerate != null) {
            save.SaveRunes(runesToGenerate);
        }

        if(birdsToGenerate != null) {
            save.saveBirds(birdsToGenerate);
        }

        save.score = score;
        save.turnLeftCount = turnLeftCount;
        // Stores the seconds remaining at this moment, so a running clock is saved as its current
        // value.
        save.timeLeft = Mathf.Max(0, timeLeft - (timeLeftStamp == 0 ? 0 : PFExtension.GetTimestamp() - timeLeftStamp));

        save.SaveGems(gems.list);
        save.SaveCells(cells.list);

        save.cells.shellCount = cells.shellCount;
        save.cells.currentRavelCount = cells.currentRavelCount;

        save.gems.runeCount = gems.runeCount;
        save.gems.coinCount = gems.coinCount;
        save.gems.clewCount = gems.clewCount;
        save.gems.birdCount = gems.birdCount;
        save.gems.timerBombCount = gems.timerBombCount;

        if(colorCountsToCollect != null) {
            save.saveColorCounts(colorCountsToCollect);
        }

        if(runeCountsToCollect != null) {
            save.saveRuneCounts(runeCountsToCollect);
        }

        if(ColorBirdCountsToCollect != null) {
            save.saveColorBirdCounts(ColorBirdCountsToCollect);
        }

        save.birdCountToCollect = birdCountToCollect;

        // Tornado state is read from PlayPanel's tornado controllers in list order, the same order
        // RestoreFromSave uses.
        if (cells.tornadoModeLevel) {
            save.tornadoCounters = new List<int[]>();

            foreach (TornadoController tornado in PlayPanel.instance.tornadoList) {
                save.tornadoCounters.Add(tornado.GetValuesForSave());
            }
        }

        return save;
    }

    /// <summary>
    /// Marks the restriction as boosted, then adds time or turns depending on the boost.
    /// </summary>
    public void ApplyRestrictionBoost(BoostLibItem boost, int count) {
        restrictionIsBoosted = true;

        // Timer skip boosts may restart a clock that has already hit zero.
        if(boost.isTimerSkip) {
            ForcedAddTime(count, true);
        } else {
            if(boost.isAdditionalTurnsAfterLose || boost.isAddTurnBoost) {
                ForcedAddTurns(count);
            }

            // Bomb fuses are reset when the boost is the bomb-lose kind, or whenever a bomb has
            // already expired.
            if(boost.isAddTurnAfterLoseBomb || hasExpiredTimerBombs() != null) {
                PlayPanel.instance.restoreTimerBombs(null);
            }
        }
    }

    /// <summary>
    /// The player can move while turns or time remain.
    /// </summary>
    public bool TestPlayerCanMakeMoves(int stamp) {
        return !TestOutOfMoves(stamp);
    }

	/// <summary>
	/// Done when no shell remains on the cells.
	/// </summary>
	public bool TestShellGoalDone() {
        return !cells.hasShell;
    }

	public bool TestPearlGoalDone() {
        return GetPearlTotalCount() - currentCatchedPearlCount == 0;
    }

	/// <summary>
	/// Done only when no runes are left to generate and none are left on the board.
	/// </summary>
	public bool TestGuideGoalDone() {
        return runesToGenerate.Count == 0 && gems.runeCount == 0;
    }

	public bool TestBirdGoalDone() {
        return birdCountToCollect == 0;
    }

    /// <summary>
    /// Done only when no colored birds are left in the queue or on the board.
    /// </summary>
    public bool TestColorBirdGoalDone() {
        return birdsToGenerate.Count == 0 && gems.birdCount == 0;
    }

    /// <summary>
    /// Removes one color from future random picks by copying the palette without it. Passing null
    /// restores the full palette.
    /// </summary>
    public void SetProhibitedColor(ColorLibItem color) {
        if(color != null) {
            altColors = new List<int>(levelLib.colors);
            altColors.Remove(color.id);
        } else {
            altColors = null;
        }
    }

    /// <summary>
    /// Adds turns without clamping and requires an OnMoveCountChange subscriber.
    /// </summary>
    private void ForcedAddTurns(int count) {
        turnLeftCount += count;
        OnMoveCountChange(turnLeftCount);
    }

    public bool ChckOutOfMoves(int stamp) {
        return TestOutOfMoves(stamp);
    }

    public int GetBirdCount() {
        return birdCountToCollect;
    }

    /// <summary>
    /// Stops the clock, zeroes the counters, cleans up queued gems, clears cells and gems, and
    /// drops the level reference. After this, methods that read levelLib cannot be used until the
    /// next Load.
    /// </summary>
    public void Clear() {

        // Cleans up every gem in a list and returns null, so assigning the result also empties the
        // field.
        System.Func<List<GemData>, List<GemData>> emptyList = (List<GemData> list) => {
            if(list != null) {
                foreach(GemData gem in list) {
                    gem.Cleanup();
                }
            }

            return null;
        };

        StopTimer();
        nextRuneTurnsCount = 0;
        runeAppearTurnsInterval = 0;
        nextBirdTurnsCount = 0;
        birdAppearTurnsInterval = 0;
        currentScore = 0;
        nextTimerBombTurnsCount = 0;
        nutCountToCollect = 0;

        cells.Clear();
        gems.Clear();

        runesToGenerate   = emptyList(runesToGenerate);
        clewsToGenerate = emptyList(clewsToGenerate);
        coinsToGenerate = emptyList(coinsToGenerate);
        birdsToGenerate = emptyList(birdsToGenerate);

        birdCountToCollect = 0;

        if(colorBombToGenerate != null) {
            colorBombToGenerate.Cleanup();
            colorBombToGenerate = null;
        }
        levelLib = null;

        timerBombAppearTurnsInterval = 0;
        timerBombCondition = null;
        timerBombsDestroyed = 0;
        timerBombs = emptyList(timerBombs);

        _ravelCondition = null;
        currentRavelCount = 0;

        burstBubbleCondition = null;
        currentBurstBubbleCount = 0;

        currentDestroyedColorBombCount = 0;
        currentDestroyedHPolosatCount = 0;
        currentDestroyedVPolosatCount = 0;
        currentDestroyedBombCount = 0;
        currentCatchedPearlCount = 0;
    }

    /// <summary>
    /// For example, level id 12 and score 3400 give "[[12,3400]]".
    /// </summary>
    public string ConvertDataToDailyBonusFormat() {
        string result = string.Format("[[{0},{1}]]", levelLib.id, score);
        return result;
    }

    /// <summary>
    /// Counts down the nut goal only for condition nuts while some remain. Notification goes
    /// through LevelScene.levelData, and the gem then leaves the board.
    /// </summary>
    public void RemoveNut(GemData gem, bool isConditionNut = true, bool needDispatch = true) {
        if(isConditionNut && nutCountToCollect > 0) {
            nutCountToCollect--;
        }

        if(needDispatch && LevelScene.levelData.onNutCollectedCountChange != null) {
            LevelScene.levelData.onNutCollectedCountChange(LevelScene.levelData.GetNutCollectedCount());
        }

        gems.RemoveGem(gem);
    }

    /// <summary>
    /// Starts the remaining nut count at the condition's target value.
    /// </summary>
    private void TryLoadNuts() {
        nutsCondition = levelLib.FindCondition((int)ConditionTypes.NUT) as NutLevelCondition;
        if(nutsCondition == null) {
            return;
        }

        nutCountToCollect = nutsCondition.value;
    }

    public int GetNutTotalCount() {
        if(nutsCondition == null) {
            return 0;
        }

        return nutsCondition.value;
    }

    /// <summary>
    /// For example, a target of 10 with 3 remaining gives 7 collected. Without a nut condition the
    /// result is 0.
    /// </summary>
    public int GetNutCollectedCount() {
        if(nutsCondition == null) {
            return 0;
        }

        return nutsCondition.value - nutCountToCollect;
    }
}
