/*
 * Tracks the player's lives, which regenerate by autoIncrementDelta every autoIncrementPeriod
 * seconds (30 minutes by default) up to maxCount. The timer start is lastAutoIncrementTime.
 * CheckAutoIncrement applies all elapsed periods at once and then asks Main.instance.Invoke to
 * call it again when the next period ends. onLifesChange fires when the count changes.
 */
using ZalmeNex;
using System;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class PlayerLifeData
{
    public PlayerLifeData()
    {
        autoIncrementDelta = 1;
        autoIncrementPeriod = 30 * 60;
        count = 5;

        baseMaxCount = 5;
        tempMaxCount = 0;

        quitTimestamp = 0;
    }

    public delegate void LifesChangeDelegate();
    public LifesChangeDelegate onLifesChange;

    public int autoIncrementPeriod { get; protected internal set; }

    internal int autoIncrementDelta;

    public int count { get; internal set; }
    public int lastAutoIncrementTime { get; internal set; }


    /// <summary>
    /// Максимально возможное число жизней игрока
    /// </summary>
    public int maxCount
    {
        get
        {
            return baseMaxCount + tempMaxCount;
        }
    }

    /// <summary>
    /// Базовое кол-во жизней игрока
    /// </summary>
    internal int baseMaxCount;

    internal int tempMaxCount;

    public int quitTimestamp;

    /// <summary>
    /// If lives were full, the timer starts now, so regeneration counts from the moment the count
    /// drops below the cap. The count is clamped to zero only after CheckAutoIncrement runs.
    /// </summary>
    public void ChangeCount(int delta)
    {
        if (delta == 0) return;

        if (isFull)
            lastAutoIncrementTime = PFExtension.GetTimestamp();

        count += delta;

        CheckAutoIncrement();

        if (count < 0) count = 0;

        if (onLifesChange != null)
            onLifesChange();
    }

    public void UpdateLastAutoIncrementTime()
    {
        if (isFull)
            lastAutoIncrementTime = PFExtension.GetTimestamp();
    }

    public void LoadFromSave(JToken source)
    {
        var baseMax = Convert.ToInt32(source["baseMaxCount"]);
        baseMaxCount = baseMax;

        var tempMax = Convert.ToInt32(source["tempMaxCount"]);
        tempMaxCount = tempMax;

        var quantity = Convert.ToInt32(source["count"]);
        count = quantity;

        // A negative saved count is replaced by a full refill.
        if (count < 0) RestoreFully();

        lastAutoIncrementTime = Convert.ToInt32(source["lastAutoIncrementTime"]);
        quitTimestamp = source["quitTimestamp"] != null ? Convert.ToInt32(source["quitTimestamp"]) : 0;

        // A non-zero quit timestamp becomes the timer start, is cleared and costs one life. If
        // lives were full, ChangeCount then resets the timer start to now.
        if (quitTimestamp != 0)
        {
            lastAutoIncrementTime = quitTimestamp;
            quitTimestamp = 0;
            ChangeCount(-1);
        }

        CheckAutoIncrement();
    }

    public void CheckAutoIncrement()
    {
        if (isFull) return;

        // A timer start more than 10 seconds in the future is pulled back to now, and the check
        // restarts from there.
        if (!CheckCurrentLastAutoIncrementTime())
        {
            CheckAutoIncrement();
            return;
        }

        int timeToNextIncrement = lastAutoIncrementTime + autoIncrementPeriod - PFExtension.GetTimestamp();

        int oldCount = count;
        int newCount = count;

        // For example, with a period of 1800, a start of 1000 and a now of 4700, the remaining
        // time is -1900, so stepsLeft = 1900/1800 + 1 = 2. That adds 2 lives, moves the start to
        // 4600 and leaves 1700 seconds, passed to Invoke as 1699.
        int stepsLeft = timeToNextIncrement > 0 ? 0 : -timeToNextIncrement / autoIncrementPeriod + 1;

        if (stepsLeft > 0)
        {
            newCount = Mathf.Min(newCount + stepsLeft * autoIncrementDelta, maxCount);
            timeToNextIncrement += autoIncrementPeriod * stepsLeft;
            lastAutoIncrementTime += autoIncrementPeriod * stepsLeft;
        }

        if (newCount < maxCount)
        {
            if (timeToNextIncrement > 1)
                timeToNextIncrement--;

            Main.instance.Invoke(timeToNextIncrement, CheckAutoIncrement);
        }

        if (newCount != oldCount)
        {
            count = newCount;
            if (onLifesChange != null) onLifesChange();
        }
    }

    private bool CheckCurrentLastAutoIncrementTime()
    {
        if (lastAutoIncrementTime > PFExtension.GetTimestamp() + 10)
        {
            lastAutoIncrementTime = PFExtension.GetTimestamp();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Raising the count to the cap does not fire onLifesChange.
    /// </summary>
    public void RestoreFully()
    {
        if (isFull) return;

        count = maxCount;
        CheckAutoIncrement();
    }

    public int GetTimeToNextAutoIncrement()
    {
        return Mathf.Max(0, lastAutoIncrementTime + autoIncrementPeriod - PFExtension.GetTimestamp());
    }

    public bool isFull
    {
        get
        {
            return count >= maxCount;
        }
    }

    public JObject ToJson()
    {
        JObject data = new JObject
        {
            {"baseMaxCount", baseMaxCount}, 
            {"tempMaxCount", tempMaxCount}, 
            {"count", count},
            {"lastAutoIncrementTime", lastAutoIncrementTime},
            {"quitTimestamp", quitTimestamp}
        };

        return data;
    }
}
