/*
 * Data for one gem on the board: its library kind, colour, line orientation, blast radius and
 * owning cell. The Load methods set it to a given gem kind, Transform changes its kind, and three
 * counters lock the gem against hits, recolouring or moving cells. RestoreFromSave reads a
 * GemDataSaver snapshot back in.
 */
using UnityEngine;
using ZalmeNex;

public class GemData {

    private GemLibrary gemLibrary;
    public GemData() {
        gemLibrary = GemLibrary.instance;
    }
    public bool isPregenerated = true;

    public GemLibItem libItem { get; set; }

    public ColorLibItem color { get; set; }

    public bool isVertical { get; set; }

    public int blowRadius { get; private set; }

    public CellData cell { get; set; }

    public bool isFixed { get; set; }

    public float fallSpeed { get; set; }

    public int lastTransformTimeStamp { get; private set; }

	public bool containsExtraTime { get; private set; }

    public void LoadSimple(ColorLibItem color, bool containsExtraTime = false) {
        libItem = gemLibrary.simpleItem;
        this.color = color;
		this.containsExtraTime = containsExtraTime;
    }

	public void LoadMovableGarbage() {
		libItem = gemLibrary.movableGarbage;
		color = null;
	}


	public void LoadAntilineGarbage() {
		libItem = gemLibrary.antilineGarbage;
		color = null;
	}

    /// <summary>
    /// These two need a view already registered for this gem in the gems layer. They return this so
    /// the calls can be chained.
    /// </summary>
    public GemData LoadSphere(){
        PlayPanel.instance.gemsLayer.gemViews[this].ChangeToSphereView();
        return this;
    }

    public GemData LoadCrystall(){
        PlayPanel.instance.gemsLayer.gemViews[this].ChangeToCrystallView();
        return this;
    }

    public void LoadBird(ColorLibItem color) {
        libItem = gemLibrary.birdItem;
        this.color = color;
    }

    public void LoadTimerBomb(ColorLibItem color) {
        libItem = gemLibrary.timerBombItem;
        this.color = color;
    }

    public void loadNut(int nutLibItemID) {
        IsNut = true;
        libItem = gemLibrary.GetItem(nutLibItemID);
        // Nuts get a colour from NutManager for their item, not one passed in.
        color = NutManager.Instance.GetVirtulColorForNut(libItem.id);
    }

    /// <summary>
    /// A gem value of 0 means a plain simple gem. A bubble is loaded as a simple gem with
    /// bubbleForStart set. Colour is read only for coloured kinds, orientation only for line kinds,
    /// and radius 1 is set only for bomb kinds.
    /// </summary>
    public void LoadFromCustomFillStruct(CustomFillColorStruct customFillStruct) {
        if (customFillStruct.gem != 0) {
            libItem = GemLibrary.instance.GetItem(customFillStruct.gem);
        }
        else {
            libItem = gemLibrary.simpleItem;
        }

        if (GemLibrary.instance.IsBubbleItem(libItem)) {
            libItem = gemLibrary.simpleItem;
            bubbleForStart = true;
        }

        if (libItem.isColored) {
            color = ColorLibrary.instance.GetItem(customFillStruct.color);
        }
        if (gemLibrary.IsLineItem(libItem)) {
            isVertical = customFillStruct.isVerticalLine;
        }
        if (gemLibrary.IsBombItem(libItem)) {
            blowRadius = 1;
        }
    }

    public void LoadColorBomb() {
        libItem = gemLibrary.colorBombItem;
    }

    public void LoadRune(GemLibItem runeGemLibItem) {
        libItem = runeGemLibItem;
    }

    public void LoadCoin() {
        libItem = gemLibrary.coinItem;
    }

    public void LoadClew(ColorLibItem color) {
        libItem = gemLibrary.clewItem;
        this.color = color;
    }

	public bool IsNut {
		get;
		set;
	}

    public void SwapCellWith(GemData other) {
        var temp = cell;
        cell = other.cell;
        other.cell = temp;
    }

    /// <summary>
    /// The timestamp marks when the gem last changed kind. Colour is dropped only for a color bomb,
    /// and blowRadius is reset to 1 only for bombs; other kinds keep their previous values.
    /// </summary>
    public virtual void Transform(GemLibItem targetlibItem, bool isVertical = false) {
		lastTransformTimeStamp = PFExtension.GetTimestamp();
		libItem = targetlibItem;
        this.isVertical = isVertical;
        if (gemLibrary.IsColorBombItem(targetlibItem)) {
            color = null;
        }
        if (gemLibrary.IsBombItem(targetlibItem)) {
            blowRadius = 1;
        }
    }
    public void ChangeColor(ColorLibItem color){
        this.color = color;
    }
    /// <summary>
    /// Each lock is a counter, so nested holders can overlap: the gem stays locked while any Add
    /// call is still unmatched by a Remove call.
    /// </summary>
    int hitLockCount;

    public void AddHitLock() {
        hitLockCount++;
    }

    public void RemoveHitLock() {
        hitLockCount--;
    }

    public bool isHitLocked {
        get {
            return hitLockCount > 0;
        }
    }

    int colorLockCount;

    public void AddColorLock() {
        colorLockCount++;
    }

    public void RemoveColorLock() {
        colorLockCount--;
    }

    public bool isColorLocked {
        get {
            return colorLockCount > 0;
        }
    }

    int cellLockCount;

    public void AddCellLock() {
        cellLockCount++;
    }

    public void RemoveCellLock() {
        cellLockCount--;
    }

    public bool isCellLocked {
        get {
            return cellLockCount > 0;
        }
    }

    /// <summary>
    /// Sets the radius to 2 no matter what it was before.
    /// </summary>
    public void ExtendBlowRadius() {
        blowRadius = 2;
    }

    public void Cleanup() {
        libItem = null;
        color = null;
        cell = null;
    }


    public bool denyScore;
    public int turnsTillExplosion;
    public bool skipNextturnsTillExplosionUpdate;

    /// <summary>
    /// Restores only the fields GemDataSaver captures. Lock counters, nut and extra-time flags and
    /// timer fields keep their current values.
    /// </summary>
    public void RestoreFromSave(GemDataSaver savedGem) {
        libItem = savedGem.libItem;
        cell = savedGem.cell;
        color = savedGem.color;
        isVertical = savedGem.isVertical;
        blowRadius = savedGem.blowRadius;
        bubbleSaveData = savedGem.bubbleSaveData;
    }

    public BubbleController bubbleController;
    public BubbleSaveData bubbleSaveData;

    public bool bubbleForStart;
}
