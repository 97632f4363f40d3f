/*
 * Keeps gem views on the board in step with the gem data and plays the board's gem animations and
 * blast effects. GetGemView hands out views from a reusable pool, and CreateGemView places each
 * one on a 70-unit grid and registers it in gemViews. Most other methods look views up in gemViews
 * by GemData, so a gem needs a view before it can be swapped, dropped, transformed or blown. The
 * removal methods take the entry out of gemViews before the view animates away. After that,
 * guarded lookups skip the gem and direct lookups throw. The effects are Unity tweens whose
 * onFinished handlers destroy the object or return it to its pool, then report back through
 * callbacks or QueueData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GemsLayer : MonoBehaviour
{
    /// <summary>
    /// Seconds per cell of straight-line distance for a color bomb ray. ShowColorBombBlast divides
    /// it by speedCoef.
    /// </summary>
    private const float COLOR_BLAST_TIME_PER_CELL = 0.13f;
    /// <summary>
    /// Seconds per cell of distance for a clew blast flight. BlowLine and BlowTripleCross also use
    /// it as the start delay of their fire tweens.
    /// </summary>
    private const float CLEW_BLAST_TIME_PER_CELL = 0.2f;

    [SerializeField]
    private GameObject gemViewPrefab;

    /// <summary>
    /// Each gem that has a live view maps to that view. Create replaces it and Clear empties it.
    /// Direct indexing throws KeyNotFoundException for a gem with no entry.
    /// </summary>
    public Dictionary<GemData, GemView> gemViews;

    /// <summary>
    /// Every view GetGemView has ever instantiated, active or not. Inactive ones are handed out
    /// again before any new one is made.
    /// </summary>
    private List<GemView> gemViewList = new List<GemView>();

    /// <summary>
    /// Returns the first inactive pooled view after activating it. If none is inactive, it
    /// instantiates the prefab under this layer and adds the result to the pool. Views hidden by
    /// SilentRemoveGem come back through this path.
    /// </summary>
    public GemView GetGemView()
    {
        foreach (var gemView in gemViewList)
        {
            if (!gemView.gameObject.activeSelf)
            {
                gemView.gameObject.SetActive(true);
                return gemView;
            }
        }

        var instance = Instantiate(gemViewPrefab) as GameObject;
        // Parenting to the layer makes the later localPosition values grid coordinates relative to
        // the board.
        instance.transform.parent = this.transform;

        var gemViewInstance = instance.GetComponent<GemView>();

        gemViewList.Add(gemViewInstance);

        return gemViewInstance;
    }

    /// <summary>
    /// Mouse items get no view: a MouseMechanics component is added to the play panel and null is
    /// returned, so callers cannot count on a view. Otherwise the view sits at (col*70, -row*70);
    /// col 2, row 3 gives (140, -210). The z value is 4 on a fettered cell and -1 otherwise.
    /// </summary>
    public GemView CreateGemView(GemData gem, int col, int row)
    {
        if (GemLibrary.instance.IsMouseItem(gem.libItem))
        {
            PlayPanel.instance.gameObject.AddComponent<MouseMechanics>().Load(gem.cell);
            return null;
        }
        var view = GetGemView();
        var cell = gem.cell;

        if (cell != null && cell.hasFetter)
        {
            view.transform.localPosition = new Vector3(col * 70, -row * 70, 4f);
        }
        else
        {
            view.transform.localPosition = new Vector3(col * 70, -row * 70, -1f);
        }

        // The start-bubble flag moves from the gem to the cell once, so a later view for the same
        // gem does not set it again.
        if (cell != null && gem.bubbleForStart)
        {
            cell.hasBubbleStartPosition = true;
            gem.bubbleForStart = false;
        }

        view.Load(gem);
        // Dictionary.Add throws ArgumentException if this gem already has a view.
        gemViews.Add(gem, view);
        view.ResetToNormalView();

        if (cell != null)
        {
            // Sphere and crystal cells raise the play panel's good or bad mechanics counters and
            // switch the view's look. One cell can do both.
            if (cell.hasSphere)
            {
                PlayPanel.instance.goodMechanics.count++;
                view.ChangeToSphereView();
            }

            if (cell.hasCrystall)
            {
                PlayPanel.instance.badMechanics.count++;
                view.ChangeToCrystallView();
            }

            if (cell.isMechanicsBody)
            {
                // On a mechanics body cell the child named "gem" is hidden, while the view itself
                // stays active and registered.
                view.transform.Find("gem").gameObject.SetActive(false);
            }

            if (cell.isNoExist)
            {
                // A nonexistent cell still gets a view first. DestroyGem then runs later through
                // InvokeAfterWaitFrame, so both the cell view and this view are removed after
                // creation has finished.
                this.InvokeAfterWaitFrame(() => DestroyGem(view), 2);
            }
        }

        return view;
    }

    /// <summary>
    /// Destroys the cell's view and this gem view, and drops them from cellsLayer.cellViews, the
    /// pool and gemViews. The cellViews indexer throws if the cell has no view.
    /// </summary>
    public void DestroyGem(GemView view)
    {
        Destroy(PlayPanel.instance.cellsLayer.cellViews[view.gem.cell].gameObject);
        PlayPanel.instance.cellsLayer.cellViews.Remove(view.gem.cell);
        gemViewList.Remove(view);
        gemViews.Remove(view.gem);
        Destroy(view.gameObject);
    }

    /// <summary>
    /// Starts a new dictionary, then builds a view for each gem in the current level data at its
    /// own cell's column and row. Views held by an earlier dictionary are not touched.
    /// </summary>
    public void Create()
    {
        gemViews = new Dictionary<GemData, GemView>();
        var list = LevelScene.levelData.gems.list;
        foreach (var gem in list)
        {
            CreateGemView(gem, gem.cell.col, gem.cell.row);
        }
    }

    /// <summary>
    /// Rebuilds views from saved level data and, in the same pass, collects timer bombs into a
    /// fresh TimerBombs list. It adds to the existing gemViews and does not create a new one.
    /// </summary>
    public void LoadFromSave(LevelData level)
    {
        var list = level.gems.list;
        level.TimerBombs = new List<GemData>();
        foreach (var gem in list)
        {
            if (GemLibrary.instance.IsTimerBombItem(gem.libItem))
            {
                level.TimerBombs.Add(gem);
            }
            CreateGemView(gem, gem.cell.col, gem.cell.row);
        }
    }

    public void VisibleSelection(GemData target, bool visible)
    {
        gemViews[target].ShowSelection(visible);
    }

    /// <summary>
    /// Moves both views by their grid offset toward each other. With primary at row 1, col 2 and
    /// secondary at row 1, col 3, dCol is 1: the primary gets dX 70 and the secondary -70. Only the
    /// secondary's animation receives callback, so this method hands it to AnimatePosition once.
    /// </summary>
    public void AnimateSwap(GemData primaryGem, GemData secondaryGem, System.Action callback, bool backMode = false, float timeAdjustment = 0f)
    {
        Action<GemView, int, int, System.Action> animateOneGem =
        (gemItem, dRow, dCol, cback) =>
        {
            var dX = dCol * 70;
            var dY = dRow * 70;

            gemItem.AnimatePosition(dX, dY, backMode, timeAdjustment, cback);
        };

        var primaryGemView = gemViews[primaryGem];
        var secondaryGemView = gemViews[secondaryGem];

        var dRow = secondaryGem.cell.row - primaryGem.cell.row;
        var dCol = secondaryGem.cell.col - primaryGem.cell.col;

        animateOneGem(primaryGemView, dRow, dCol, null);
        animateOneGem(secondaryGemView, -dRow, -dCol, callback);
    }

    /// <summary>
    /// Single-gem form: the offset is always one column, dX 70 and dY 0, and the callback goes with
    /// that one animation.
    /// </summary>
    public void AnimateSwap(GemData primaryGem, System.Action callback, bool backMode = false, float timeAdjustment = 0f)
    {
        Action<GemView, int, int, System.Action> animateOneGem =
        (gemItem, dRow, dCol, cback) =>
        {
            var dX = dCol * 70;
            var dY = dRow * 70;

            gemItem.AnimatePosition(dX, dY, backMode, timeAdjustment, cback);
        };

        var primaryGemView = gemViews[primaryGem];

        var dRow = 0;
        var dCol = 1;

        animateOneGem(primaryGemView, dRow, dCol, callback);
    }

    /// <summary>
    /// Gems without a view are ignored. The entry is removed before the blow animation starts, so
    /// later ContainsKey checks treat the gem as gone.
    /// </summary>
    public void BlowGem(GemData gem)
    {
        if (gemViews.ContainsKey(gem))
        {
            var view = gemViews[gem];
            gemViews.Remove(gem);
            view.BlowAndSelfRemove(PlayPanel.instance.ShowParts, null);
        }
    }

    /// <summary>
    /// Runs a GemFallProcessor for the gem now held by targetCell toward (col*70, row*70). When the
    /// processor calls animationsToFinish, the optional callback receives callbackCellData, not
    /// targetCell. If that gem has no view, nothing happens and the callback is never called.
    /// </summary>
    public void DropDownGem(CellData targetCell, Action<CellData> callback = null, CellData callbackCellData = null)
    {
        if (!gemViews.ContainsKey(targetCell.gem))
        {
            return;
        }

        Action animationsToFinish = () =>
        {
            if (callback != null) callback(callbackCellData);
        };

        var coordX = targetCell.col * 70;
        var coordY = targetCell.row * 70;

        var gemView = gemViews[targetCell.gem];

        var gemFallProcessor = new GemFallProcessor(targetCell.gem, gemView, coordX, coordY, 0, animationsToFinish, PlayPanel.instance.scene);

        gemFallProcessor.Start();
    }

    /// <summary>
    /// The view is looked up through targetCell.gem, so the gem data must already sit in the target
    /// cell when this is called. colorTransformFunc is passed straight on to the
    /// GemPortalFallProcessor.
    /// </summary>
    public void DropPortalGem(CellData sourceCell, CellData targetCell, Action<CellData> colorTransformFunc, Action<CellData> callback = null, CellData callbackCellData = null)
    {
        Action animationsToFinish = () =>
        {
            if (callback != null) callback(callbackCellData);
        };

        var gemView = gemViews[targetCell.gem];

        var processor = new GemPortalFallProcessor(sourceCell, targetCell, gemView, colorTransformFunc, animationsToFinish, PlayPanel.instance.scene);

        processor.Start();
    }

    /// <summary>
    /// This method takes row before col, while CreateGemView takes col before row, so the arguments
    /// are swapped on the way through.
    /// </summary>
    public void AddGem(GemData gem, int row, int col)
    {
        CreateGemView(gem, col, row);
    }

    public void ShowTransformation(GemData gem)
    {
        var gemView = gemViews[gem];
        gemView.ShowTransformation();
    }

    /// <summary>
    /// No animation. Deactivating the view makes it available to GetGemView again, and the
    /// dictionary entry is dropped before Cleanup.
    /// </summary>
    public void SilentRemoveGem(GemData gem)
    {
        var gemView = gemViews[gem];

        gemView.gameObject.SetActive(false);

        gemViews.Remove(gem);

        gemView.Cleanup();
    }


    /// <summary>
    /// Reuses the old gem's view for newGem. Bubble state is first copied into newGem's save data,
    /// then the view is cleaned, reloaded and stored under the new key. The indexer assignment
    /// overwrites any existing entry for newGem instead of throwing as Add would.
    /// </summary>
    public void TransformColor(GemData oldGem, GemData newGem)
    {

        if (oldGem.bubbleController != null)
        {
            newGem.bubbleSaveData = oldGem.bubbleController.GetSaveData();
        }
        var gemView = gemViews[oldGem];

        gemViews.Remove(oldGem);
        gemView.Cleanup();

        gemView.Load(newGem);
        gemViews[newGem] = gemView;
        gemView.gameObject.SetActive(true);
    }

    /// <summary>
    /// Same steps as BlowGem, with the same particle callback.
    /// </summary>
    public void CarryOutRune(GemData gem)
    {
        if (gemViews.ContainsKey(gem))
        {
            var view = gemViews[gem];
            gemViews.Remove(gem);
            view.BlowAndSelfRemove(PlayPanel.instance.ShowParts, null);
        }
    }

    public void TransferGemsToLayer(int layer)
    {
    }

    public void TransferGemsToLayer(List<GemData> gems, int layer)
    {
    }

    /// <summary>
    /// Sends each free view along a spiral around (centerX, -centerY). Views on fettered cells,
    /// guidable gems and mechanics bodies are skipped and not counted. The handler counts finishes
    /// down and calls callback when the count reaches zero. If no view qualifies, callback is not
    /// called from here.
    /// </summary>
    public void WhirlInShuffleGems(int centerX, int centerY, Action callback)
    {
        int count = 0;

        Action handler = () =>
        {
            count--;
            if (count == 0)
            {
                callback();
            }
        };

        // Forces stepFor positive. WhirlOutShuffleGems multiplies it by -1, so calling it after
        // this one runs its spirals with the opposite sign.
        GemView.stepFor = Math.Abs(GemView.stepFor);
        var center = new Vector3(centerX, 0);

        foreach (var keyValue in gemViews)
        {
            var gem = keyValue.Key;
            if (gem.cell.hasFetter || gem.libItem.isGuidable || gem.cell.isMechanicsBody)
            {
                continue;
            }
            var gv = gemViews[gem];
            gv.spiralPlay = true;
            gv.centr = new Vector2(centerX, -centerY);
            var current = new Vector3(gv.transform.localPosition.x - centerX, gv.transform.localPosition.y + centerY);
            // Vector3.Angle gives 0 to 180 degrees; the result is truncated to whole degrees and
            // then converted to radians. Offsets below the axis are mirrored to 2π minus that
            // angle so the full circle is covered. For example, an offset of (0, -70) with centerX
            // > 0 gives 90° → π/2 → 3π/2.
            gv.angle = (int)Vector3.Angle(center, current) * Mathf.PI / 180;

            if (current.y < 0)
            {
                gv.angle = (float)(2 * Math.PI - gv.angle);
            }
            // The in-spiral starts its time at 4π, while WhirlOutShuffleGems starts at 0.
            gv.time = 4 * Math.PI;

            // Step is half the distance from the view to the spiral center.
            gv.Step = Vector3.Distance(gv.centr, gv.transform.localPosition) / 2;
            ++count;
            gv.AnimateSpiral(handler);
        }
    }

    /// <summary>
    /// Spirals the same set of views back out toward their cells and calls ReAddGems before
    /// callback once every counted spiral has finished. The same counting rules as
    /// WhirlInShuffleGems apply.
    /// </summary>
    public void WhirlOutShuffleGems(int centerX, int centerY, Action callback)
    {
        int count = 0;

        Action handler = () =>
        {
            count--;
            if (count == 0)
            {
                ReAddGems();
                callback();
            }
        };

        GemView.stepFor *= (-1);
        var center = new Vector3(centerX, 0);
        foreach (var keyValue in gemViews)
        {
            var gem = keyValue.Key;
            if (gem.cell.hasFetter || gem.libItem.isGuidable || gem.cell.isMechanicsBody)
            {
                continue;
            }
            var dX = gem.cell.col * 70;
            var dY = gem.cell.row * 70;

            var gv = gemViews[gem];
            gv.spiralPlay = true;
            gv.centr = new Vector2(centerX, -centerY);
            var toX = dX;
            // The target y is row*70 plus twice the current local y, truncated to an int before
            // doubling. For row 2 and current y -140, toY = 140 + (-280) = -140.
            var toY = dY + (int)gv.gameObject.transform.localPosition.y * 2;
            gv.tempToPos = new Vector3(toX, toY);
            var current = new Vector3(gv.tempToPos.x - centerX, gv.tempToPos.y + centerY);
            gv.angle = (int)Vector3.Angle(center, current) * Mathf.PI / 180;
            if (current.y < 0)
            {
                gv.angle = (float)(2 * Math.PI - gv.angle);
            }
            gv.time = 0;

            // Here Step is half the distance from the current position to the computed target, not
            // to the center.
            gv.Step = Vector3.Distance(gv.tempToPos, gv.transform.localPosition) / 2;
            ++count;
            gv.AnimateSpiral(handler);
        }
    }

    public void ReAddGems()
    {
    }

    /// <summary>
    /// Places the ghost-fire effect on the parent, 15 units above the target cell's grid point and
    /// at z -100, drawn at sorting order 1. After 0.5 through the Invoke extension, it destroys the
    /// effect and then calls callback.
    /// </summary>
    public void AnimateGhostFireHit(CellData targetCell, Action callback)
    {
        var ghostFire = Instantiate(ContentHelper.instance.specialEffect.boostGhostFireHit);
        ghostFire.parent = transform.parent;

        var coordX = targetCell.col * 70;
        var coordY = targetCell.row * 70;

        ghostFire.localPosition = new Vector3(coordX, -coordY + 15f, -100f);
        ghostFire.localScale = new Vector3(50f, 50f, 1f);

        ghostFire.GetComponent<SpriteRenderer>().sortingOrder = 1;

        Action handler = () =>
        {
            Destroy(ghostFire.gameObject);
            callback();
        };

        this.Invoke(0.5f, handler);
    }

    /// <summary>
    /// Same offsets as AnimateSwap, but with no back mode or time adjustment, and the secondary's
    /// animation, which carries callback, is started first.
    /// </summary>
    public void AnimateMovingGemsSwap(GemData primaryGem, GemData secondaryGem, System.Action callback)
    {
        Action<GemView, int, int, System.Action> animateOneGem =
        (gemItem, dRow, dCol, cback) =>
        {
            var dX = dCol * 70;
            var dY = dRow * 70;

            gemItem.AnimatePosition(dX, dY, false, 0f, cback);
        };

        var primaryGemView = gemViews[primaryGem];
        var secondaryGemView = gemViews[secondaryGem];

        var dRow = secondaryGem.cell.row - primaryGem.cell.row;
        var dCol = secondaryGem.cell.col - primaryGem.cell.col;

        animateOneGem(secondaryGemView, -dRow, -dCol, callback);
        animateOneGem(primaryGemView, dRow, dCol, null);
    }

    /// <summary>
    /// Cleans every registered view and empties the dictionary. The views stay in the pool list and
    /// are not deactivated here.
    /// </summary>
    public void Clear()
    {
        foreach (var gem in gemViews.Values)
        {
            gem.Cleanup();
        }

        gemViews.Clear();
    }

    /// <summary>
    /// Gems without a view are ignored.
    /// </summary>
    public void ShowHint(GemData gem)
    {
        if (gemViews.ContainsKey(gem))
        {
            gemViews[gem].ShowHint();
        }
    }

    /// <summary>
    /// Plays the line sound and sends two fire effects from mainCell in opposite directions. Each
    /// travels 500 units in 0.6 seconds after a CLEW_BLAST_TIME_PER_CELL delay and destroys itself
    /// when done. The +0.5 and -35 cancel out: col 2, row 1 gives coordX 175 and coordY 105, so
    /// center is (140, -70, -10), the same grid point a gem view uses.
    /// </summary>
    public void BlowLine(CellData mainCell, bool isVertical)
    {

        AudioManager.instance.Play("destroy_1_lines", false, null);

        var cellWidth = 70f;
        var coordX = (mainCell.col + 0.5f) * cellWidth;
        var coordY = (mainCell.row + 0.5f) * cellWidth;

        var center = new Vector3(coordX - 35f, -coordY + 35f, -10f);

        // A vertical line keeps the effect unrotated; a horizontal one turns it 90 degrees.
        var rotate = isVertical ? 0 : 90;

        var fireSkinSource = Resources.Load<GameObject>("SpecialEffects/polosatic_Fire");
        var fireSkin1 = Instantiate(fireSkinSource) as GameObject;
        fireSkin1.transform.parent = this.transform.parent;
        fireSkin1.transform.localScale = GemView.SCALE_VECTOR;
        fireSkin1.transform.localPosition = center;
        fireSkin1.transform.rotation = Quaternion.identity;
        fireSkin1.transform.Rotate(0f, 0f, rotate);

        var tweener1 = fireSkin1.gameObject.AddComponent<TweenPosition>();
        // ignoreTimeScale false makes the tween follow Time.timeScale.
        tweener1.eventReceiver = this.transform.parent.gameObject;
        tweener1.ignoreTimeScale = false;
        EventDelegate.Add(tweener1.onFinished, () =>
        {
            Destroy(fireSkin1);
        });

        tweener1.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        tweener1.style = UITweener.Style.Once;
        tweener1.from = center;
        tweener1.to = center + (isVertical ? new Vector3(0f, 500f, 0f) : new Vector3(500f, 0f, 0f));
        tweener1.duration = 0.6f;
        tweener1.delay = CLEW_BLAST_TIME_PER_CELL;
        tweener1.PlayForward();

        var fireSkin2 = Instantiate(fireSkinSource) as GameObject;
        fireSkin2.transform.parent = this.transform.parent;
        fireSkin2.transform.localScale = GemView.SCALE_VECTOR;
        fireSkin2.transform.localPosition = center;
        fireSkin2.transform.rotation = Quaternion.identity;
        fireSkin2.transform.Rotate(0f, 0f, rotate);

        var tweener2 = fireSkin2.gameObject.AddComponent<TweenPosition>();
        tweener2.eventReceiver = this.transform.parent.gameObject;
        tweener2.ignoreTimeScale = false;
        EventDelegate.Add(tweener2.onFinished, () =>
        {
            Destroy(fireSkin2);
        });

        tweener2.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        tweener2.style = UITweener.Style.Once;
        tweener2.from = center;
        tweener2.to = center - (isVertical ? new Vector3(0f, 500f, 0f) : new Vector3(500f, 0f, 0f));
        tweener2.duration = 0.6f;
        tweener2.delay = CLEW_BLAST_TIME_PER_CELL;
        tweener2.PlayForward();
    }

    /// <summary>
    /// Activates the view's bomb_boom child, plays its tk2d animation and hides the child when the
    /// animation completes. Assigning AnimationCompleted replaces any earlier handler. mainCell.gem
    /// must have a view.
    /// </summary>
    public void BlowBomb(CellData mainCell)
    {
        var view = gemViews[mainCell.gem];
        {
            view.transform.Find("bomb_boom").gameObject.SetActive(true);
        }
        var animator = view.transform.Find("bomb_boom").GetComponent<tk2dSpriteAnimator>();
        animator.AnimationCompleted = (sprite, clip) =>
        {
            view.transform.Find("bomb_boom").gameObject.SetActive(false);
        };

        animator.Play();
    }

    /// <summary>
    /// Same sequence as BlowBomb, using the bomb_big_boom child.
    /// </summary>
    public void BlowBigBomb(CellData mainCell)
    {
        var view = gemViews[mainCell.gem];
        {
            view.transform.Find("bomb_big_boom").gameObject.SetActive(true);
        }
        var animator = view.transform.Find("bomb_big_boom").GetComponent<tk2dSpriteAnimator>();
        animator.AnimationCompleted = (sprite, clip) =>
        {
            view.transform.Find("bomb_big_boom").gameObject.SetActive(false);
        };

        animator.Play();
    }

    /// <summary>
    /// Two BlowLine calls, so the line sound is played twice.
    /// </summary>
    public void BlowCross(CellData mainCell)
    {
        BlowLine(mainCell, false);
        BlowLine(mainCell, true);
    }

    /// <summary>
    /// Runs the same two-effect sequence as BlowLine with a different prefab, both vertically and
    /// horizontally, while playing its own sound only once.
    /// </summary>
    public void BlowTripleCross(CellData mainCell)
    {
        AudioManager.instance.Play("destroy_3_lines", false, null);
        Action<bool> blowLine = (isVertical) =>
        {
            var cellWidth = 70f;
            var coordX = (mainCell.col + 0.5f) * cellWidth;
            var coordY = (mainCell.row + 0.5f) * cellWidth;

            var center = new Vector3(coordX - 35f, -coordY + 35f, -10f);

            var rotate = isVertical ? 0 : 90;

            var fireSkinSource = Resources.Load<GameObject>("SpecialEffects/polosatic_3Fire");
            var fireSkin1 = Instantiate(fireSkinSource) as GameObject;
            fireSkin1.transform.parent = this.transform.parent;
            fireSkin1.transform.localScale = GemView.SCALE_VECTOR;
            fireSkin1.transform.localPosition = center;
            fireSkin1.transform.rotation = Quaternion.identity;
            fireSkin1.transform.Rotate(0f, 0f, rotate);

            var tweener1 = fireSkin1.gameObject.AddComponent<TweenPosition>();
            tweener1.eventReceiver = this.transform.parent.gameObject;
            tweener1.ignoreTimeScale = false;
            EventDelegate.Add(tweener1.onFinished, () =>
            {
                Destroy(fireSkin1);
            });

            tweener1.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
            tweener1.style = UITweener.Style.Once;
            tweener1.from = center;
            tweener1.to = center + (isVertical ? new Vector3(0f, 500f, 0f) : new Vector3(500f, 0f, 0f));
            tweener1.duration = 0.6f;
            tweener1.delay = CLEW_BLAST_TIME_PER_CELL;
            tweener1.PlayForward();

            var fireSkin2 = Instantiate(fireSkinSource) as GameObject;
            fireSkin2.transform.parent = this.transform.parent;
            fireSkin2.transform.localScale = GemView.SCALE_VECTOR;
            fireSkin2.transform.localPosition = center;
            fireSkin2.transform.rotation = Quaternion.identity;
            fireSkin2.transform.Rotate(0f, 0f, rotate);

            var tweener2 = fireSkin2.gameObject.AddComponent<TweenPosition>();
            tweener2.eventReceiver = this.transform.parent.gameObject;
            tweener2.ignoreTimeScale = false;
            EventDelegate.Add(tweener2.onFinished, () =>
            {
                Destroy(fireSkin2);
            });

            tweener2.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
            tweener2.style = UITweener.Style.Once;
            tweener2.from = center;
            tweener2.to = center - (isVertical ? new Vector3(0f, 500f, 0f) : new Vector3(500f, 0f, 0f));
            tweener2.duration = 0.6f;
            tweener2.delay = CLEW_BLAST_TIME_PER_CELL;
            tweener2.PlayForward();
        };

        blowLine(true);
        blowLine(false);
    }

    /// <summary>
    /// The duration is the straight-line distance in cells times 0.13, divided by speedCoef. From
    /// col 0, row 0 to col 3, row 4 the distance is 5, giving 0.65 seconds at speedCoef 1. When
    /// data is given, completion sets data.OtherParam to 1 and callback is not called.
    /// </summary>
    public void ShowColorBombBlast(CellData startCell, CellData targetCell, Action<CellData> callback, bool blastRay, bool oneBlast, float speedCoef = 1f, QueueData data = null)
    {
        float coordStartX = (startCell.col + 0.5f) * 70f;
        float coordStartY = (startCell.row + 0.5f) * 70f;

        float coordTargetX = (targetCell.col + 0.5f) * 70f;
        float coordTargetY = (targetCell.row + 0.5f) * 70f;

        float targetColSubStartCol = targetCell.col - startCell.col;
        float targetColSubStartColPow2 = targetColSubStartCol * targetColSubStartCol;

        float targetRowSubStartRow = targetCell.row - startCell.row;
        float targetRowSubStartRowPow2 = targetRowSubStartRow * targetRowSubStartRow;

        var deltaSum = Math.Sqrt(targetColSubStartColPow2 + targetRowSubStartRowPow2);

        float time = (float)deltaSum * COLOR_BLAST_TIME_PER_CELL / speedCoef;

        if (blastRay)
        {
            // Same-cell rays have zero length, so the ray ends at once.
            if (startCell == targetCell)
            {
                Debug.Log("fdsfd == ");
                if (data != null) {
                    data.OtherParam = 1f;
                } else {
                callback(targetCell);
                }
                return;
            }

            var blast = Instantiate(Resources.Load<GameObject>("SpecialEffects/ColorBomb_Ray")) as GameObject;
            blast.transform.parent = this.transform.parent;
            blast.transform.localScale = Vector3.zero;
            blast.transform.localPosition = new Vector3(coordStartX - 35f, -coordStartY + 35f, -10f);
            // Atan2 gives the angle in degrees in board coordinates. The rotation is negated
            // because positions are drawn with y flipped.
            var angle = Math.Atan2(coordTargetY - coordStartY, coordTargetX - coordStartX) / Math.PI * 180;
            blast.transform.rotation = Quaternion.identity;
            blast.transform.Rotate(0f, 0f, -(float)angle);

            // The x scale is the distance in cells times 70, divided by 512. A distance of 5 gives
            // 350/512 ≈ 0.68, reached linearly over the computed duration.
            var targetScale = new Vector3((float)(deltaSum * 70 / 512), 0.7f, 1f);

            var tweener = blast.gameObject.AddComponent<TweenScale>();
            tweener.ResetToBeginning();
            EventDelegate.Add(tweener.onFinished, () =>
            {
                Destroy(blast);
                if (data != null) {
                    data.OtherParam = 1f;
                } else {
                callback(targetCell);
                }
            });

            tweener.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
            tweener.style = UITweener.Style.Once;
            tweener.from = Vector3.zero;
            tweener.to = targetScale;
            tweener.duration = time;
            tweener.PlayForward();
        }
        else
        {
            // Without a ray, the callback fires at once, with startCell if oneBlast is set and
            // targetCell otherwise. data is ignored in this branch.
            if (oneBlast)
            {
                callback(startCell);
            }
            else
            {
                callback(targetCell);
            }
        }
    }

    /// <summary>
    /// Takes a blast from the clew color's pool and moves it from the start cell's grid point to
    /// the target's over 0.2 seconds per cell of straight-line distance. On finishing it reports
    /// through data or callback, then pushes the blast back to the pool.
    /// </summary>
    public void ShowClewBlast(CellData startCell, ColorLibItem clewColor, CellData targetCell, Action<CellData> callback, QueueData data = null)
    {
        float coordStartX = (startCell.col + 0.5f) * 70f;
        float coordStartY = (startCell.row + 0.5f) * 70f;

        float coordTargetX = (targetCell.col + 0.5f) * 70f;
        float coordTargetY = (targetCell.row + 0.5f) * 70f;

        float targetColSubStartCol = targetCell.col - startCell.col;
        float targetColSubStartColPow2 = targetColSubStartCol * targetColSubStartCol;

        float targetRowSubStartRow = targetCell.row - startCell.row;
        float targetRowSubStartRowPow2 = targetRowSubStartRow * targetRowSubStartRow;

        var deltaSum = Math.Sqrt(targetColSubStartColPow2 + targetRowSubStartRowPow2);

        float time = (float)deltaSum * CLEW_BLAST_TIME_PER_CELL;

        var blastPool = ContentHelper.instance.GetColor(clewColor).clew.blastHelper;
        var blast = blastPool.Pop();
        blast.transform.parent = this.transform.parent;
        blast.transform.localScale = GemView.SCALE_VECTOR;
        blast.transform.localPosition = new Vector3(coordStartX - 35, -coordStartY + 35, -5f);
        var angle = Math.Atan2(coordTargetY - coordStartY, coordTargetX - coordStartX) / Math.PI * 180;
        blast.transform.rotation = Quaternion.identity;
        blast.transform.Rotate(0f, 0f, -(float)angle);
        blast.Play();

        var tweener = blast.gameObject.AddComponent<TweenPosition>();
        tweener.ResetToBeginning();
        tweener.eventReceiver = this.transform.parent.gameObject;
        tweener.ignoreTimeScale = false;
        EventDelegate.Add(tweener.onFinished, () =>
        {
            if (data != null) {
                data.OtherParam = 1f;
            } else {
                callback(targetCell);
            }
            blastPool.Push(blast);
        });

        tweener.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        tweener.style = UITweener.Style.Once;
        tweener.from = new Vector3(coordStartX - 35, -coordStartY + 35, -5);
        tweener.to = new Vector3(coordTargetX - 35, -coordTargetY + 35, -5);
        tweener.duration = time;
        tweener.PlayForward();
    }

    /// <summary>
    /// The duration is 0.18 seconds per cell of row-plus-column distance to the destination. From
    /// row 5, col 2 to row 0, col 2 that is 5 cells, or 0.9 seconds. deltaRow is checked before
    /// deltaCol and only decides the effect's rotation; every branch builds the same from and to
    /// positions.
    /// </summary>
    public void BlowCoin(CellData coinCell, int deltaRow, int deltaCol, int destRow, int destCol)
    {
        var coordX = coinCell.col * 70;
        var coordY = coinCell.row * 70;

        var destX = destCol * 70;
        var destY = destRow * 70;

        var deltaRowAbs = Math.Abs(destRow - coinCell.row);
        var deltaColAbs = Math.Abs(destCol - coinCell.col);

        var deltaSum = deltaRowAbs + deltaColAbs;

        float time = (float)deltaSum * 0.18f;

        Vector3 fromPos;
        Vector3 toPos;

        int rotate = 0;
        if (deltaRow < 0)
        {
            rotate = 90;
            fromPos = new Vector3(coordX, -coordY, -9f);
            toPos = new Vector3(destX, -destY, -9f);
        }
        else if (deltaRow > 0)
        {
            rotate = -90;
            fromPos = new Vector3(coordX, -coordY, -9f);
            toPos = new Vector3(destX, -destY, -9f);
        }
        else if (deltaCol > 0)
        {
            rotate = 180;
            fromPos = new Vector3(coordX, -coordY, -9f);
            toPos = new Vector3(destX, -destY, -9f);
        }
        else
        {
            rotate = 0;
            fromPos = new Vector3(coordX, -coordY, -9f);
            toPos = new Vector3(destX, -destY, -9f);
        }

        var boomMC = Instantiate(ContentHelper.instance.specialEffect.MagicWaveKommet);
        boomMC.transform.parent = this.transform.parent;
        boomMC.transform.localScale = new Vector3(100f, 100f, 1f);
        boomMC.transform.localPosition = fromPos;
        boomMC.transform.rotation = Quaternion.identity;
        boomMC.transform.Rotate(0f, 0f, -rotate);

        var tweener = boomMC.gameObject.AddComponent<TweenPosition>();
        tweener.duration = time;
        tweener.from = boomMC.transform.localPosition;
        tweener.to = toPos;
        tweener.eventReceiver = this.transform.parent.gameObject;
        // The effect is deactivated rather than destroyed when its tween ends.
        EventDelegate.Add(tweener.onFinished, () => boomMC.gameObject.SetActive(false));
    }

    /// <summary>
    /// Same removal as BlowGem, but BlowAndSelfRemove gets no particle callback.
    /// </summary>
    public void BirdFly(GemData gem)
    {
        if (gemViews.ContainsKey(gem))
        {
            var view = gemViews[gem];
            gemViews.Remove(gem);
            view.BlowAndSelfRemove(null, null);
        }
    }

    /// <summary>
    /// Hides the view's timer_bomb child, spawns the boom effect at the gem's grid point, pauses
    /// the play panel and runs callBack after 1.25. The gem must have a view.
    /// </summary>
    public void BlowTimerBomb(Action callBack, GemData gem)
    {
        var coordX = gem.cell.col * 70;
        var coordY = gem.cell.row * 70;

        gemViews[gem].transform.Find("timer_bomb").gameObject.SetActive(false);

        var boom = Instantiate(ContentHelper.instance.specialEffect.timerBombBoom);
        boom.transform.parent = this.transform.parent;
        boom.transform.localScale = new Vector3(100f, 100f);
        boom.transform.localPosition = new Vector3(coordX, -coordY, -10f);

        PlayPanel.instance.Pause();

        this.Invoke(1.25f, callBack);
    }

    /// <summary>
    /// Snaps the view to its cell's grid point. z is 4 on a fettered cell unless the gem is a timer
    /// bomb, otherwise -1.
    /// </summary>
    public void LandGem(GemData target)
    {
        var coordX = target.cell.col * 70;
        var coordY = target.cell.row * 70;

        var gemView = gemViews[target];

        gemView.gameObject.transform.localPosition = new Vector3(coordX, -coordY, target.cell.hasFetter && target.libItem.id != GemLibrary.ID_TIMER_BOMB ? 4f : -1f);
    }

    /// <summary>
    /// The dictionary indexer throws for a gem with no entry, so the null check only catches a
    /// stored null view.
    /// </summary>
    public void BounceGem(GemData target, float landSpeed)
    {
        var gemView = gemViews[target];
        if (gemView != null)
        {
            var processor = new GemBounceProcessor(gemView, landSpeed);
            gemView.AnimateBounce(processor);
        }
    }

    /// <summary>
    /// Unlike BlowGem there is no ContainsKey guard, so the gem must have a view. onClearCallback
    /// is passed to BlowAndSelfRemove.
    /// </summary>
    public void NutFlyOutAndRemove(GemData gem, Action onClearCallback = null)
    {
        var view = gemViews[gem];
        gemViews.Remove(gem);
        view.BlowAndSelfRemove(PlayPanel.instance.ShowParts, onClearCallback);
    }
}
