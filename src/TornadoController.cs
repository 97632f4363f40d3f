using System;

using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Runs a tornado on the match board. The neighbors of a center cell that hold a gem or fog are
/// rotated one step around it, then matches are checked. The animation has three phases chained
/// through the shared counter gemAnimEnd: views move radially onto a common circle, rotate around
/// the center, then move to their exact spots. Each phase starts only after gemTotalCount callbacks
/// have arrived. The delay and period counters decide when an action is allowed and what the center
/// cell shows.
/// </summary>
public class TornadoController
{
    private int tornadoPeriodCounter;
    private int tornadoDelayCounter;

    private List<CellData> cellNeighborsList = new List<CellData>();
    private List<GemData> gemNeighborsList = new List<GemData>();
    private List<CellData> newCellOrderList = new List<CellData>();
    private List<Vector3> newCellOrderPositionList = new List<Vector3>();

    private List<CellData> tornadoFogCellDataList;
    private List<CellData> tornadoFogCellDataNewOrderList;

    private Vector3 centerPoint;
    private CellData centerCell;
    private CellView centerCellView;
    private GemData firstGem;

    private int gemTotalCount;
    private int gemAnimEnd;

    private Action OnRotationDoneCallback;

    public TornadoController(CellData centCell, Action onRotationDoneCallback)
    {
        OnRotationDoneCallback = onRotationDoneCallback;
        // Only the delay comes from the level; the period counter starts at 0 until SetCounters
        // restores saved values.
        tornadoDelayCounter = PlayPanel.instance.level.levelLib.tornadoDelay;
        SetCenterCell(centCell);
    }

    public void SetCounters(int period, int delay)
    {
        tornadoPeriodCounter = period;
        tornadoDelayCounter = delay;
        UpdateCounterText();
    }

    public void SetCenterCell(CellData centCell)
    {
        centerCell = centCell;
        centerCellView = PlayPanel.instance.cellsLayer.cellViews[centCell];
        UpdateCounterText();
    }

    /// <summary>
    /// The order is period then delay, the same order SetCounters takes, so saved values
    /// round-trip.
    /// </summary>
    public int[] GetValuesForSave()
    {
        return new int[2] { tornadoPeriodCounter, tornadoDelayCounter };
    }

    public void DoTornadoAction()
    {
        if (!CanMakeAction())
        {
            return;
        }

        // Fresh lists for each action, so nothing from the previous rotation carries into this
        // one.
        cellNeighborsList = new List<CellData>();
        gemNeighborsList = new List<GemData>();
        newCellOrderList = new List<CellData>();
        newCellOrderPositionList = new List<Vector3>();
        tornadoFogCellDataList = new List<CellData>();
        tornadoFogCellDataNewOrderList = new List<CellData>();

        centerPoint = centerCellView.transform.localPosition;

        foreach (CellData cd in centerCell.GetNeighborsList(false))
        {
            if (CanTornadoMoveCell(cd))
            {
                cellNeighborsList.Add(cd);
                if (cd.gem != null)
                {
                    gemNeighborsList.Add(cd.gem);
                }
            }
        }

        // This counts cells, not gems. Every movable cell, fog-only ones included, sends exactly
        // one callback per phase, and each phase waits for this many.
        gemTotalCount = cellNeighborsList.Count;

        if (gemTotalCount == 0)
        {
            tornadoPeriodCounter = 0;
            // Nothing to move: the rotation is done at once, so the owner's lock is released.
            if (OnRotationDoneCallback != null)
            {
                OnRotationDoneCallback();
            }
            return;
        }

        gemAnimEnd = 0;

        // Saved because ChangeGemsAndCells overwrites the first cell's gem before index 0 is
        // handled.
        firstGem = cellNeighborsList[0].gem;
        // Builds the target order by shifting one step: neighbor i goes to neighbor i+1's cell and
        // position, and the last wraps to neighbor 0. E.g. neighbors A, B, C give the order B, C,
        // A.
        for (int i = 1; i < cellNeighborsList.Count; i++)
        {
            newCellOrderList.Add(cellNeighborsList[i]);

            Vector3 destPosition = PlayPanel.instance.cellsLayer.cellViews[cellNeighborsList[i]].transform.localPosition;
            destPosition.z = 0;
            newCellOrderPositionList.Add(destPosition);
        }

        newCellOrderList.Add(cellNeighborsList[0]);
        Vector3 dPosition = PlayPanel.instance.cellsLayer.cellViews[cellNeighborsList[0]].transform.localPosition;
        dPosition.z = 0;
        newCellOrderPositionList.Add(dPosition);

        // Moved gem views go to layer 1 for the animation and return to layer 0 once all movement
        // ends.
        PlayPanel.instance.gemsLayer.TransferGemsToLayer(gemNeighborsList, 1);

        MoveCellsToCirclePosition();
    }

    /// <summary>
    /// During the delay, the turns left in the delay are shown; after it, the turns left in the
    /// period. A 1 is hidden unless the delay is at 1. E.g. period 5 with counter 3 shows 2, and
    /// counter 4 shows nothing.
    /// </summary>
    private string FormTornadoCounterText()
    {
        string s = string.Empty;

        int count = 0;

        if (tornadoDelayCounter > 0)
        {
            count = tornadoDelayCounter;
        }
        else if (tornadoPeriodCounter < PlayPanel.instance.level.levelLib.tornadoPeriod)
        {
            count = PlayPanel.instance.level.levelLib.tornadoPeriod - tornadoPeriodCounter;
        }

        if (count > 1 || tornadoDelayCounter == 1)
        {
            s = count.ToString();
        }

        return s;
    }

    public void UpdateCounterText()
    {
        if (centerCellView != null)
        {
            centerCellView.SetTornadoCounterText(FormTornadoCounterText());
        }
    }

    /// <summary>
    /// Period counting starts only once the delay is below 1, and the delay stops at -1. E.g. from
    /// delay 2, calls leave 1, then 0, then -1 with period 1, and after that only the period grows.
    /// </summary>
    public void UpdateCounters()
    {
        if (tornadoDelayCounter < 1)
        {
            tornadoPeriodCounter++;
        }

        if (tornadoDelayCounter >= 0)
        {
            tornadoDelayCounter--;
        }
    }

    /// <summary>
    /// Returns the radius all views gather on. It is the mean of the first target's distance and
    /// the first distance that differs from it, or that first distance when all targets are equally
    /// far. E.g. distances 100, 100, 86 give 93.
    /// </summary>
    private float FindAverageCellDistanceFromCenter(Vector3 centerPoint)
    {
        float averageDistance = 0;

        if (newCellOrderPositionList != null && newCellOrderPositionList.Count > 0)
        {
            float minDist = 0;
            float maxDist = 0;
            float tempDist = 0;
            float tempMinDist = (newCellOrderPositionList[0] - centerPoint).magnitude;

            averageDistance = tempMinDist;

            foreach (Vector3 item in newCellOrderPositionList)
            {
                tempDist = (item - centerPoint).magnitude;

                if (tempDist > tempMinDist)
                {
                    maxDist = tempDist;
                    minDist = tempMinDist;
                    break;
                }
                else if (tempDist < tempMinDist)
                {
                    minDist = tempDist;
                    maxDist = tempMinDist;
                    break;
                }
            }

            if (minDist != 0 || maxDist != 0)
            {
                averageDistance = (minDist + maxDist) / 2;
            }
        }

        return averageDistance;
    }

    /// <summary>
    /// Commits the rotation to data. Fog leaves the fog-only cells and is added to the cells they
    /// rotate into, and gems move one step along the order.
    /// </summary>
    private void ChangeGemsAndCells()
    {
        CellView cellView;

        foreach (CellData cd in tornadoFogCellDataList)
        {
            cellView = PlayPanel.instance.cellsLayer.cellViews[cd];

            cellView.DeleteFog();
            cd.RemoveFog();
            cellView.DestroySingleFogSprite();
        }

        // Walks backward writing each cell's new gem. The first write replaces neighbor 0's gem,
        // so index 0 uses firstGem. E.g. A, B, C holding a, b, c end as A c, B a, C b.
        for (int i = newCellOrderList.Count - 1; i > 0; i--)
        {
            newCellOrderList[i].gem = cellNeighborsList[i].gem;
            if (newCellOrderList[i].gem != null)
            {
                newCellOrderList[i].gem.cell = newCellOrderList[i];
            }
        }
        newCellOrderList[0].gem = firstGem;
        if (newCellOrderList[0].gem != null)
        {
            newCellOrderList[0].gem.cell = newCellOrderList[0];
        }

        foreach (CellData cd in tornadoFogCellDataNewOrderList)
        {
            PlayPanel.instance.cellsLayer.cellViews[cd].AddFogSilently();
            cd.AddFog();
        }
    }

    /// <summary>
    /// Second phase: one rotation coroutine per neighbor, started on PlayPanel because this class
    /// is not a MonoBehaviour.
    /// </summary>
    private void AnimateTornadoCells()
    {
        Transform objTransf;

        for (int i = 0; i < cellNeighborsList.Count; i++)
        {
            objTransf = null;

            if (cellNeighborsList[i].gem != null)
            {
                objTransf = PlayPanel.instance.gemsLayer.gemViews[cellNeighborsList[i].gem].transform;
            }
            else if (cellNeighborsList[i].hasFog)
            {
                objTransf = PlayPanel.instance.cellsLayer.cellViews[cellNeighborsList[i]].GetSingleFogSpriteTransform();
            }

            PlayPanel.instance.StartCoroutine(CellRotationCrtn(objTransf, centerPoint, newCellOrderPositionList[i]));
        }

    }

    /// <summary>
    /// Vector3.Angle is unsigned (0 to 180). When the target lies counterclockwise, the result
    /// becomes 360 minus that angle, giving the clockwise angle RotateCellAroundPoint turns by.
    /// E.g. 90 degrees counterclockwise gives 270.
    /// </summary>
    private float AngleBetween(Vector3 fromVector, Vector3 toVector)
    {
        float angle = Vector3.Angle(fromVector, toVector);

        if (Vector3.Cross(fromVector, toVector).z > 0)
        {
            angle = 360 - angle;
        }
        return angle;
    }

    /// <summary>
    /// Turns the view at 140 degrees per second until the target angle is passed. The last frame
    /// may overshoot, and the third phase moves each view to its exact spot.
    /// </summary>
    private IEnumerator CellRotationCrtn(Transform viewTransf, Vector3 centerPoint, Vector3 destPosition)
    {
        if (viewTransf != null)
        {
            float targetAngle = AngleBetween(viewTransf.localPosition - centerPoint, destPosition - centerPoint);

            float totalAngle = 0;

            while (totalAngle < targetAngle)
            {
                float deltaAngle = 140 * Time.deltaTime;

                totalAngle += deltaAngle;

                RotateCellAroundPoint(viewTransf, deltaAngle * Mathf.Deg2Rad, centerPoint);

                yield return new WaitForEndOfFrame();
            }
        }

        CheckAllCellsFinishedRotation();
    }

    /// <summary>
    /// After the last rotation, starts the third phase: each view moves straight to its exact
    /// target, and a cell without a view reports at once.
    /// </summary>
    private void CheckAllCellsFinishedRotation()
    {
        gemAnimEnd++;

        if (gemAnimEnd == gemTotalCount)
        {
            gemAnimEnd = 0;

            Transform objTransf;

            for (int i = 0; i < cellNeighborsList.Count; i++)
            {
                objTransf = null;

                if (cellNeighborsList[i].gem != null)
                {
                    objTransf = PlayPanel.instance.gemsLayer.gemViews[cellNeighborsList[i].gem].transform;
                }
                else if (cellNeighborsList[i].hasFog)
                {
                    objTransf = PlayPanel.instance.cellsLayer.cellViews[cellNeighborsList[i]].GetSingleFogSpriteTransform();
                }

                if (objTransf != null)
                {
                    PlayPanel.instance.StartCoroutine(MoveCellViewToPointCrtn(objTransf, newCellOrderPositionList[i],
                                                                          EndOfCellMovingFromCircle));
                }
                else
                {
                    EndOfCellMovingFromCircle();
                }
            }
        }
    }

    /// <summary>
    /// First phase: moves each view along its radius onto the common circle and records fog-only
    /// cells for ChangeGemsAndCells. The target works out to the center plus the offset times
    /// average over distance. E.g. a view at distance 100 with an average of 93 moves 7 units
    /// inward.
    /// </summary>
    private void MoveCellsToCirclePosition()
    {
        float averageDistance = FindAverageCellDistanceFromCenter(centerPoint);

        Vector3 tempCenterVector;
        Vector3 tempTargetPosition;
        Vector3 targetPosition;

        float tempCenterDistance;
        float targetDist;

        Transform objTransf = null;

        for (int i = 0; i < cellNeighborsList.Count; i++)
        {
            objTransf = null;

            if (cellNeighborsList[i].gem != null)
            {
                objTransf = PlayPanel.instance.gemsLayer.gemViews[cellNeighborsList[i].gem].transform;
            }
            else if (cellNeighborsList[i].hasFog)
            {
                tornadoFogCellDataList.Add(cellNeighborsList[i]);
                tornadoFogCellDataNewOrderList.Add(newCellOrderList[i]);
                objTransf = PlayPanel.instance.cellsLayer.cellViews[cellNeighborsList[i]].GetSingleFogSpriteTransform();
            }

            if (objTransf != null)
            {
                tempCenterVector = objTransf.localPosition - centerPoint;
                tempCenterDistance = tempCenterVector.magnitude;
                // A view already on the circle reports at once, so the phase count still reaches
                // gemTotalCount.
                if (tempCenterDistance != averageDistance)
                {
                    targetDist = tempCenterDistance / averageDistance;

                    tempTargetPosition = tempCenterVector - tempCenterVector / targetDist;

                    targetPosition = objTransf.transform.localPosition - tempTargetPosition;

                    PlayPanel.instance.StartCoroutine(MoveCellViewToPointCrtn(objTransf, targetPosition,
                                                                          EndOfCellMovingToCircle));
                }
                else
                {
                    EndOfCellMovingToCircle();
                }
            }
            else
            {
                EndOfCellMovingToCircle();
            }
        }
    }

    /// <summary>
    /// Moves at 120 units per second and snaps to the target at the end. The callback runs even
    /// without a transform, so every phase count is completed.
    /// </summary>
    private IEnumerator MoveCellViewToPointCrtn(Transform gemViewTransf, Vector3 targetPoint,
                                                    System.Action callback)
    {
        if (gemViewTransf != null)
        {
            Vector3 distVector = targetPoint - gemViewTransf.localPosition;
            Vector3 dirVector = distVector.normalized;
            float dist = distVector.magnitude;

            float speed = 120;

            float totalDist = 0;

            while (totalDist < dist)
            {
                totalDist += speed * Time.deltaTime;
                gemViewTransf.localPosition += dirVector * speed * Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }

            gemViewTransf.localPosition = targetPoint;
        }

        if (callback != null)
        {
            callback();
        }
    }

    private void EndOfCellMovingToCircle()
    {
        gemAnimEnd++;

        if (gemAnimEnd == gemTotalCount)
        {
            gemAnimEnd = 0;

            AnimateTornadoCells();
        }
    }

    /// <summary>
    /// Views return to layer 0 and the data is swapped before matches are checked, so CheckMatches
    /// sees the new layout.
    /// </summary>
    private void EndOfCellMovingFromCircle()
    {
        gemAnimEnd++;

        if (gemAnimEnd == gemTotalCount)
        {
            gemAnimEnd = 0;

            PlayPanel.instance.gemsLayer.TransferGemsToLayer(gemNeighborsList, 0);

            ChangeGemsAndCells();

            PlayPanel.instance.CheckMatches();

            tornadoPeriodCounter = 0;

            if (OnRotationDoneCallback != null)
            {
                OnRotationDoneCallback();
            }
        }
    }

    /// <summary>
    /// A cell moves only if it is enabled, has no locks, fetter or tornado, and holds a gem or fog.
    /// </summary>
    private bool CanTornadoMoveCell(CellData cellData)
    {
        bool b = cellData != null && cellData.enabled && cellData.lockCount == 0 && !cellData.hasFetter && !cellData.hasTornado;

        if (b)
        {
            if (cellData.gem == null && !cellData.hasFog)
            {
                b = false;
            }
        }

        return b;
    }

    /// <summary>
    /// Rotates clockwise by the angle in radians around the center in the x/y plane, keeping z.
    /// </summary>
    private void RotateCellAroundPoint(Transform gemTrans, float angle, Vector3 centerPoint)
    {
        if (gemTrans != null)
        {
            float x = centerPoint.x + (gemTrans.localPosition.x - centerPoint.x) * Mathf.Cos(angle) +
                                        (gemTrans.localPosition.y - centerPoint.y) * Mathf.Sin(angle);
            float y = centerPoint.y + (gemTrans.localPosition.y - centerPoint.y) * Mathf.Cos(angle) -
                                        (gemTrans.localPosition.x - centerPoint.x) * Mathf.Sin(angle);
            Vector3 pos = new Vector3(x, y, gemTrans.localPosition.z);
            gemTrans.localPosition = pos;
        }
    }

    /// <summary>
    /// True on the turn the delay reaches 0, or later when the delay is negative and the period
    /// counter equals the level period exactly.
    /// </summary>
    public bool CanMakeAction()
    {
        bool b = (tornadoDelayCounter == 0 || (tornadoDelayCounter < 0 && tornadoPeriodCounter == PlayPanel.instance.level.levelLib.tornadoPeriod));
        return b;
    }
}
