/*
 * Works out which dialogue events the player has unlocked by checking each event's unlock
 * conditions against the player tracking values, and keeps the unlocked IDs in a list held only in
 * memory. The shared instance is created on first access, and its constructor subscribes
 * CheckUnlock to the tracker's update event, so every later tracker update checks the events
 * again. An ID that is already in the list is skipped, so the list only grows until Clear empties
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DialogueEventController
{
    private const string kPVP_WEEKLY_RANK_PREV = "WEEKLY_RANK_PREV";

    // -------------- Singleton --------------
    static DialogueEventController _shared = null;
    public static DialogueEventController Shared
    {
        get
        {
            if (_shared == null)
                _shared = new DialogueEventController();
            return _shared;
        }
    }
    DialogueEventController()
    {
        UnlockDialogueList = new List<string>();
        // The subscription is made once, when Shared is first read; before that, tracker updates
        // do not reach this class.
        PlayerDataTracker.Shared.OnUpdate += CheckUnlock;
    }

    /// <summary>
    /// Holds IDs in unlock order, without duplicates, because CheckUnlock skips IDs it already
    /// holds.
    /// </summary>
    public List<string> UnlockDialogueList { get; private set; }

    public bool CheckUnlockDialogue(string id)
    {
        return UnlockDialogueList.Contains(id);
    }

    public void Clear()
    {
        UnlockDialogueList.Clear();
    }

    public void CheckUnlock()
    {
        DialogueEventData[] dialogueList = DataCaches.Get<DialogueEventData>();
        PlayerTrackingData playerTracker = PlayerTrackingData.Get();

        // 유저 트래커
        foreach (DialogueEventData data in dialogueList)
        {
            // An event with no condition list never unlocks, but an empty list leaves check true
            // and unlocks at once.
            if (data.UnlockCondList == null)
                continue;
            if (string.IsNullOrEmpty(data.UnlockDialogueID))
                continue;
            if (UnlockDialogueList.Contains(data.UnlockDialogueID))
                continue;

            bool check = true;
            foreach (var cond in data.UnlockCondList)
            {
                // Enum.Parse throws if cond.Type is not a PlayerTrackingType name, and this stops
                // the whole scan.
                var ePlayerTrackingType = (PlayerTrackingType)Enum.Parse(typeof(PlayerTrackingType), cond.Type);
                var playerTrackValue = -1;
                var conditionValue = int.MaxValue;

                // If the tracking type or target is missing, the condition fails, and the defaults
                // above are never compared.
                if (
                    playerTracker.PlayerTrackingList.ContainsKey(ePlayerTrackingType)
                    && playerTracker.PlayerTrackingList[ePlayerTrackingType].TryGetValue(cond.Target, out playerTrackValue)
                    )
                {
                    // int.Parse throws if the condition value is not an integer.
                    conditionValue = int.Parse(cond.Value);
                    // This target needs an exact match: condition 3 with tracked 3 passes, but
                    // tracked 1 or 5 fails.
                    if ((cond.Target == kPVP_WEEKLY_RANK_PREV))
                    {//순위 비교 기능이다
                        if (conditionValue != playerTrackValue)
                        {
                            check = false;
                            break;
                        }
                    }
                    else
                    {//등호 비교
                        // The tracked value must reach the condition: condition 10 with tracked 7
                        // fails, and with tracked 10 it passes.
                        if (conditionValue > playerTrackValue)
                        {
                            check = false;
                            break;
                        }
                    }
                }
                else
                {
                    check = false;
                    break;
                }
            }

            if (check)
                UnlockDialogueList.Add(data.UnlockDialogueID);
        }
    }
}
