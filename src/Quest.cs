/*
 * Serializable data for one quest: the goal type, progress against the amount needed, the reward
 * kind and amount, a completion flag, and the description text and completion-animation flag used
 * for display. Every property is a plain pass-through with no checks. Callers must keep the values
 * consistent, such as questCompleted against currentAmount and amountNeeded.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Quest
{
    public enum QuestType_ENUM
    {
        DestroyBricks, ReachLevel,
        CollectGun, CollectWreckingBall, CollectFireBall, CollectElectricBall, CollectSlow, CollectExpandPad, CollectMultiball,
        ScorePoints,
        /// <summary>
        /// Count is not a real quest type; its value, 10, is the number of real types listed before
        /// it.
        /// </summary>
        Count
    }

    public enum QuestRewardType_ENUM { Coin, Gem }

    private bool questCompleted;
    private QuestType_ENUM questType;
    /// <summary>
    /// Progress and target are both long, so a quest can count past the int range.
    /// </summary>
    private long currentAmount;
    private long amountNeeded;

    private QuestRewardType_ENUM questRewardType;
    private int questRewardAmount;
    private bool animateCompleteTransition;

    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    private string questDescriptionText = string.Empty;

    /// <summary>
    /// Leaves every field at its default: not completed, type DestroyBricks, zero amounts and a
    /// Coin reward of 0.
    /// </summary>
    public Quest()
    {
    }

    public bool QuestCompleted
    {
        get
        {
            return questCompleted;
        }
        set
        {
            questCompleted = value;
        }
    }
    public QuestType_ENUM QuestType
    {
        get
        {
            return questType;
        }
        set
        {
            questType = value;
        }
    }
    public long CurrentAmount
    {
        get
        {
            return currentAmount;
        }
        set
        {
            currentAmount = value;
        }
    }
    public long AmountNeeded
    {
        get
        {
            return amountNeeded;
        }
        set
        {
            amountNeeded = value;
        }
    }

    public QuestRewardType_ENUM QuestRewardType
    {
        get
        {
            return questRewardType;
        }
        set
        {
            questRewardType = value;
        }
    }

    public int QuestRewardAmount
    {
        get
        {
            return questRewardAmount;
        }
        set
        {
            questRewardAmount = value;
        }
    }

    public bool AnimateCompleteTransition
    {
        get
        {
            return animateCompleteTransition;
        }
        set
        {
            animateCompleteTransition = value;
        }
    }

    public string QuestDescriptionText
    {
        get
        {
            return questDescriptionText;
        }
        set
        {
            questDescriptionText = value;
        }
    }
}
