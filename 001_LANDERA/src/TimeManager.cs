/*
 * Tracks timed speed multipliers, each with a priority level, a key and a lifetime, and reduces
 * them to one TimeMultiplier value. AdvanceTime ages every entry, drops the expired ones through
 * the shared remove list, then recomputes the multiplier. AddMutiplier and both RemoveMultiplier
 * overloads change the list but do not recompute, so TimeMultiplier keeps its old value until
 * AdvanceTime or UpdateTimeMultiplier runs.
 */
using System.Collections.Generic;
using UnityEngine;


public class TimeManager
{
    /// <summary>
    /// One active multiplier; elapsed_sec grows by each AdvanceTime step until it reaches
    /// duration_sec.
    /// </summary>
    private class LevelTimeMultiplierData
    {
        public TimeMultiplerLevel level;
        public string key = null;
        public float multiplier;
        public float duration_sec;
        public float elapsed_sec = (float)0.0;

        public LevelTimeMultiplierData()
        {
        }
    }

    private List<LevelTimeMultiplierData> multipliers = new List<LevelTimeMultiplierData>();

    private float timeMultiplier = (float)1.0;

    /// <summary>
    /// Scratch list filled while enumerating multipliers and emptied by RemoveCleanup, because
    /// removing from a List during foreach-style enumeration throws.
    /// </summary>
    private List<LevelTimeMultiplierData> remove = new List<LevelTimeMultiplierData>();

    public TimeManager()
    {
    }

    public float TimeMultiplier
    {
        get
        {
            return this.timeMultiplier;
        }
    }

    /// <summary>
    /// Example: an entry with duration_sec 2 advanced by 0.5 four times reaches elapsed_sec 2.0,
    /// meets the &gt;= test and is removed on that fourth call.
    /// </summary>
    public void AdvanceTime(float dt_sec)
    {
        using (List<LevelTimeMultiplierData>.Enumerator enumerator = this.multipliers.GetEnumerator())
        {
            LevelTimeMultiplierData item;
            while (enumerator.MoveNext())
            {
                item = enumerator.Current;
                item.elapsed_sec += dt_sec;
                if ((double)item.elapsed_sec >= (double)item.duration_sec)
                {
                    this.remove.Add(item);
                }
            }
        }

        this.RemoveCleanup();
        this.UpdateTimeMultiplier();
    }

    private void RemoveCleanup()
    {
        using (List<LevelTimeMultiplierData>.Enumerator enumerator = this.remove.GetEnumerator())
        {
            LevelTimeMultiplierData item;
            while (enumerator.MoveNext())
            {
                item = enumerator.Current;
                this.multipliers.Remove(item);
            }
        }

        this.remove.Clear();
    }

    /// <summary>
    /// Result falls back to 1.0 when no entry qualifies. Otherwise it is the multiplier of the
    /// highest level: with levels 1 and 3 present, the level-3 multiplier wins.
    /// </summary>
    public void UpdateTimeMultiplier()
    {
        TimeMultiplerLevel forwardTimeMultiplerLevel = TimeMultiplerLevel.UNKNOWN;

        timeMultiplier = (float)1.0;
        using (List<LevelTimeMultiplierData>.Enumerator enumerator = this.multipliers.GetEnumerator())
        {
            LevelTimeMultiplierData item;
            while (enumerator.MoveNext())
            {
                item = enumerator.Current;
                // Strict comparison means that among equal levels the earliest entry in the list
                // wins, and an entry whose level is not above UNKNOWN is never chosen.
                if ((long)forwardTimeMultiplerLevel < (long)item.level)
                {
                    this.timeMultiplier = item.multiplier;
                    forwardTimeMultiplerLevel = item.level;
                }
            }
        }
    }

    /// <summary>
    /// Replaces any entry with the same key, null included, so keys stay unique in the list.
    /// </summary>
    public void AddMutiplier(TimeMultiplerLevel level, string key, float multiplier, float duration_sec)
    {
        this.RemoveMultiplier(key);
        this.multipliers.Add(new LevelTimeMultiplierData
        {
            level = level,
            key = key,
            multiplier = multiplier,
            duration_sec = duration_sec
        });
    }

    /// <summary>
    /// Removes every entry at this level, unlike the key overload.
    /// </summary>
    public void RemoveMultiplier(TimeMultiplerLevel level)
    {
        using (List<LevelTimeMultiplierData>.Enumerator enumerator = this.multipliers.GetEnumerator())
        {
            LevelTimeMultiplierData item;
            while (enumerator.MoveNext())
            {
                item = enumerator.Current;
                if (item.level == level)
                {
                    remove.Add(item);
                }
            }
        }

        this.RemoveCleanup();
    }

    /// <summary>
    /// Stops at the first match; because AddMutiplier keeps keys unique, one match is all there can
    /// be.
    /// </summary>
    public void RemoveMultiplier(string key)
    {
        int index = 0;
        for (int j = this.multipliers.Count; index < j; ++index)
        {
            LevelTimeMultiplierData item = this.multipliers[index];
            if (item.key == key)
            {
                this.multipliers.RemoveAt(index);
                break;
            }
        }
    }
}
