/*
 * Keeps three daily quest slots, one per difficulty tier, each with a randomly picked type, a
 * random target and a fixed coin or gem reward. RefreshQuests_Daily and ForceRefreshQuests fill or
 * reroll the slots from a shrinking list of types, so the three types always differ, and
 * SetAmountNeededRewardTypeAndRewardValue picks the target and reward from the slot index. During
 * play, game code reports progress through CheckForCompletedQuest with absolute values or
 * IncrementAndCheckForCompletedQuest with deltas. A completion pays the player, queues text for
 * the match quest panel and saves. The quest array and the last-refresh stamp are the saved state,
 * written and read through IBinarySerializable, and GetTimeToNewQuests counts down to one day
 * after that stamp.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Titan.GameStates;
using Titan.Serialization;
using UnityEngine;

namespace Titan.Managers
{
    /// <summary>
    /// Created lazily through Instance; quests stays null until a refresh or a load fills it, so
    /// Serialize, the check methods and ResetAnimation need one of those to have run first.
    /// </summary>
    public class QuestManager : IBinarySerializable
    {
        /// <summary>
        /// Target bounds per quest type and tier; each pair is passed to
        /// UnityEngine.Random.Range(int, int), which excludes the upper bound, so easy brick quests
        /// need 150 to 199 bricks.
        /// </summary>
        const int DESTROY_BRICKS_EASY_LOWER = 150;
        const int DESTROY_BRICKS_EASY_UPPER = 200;
        const int DESTROY_BRICKS_MEDIUM_LOWER = 300;
        const int DESTROY_BRICKS_MEDIUM_UPPER = 400;
        const int DESTROY_BRICKS_HARD_LOWER = 500;
        const int DESTROY_BRICKS_HARD_UPPER = 600;

        /// <summary>
        /// Because the upper bound is excluded, the hard tier draws a round from 22 to 24 and never
        /// 25.
        /// </summary>
        const int REACH_ROUND_EASY_LOWER = 10;
        const int REACH_ROUND_EASY_UPPER = 13;
        const int REACH_ROUND_MEDIUM_LOWER = 16;
        const int REACH_ROUND_MEDIUM_UPPER = 19;
        const int REACH_ROUND_HARD_LOWER = 22;
        const int REACH_ROUND_HARD_UPPER = 25;

        const int COLLECT_GUN_EASY_LOWER = 3;
        const int COLLECT_GUN_EASY_UPPER = 5;
        const int COLLECT_GUN_MEDIUM_LOWER = 5;
        const int COLLECT_GUN_MEDIUM_UPPER = 7;
        const int COLLECT_GUN_HARD_LOWER = 7;
        const int COLLECT_GUN_HARD_UPPER = 9;

        const int COLLECT_WRECKINGBALL_EASY_LOWER = 3;
        const int COLLECT_WRECKINGBALL_EASY_UPPER = 5;
        const int COLLECT_WRECKINGBALL_MEDIUM_LOWER = 5;
        const int COLLECT_WRECKINGBALL_MEDIUM_UPPER = 7;
        const int COLLECT_WRECKINGBALL_HARD_LOWER = 7;
        const int COLLECT_WRECKINGBALL_HARD_UPPER = 9;

        const int COLLECT_FIREBALL_EASY_LOWER = 5;
        const int COLLECT_FIREBALL_EASY_UPPER = 7;
        const int COLLECT_FIREBALL_MEDIUM_LOWER = 7;
        const int COLLECT_FIREBALL_MEDIUM_UPPER = 10;
        const int COLLECT_FIREBALL_HARD_LOWER = 10;
        const int COLLECT_FIREBALL_HARD_UPPER = 13;

        const int COLLECT_ELECTRICBALL_EASY_LOWER = 6;
        const int COLLECT_ELECTRICBALL_EASY_UPPER = 9;
        const int COLLECT_ELECTRICBALL_MEDIUM_LOWER = 9;
        const int COLLECT_ELECTRICBALL_MEDIUM_UPPER = 12;
        const int COLLECT_ELECTRICBALL_HARD_LOWER = 12;
        const int COLLECT_ELECTRICBALL_HARD_UPPER = 15;

        const int COLLECT_SLOWDOWNS_EASY_LOWER = 3;
        const int COLLECT_SLOWDOWNS_EASY_UPPER = 5;
        const int COLLECT_SLOWDOWNS_MEDIUM_LOWER = 5;
        const int COLLECT_SLOWDOWNS_MEDIUM_UPPER = 7;
        const int COLLECT_SLOWDOWNS_HARD_LOWER = 7;
        const int COLLECT_SLOWDOWNS_HARD_UPPER = 9;

        const int COLLECT_EXPANDERS_EASY_LOWER = 6;
        const int COLLECT_EXPANDERS_EASY_UPPER = 9;
        const int COLLECT_EXPANDERS_MEDIUM_LOWER = 9;
        const int COLLECT_EXPANDERS_MEDIUM_UPPER = 12;
        const int COLLECT_EXPANDERS_HARD_LOWER = 12;
        const int COLLECT_EXPANDERS_HARD_UPPER = 15;

        /// <summary>
        /// Adjacent tiers share a boundary value, yet the ranges still do not overlap: easy draws
        /// only 3, medium 4 or 5, hard 6 or 7.
        /// </summary>
        const int COLLECT_MULTIBALLS_EASY_LOWER = 3;
        const int COLLECT_MULTIBALLS_EASY_UPPER = 4;
        const int COLLECT_MULTIBALLS_MEDIUM_LOWER = 4;
        const int COLLECT_MULTIBALLS_MEDIUM_UPPER = 6;
        const int COLLECT_MULTIBALLS_HARD_LOWER = 6;
        const int COLLECT_MULTIBALLS_HARD_UPPER = 8;

        /// <summary>
        /// Score targets are later floored to whole thousands, so the easy tier yields 50000 to
        /// 69000.
        /// </summary>
        const int SCORE_POINTS_EASY_LOWER = 50000;
        const int SCORE_POINTS_EASY_UPPER = 70000;
        const int SCORE_POINTS_MEDIUM_LOWER = 95000;
        const int SCORE_POINTS_MEDIUM_UPPER = 115000;
        const int SCORE_POINTS_HARD_LOWER = 140000;
        const int SCORE_POINTS_HARD_UPPER = 160000;

        /// <summary>
        /// Written first in every save; Deserialize reads the rest only when the stored first value
        /// equals this.
        /// </summary>
        private const int CURRENT_FORMAT_ID = 1;

        /// <summary>
        /// DateTime.ToBinary of the midnight from DateTime.Today at the last refresh. Its default
        /// of 0 decodes to DateTime.MinValue, so the first RefreshQuests_Daily always generates
        /// quests.
        /// </summary>
        private long lastQuestRefreshDateTime;

        /// <summary>
        /// The slot index doubles as the difficulty tier: 0 is easy, 1 medium, 2 hard.
        /// </summary>
        private const int NUMBER_OF_QUEST_SLOTS = 3;
        private Quest[] quests;

        /// <summary>
        /// The last whole-second countdown value that GetTimeToNewQuests formatted; the string
        /// beside it is rebuilt only when this changes.
        /// </summary>
        private int cachedSecondsToNewQuests;
        private string cachedTimeToNewQuestsString;
        /// <summary>
        /// Set false by GetTimeToNewQuests once the countdown goes negative; this class never sets
        /// it true, that happens only through the property.
        /// </summary>
        private bool updateTimeToNextQuests;


        /// <summary>
        /// Counts quests completed since it was last set through the property; the check methods
        /// use its step from 0 to 1 to put the first finished quest's text on the panel directly.
        /// </summary>
        private int pendingCompletedQuestSigns;

        #region Singleton
        private static QuestManager instance;
        public static QuestManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // Built on first use, with no quests and a zero refresh stamp until a load or
                    // a refresh fills them.
                    instance = new QuestManager();
                }
                return instance;
            }
        }

        public Quest[] Quests { get => quests; set => quests = value; }
        public int ShowCompleteQuestSign { get => pendingCompletedQuestSigns; set => pendingCompletedQuestSigns = value; }
        public bool UpdateTimeToNextQuests { get => updateTimeToNextQuests; set => updateTimeToNextQuests = value; }
        #endregion

        /// <summary>
        /// Writes the format id, the refresh stamp and the slot count, then per slot the completed
        /// flag, type as int, current and needed amounts, reward type as int and reward amount. The
        /// field order must match Deserialize_Version_1 exactly, and quests must hold at least
        /// three non-null entries.
        /// </summary>
        void IBinarySerializable.Serialize(IBinaryWrite bw)
        {
            bw.Write(CURRENT_FORMAT_ID);
            bw.Write(lastQuestRefreshDateTime);

            bw.Write(NUMBER_OF_QUEST_SLOTS);
            for (int i = 0; i < NUMBER_OF_QUEST_SLOTS; i++)
            {
                var quest = quests[i];
                bw.Write(quest.QuestCompleted);
                bw.Write((int)quest.QuestType);
                bw.Write(quest.CurrentAmount);
                bw.Write(quest.AmountNeeded);
                bw.Write((int)quest.QuestRewardType);
                bw.Write(quest.QuestRewardAmount);
            }
        }

        /// <summary>
        /// Reads the format id and dispatches on it; for an unknown id nothing more is read, and
        /// the current quests and stamp stay as they were.
        /// </summary>
        void IBinarySerializable.Deserialize(IBinaryRead br)
        {
            int id = br.ReadInt32();
            switch (id)
            {
                case CURRENT_FORMAT_ID:
                    Deserialize_Version_1(br);
                    break;
                default:
                    break;
            }
        }


        void Deserialize_Version_1(IBinaryRead br)
        {
            lastQuestRefreshDateTime = br.ReadInt64();

            int length = br.ReadInt32();

            // Raises the stored count to at least three, so every slot index used elsewhere
            // exists; a larger stored count is kept, and that many records are read.
            length = NUMBER_OF_QUEST_SLOTS > length ? NUMBER_OF_QUEST_SLOTS : length;

            quests = new Quest[length];
            for (int i = 0; i < length; i++)
            {
                // Each record is read in the order Serialize writes it; AnimateCompleteTransition
                // is not part of the record, so a load does not restore it.
                Quest quest = new Quest();
                quest.QuestCompleted = br.ReadBoolean();
                quest.QuestType = (Quest.QuestType_ENUM)br.ReadInt32();
                quest.CurrentAmount = br.ReadInt64();
                quest.AmountNeeded = br.ReadInt64();
                quest.QuestRewardType = (Quest.QuestRewardType_ENUM)br.ReadInt32();
                quest.QuestRewardAmount = br.ReadInt32();

                quests[i] = quest;
            }
        }

        /// <summary>
        /// Checks all Player quests of the given type and grants the corresponding quest reward if the current amount completes a quest.
        /// </summary>
        /// <param name="questType">Type of quest which you want to check for.</param>
        /// <param name="currentAmount">Current amount which is compared against the amount the quest needs.</param>
        public void CheckForCompletedQuest(Quest.QuestType_ENUM questType, long currentAmount)
        {
            // Only the first three slots are scanned. The reported value is compared as it is, and
            // CurrentAmount is never updated here, so this fits totals the caller already tracks,
            // such as a score: reporting 63000 against a 63000 target completes the quest.
            for (int i = 0; i < NUMBER_OF_QUEST_SLOTS; i++)
            {
                var quest = quests[i];
                if (quest.QuestType == questType)
                {
                    // Completed quests are skipped, so a reward is paid at most once per quest
                    // until a refresh clears the flag.
                    if (!quest.QuestCompleted)
                    {
                        if (currentAmount >= quest.AmountNeeded)
                        {
                            // The slot index is logged one-based, as 1 to 3.
                            AnalyticsManager.Instance.LogQuestCompleted(i + 1);
                            quest.QuestCompleted = true;

                            // Cleared again for all slots by ResetAnimation.
                            quest.AnimateCompleteTransition = true;
                            pendingCompletedQuestSigns++;
                            // Only the first completion since the counter was last reset sets the
                            // panel text directly; every completion, the first included, is also
                            // appended to the controller's text list.
                            if (pendingCompletedQuestSigns == 1)
                                ((MatchLogicController)MatchGameState.Instance.LogicController).SetQuestPanelDescriptionText(quest.QuestDescriptionText);

                            ((MatchLogicController)MatchGameState.Instance.LogicController).QuestPanelDescriptionTexts.Add(quest.QuestDescriptionText);

                            // Coin rewards go to primary currency and gem rewards to secondary;
                            // any other reward type pays nothing, but the quest still counts as
                            // completed.
                            if (quest.QuestRewardType == Quest.QuestRewardType_ENUM.Coin)
                            {
                                PlayerManager.Instance.CurrentPlayer.AddPrimaryCurrency(quest.QuestRewardAmount);
                            }
                            else if (quest.QuestRewardType == Quest.QuestRewardType_ENUM.Gem)
                            {
                                PlayerManager.Instance.CurrentPlayer.AddSecondaryCurrency(quest.QuestRewardAmount);
                            }
                            // Saves once per completed quest, so several completions in one call
                            // save several times.
                            GameManager.Instance.SaveGame();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks all Player quests and corresponding quest reward, if said quest is completed incremental the actual amount.
        /// </summary>
        /// <param name="questType">Type of quest which you want to check for.</param>
        /// <param name="incrementAmount">Amount of which the quest should get incremented by.</param>
        public void IncrementAndCheckForCompletedQuest(Quest.QuestType_ENUM questType, long incrementAmount)
        {
            // Unlike CheckForCompletedQuest, this adds the delta to stored progress first.
            // Progress is not capped: 190 bricks plus 15 against a 199 target leaves 205 stored.
            for (int i = 0; i < NUMBER_OF_QUEST_SLOTS; i++)
            {
                var quest = quests[i];
                if (quest.QuestType == questType)
                {
                    // Because the add sits inside this check, progress stops accumulating once the
                    // quest is completed.
                    if (!quest.QuestCompleted)
                    {
                        quest.CurrentAmount += incrementAmount;
                        if (quest.CurrentAmount >= quest.AmountNeeded)
                        {
                            AnalyticsManager.Instance.LogQuestCompleted(i + 1);
                            quest.QuestCompleted = true;

                            quest.AnimateCompleteTransition = true;
                            pendingCompletedQuestSigns++;

                            // The panel and reward handling matches CheckForCompletedQuest: the
                            // first completion sets the text, and every completion is queued, paid
                            // and saved.
                            if (pendingCompletedQuestSigns == 1)
                                ((MatchLogicController)MatchGameState.Instance.LogicController).SetQuestPanelDescriptionText(quest.QuestDescriptionText);

                            ((MatchLogicController)MatchGameState.Instance.LogicController).QuestPanelDescriptionTexts.Add(quest.QuestDescriptionText);

                            if (quest.QuestRewardType == Quest.QuestRewardType_ENUM.Coin)
                            {
                                PlayerManager.Instance.CurrentPlayer.AddPrimaryCurrency(quest.QuestRewardAmount);
                            }
                            else if (quest.QuestRewardType == Quest.QuestRewardType_ENUM.Gem)
                            {
                                PlayerManager.Instance.CurrentPlayer.AddSecondaryCurrency(quest.QuestRewardAmount);
                            }
                            GameManager.Instance.SaveGame();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Will refresh all player available Quest depending on the last refresh Date.
        /// </summary>
        /// <returns>True if Player has new Quest's.</returns>
        public bool RefreshQuests_Daily()
        {
            // A stamp of 0 decodes to DateTime.MinValue, so a fresh or never-loaded manager always
            // refreshes.
            DateTime questLastRefreshDate = DateTime.FromBinary(lastQuestRefreshDateTime);
            DateTime todayDateTime = DateTime.Today;

            // Both values are midnights, so this is true at most once per calendar day; if the
            // device clock moves back, the old quests stay in place.
            if (todayDateTime > questLastRefreshDate)
            {
                if (quests == null)
                {
                    quests = new Quest[NUMBER_OF_QUEST_SLOTS];
                }

                // Each chosen type is removed from this list, so the three slots get three
                // different types; with ten types the list never runs empty.
                List<Quest.QuestType_ENUM> availableQuests = AvailableQuestTypes();

                for (int i = 0; i < NUMBER_OF_QUEST_SLOTS; i++)
                {
                    // Null slots get a fresh Quest, while existing ones are rerolled in place with
                    // progress reset to 0, whether or not they were finished.
                    if (quests[i] == null)
                    {
                        //New Quest
                        quests[i] = GenerateNewQuest(availableQuests, i);
                        availableQuests.Remove(quests[i].QuestType);
                    }
                    else
                    {
                        RefreshCurrentQuest(ref quests[i], availableQuests, i);
                        availableQuests.Remove(quests[i].QuestType);
                    }
                }

                // Stamps the day rather than the time, so GetTimeToNewQuests counts down to the
                // next midnight.
                lastQuestRefreshDateTime = todayDateTime.ToBinary();
                GameManager.Instance.SaveGame();

                return true;
            }

            return false;
        }


        /// <summary>
        /// Rerolls every slot regardless of the stamp, then stamps today, which also restarts the
        /// daily countdown.
        /// </summary>
        public void ForceRefreshQuests()
        {
            DateTime todayDateTime = DateTime.Today;

            if (quests == null)
            {
                quests = new Quest[NUMBER_OF_QUEST_SLOTS];
            }

            List<Quest.QuestType_ENUM> availableQuests = AvailableQuestTypes();

            for (int i = 0; i < NUMBER_OF_QUEST_SLOTS; i++)
            {
                // Marking every existing quest completed first makes the else-if branch below
                // always reroll it, so no slot keeps its old quest.
                if (quests[i] != null)
                    quests[i].QuestCompleted = true;

                if (quests[i] == null)
                {
                    //New Quest
                    quests[i] = GenerateNewQuest(availableQuests, i);
                    availableQuests.Remove(quests[i].QuestType);
                }
                else if (quests[i].QuestCompleted)
                {
                    RefreshCurrentQuest(ref quests[i], availableQuests, i);
                    availableQuests.Remove(quests[i].QuestType);
                }
            }

            lastQuestRefreshDateTime = todayDateTime.ToBinary();
            GameManager.Instance.SaveGame();

        }

        /// <summary>
        /// Picks a random type from the remaining list, where Range with ints excludes Count so the
        /// index stays in range, and sets target and reward for the slot's tier; CurrentAmount
        /// keeps the new Quest's default.
        /// </summary>
        private Quest GenerateNewQuest(List<Quest.QuestType_ENUM> availableQuests, int slotPlace)
        {
            Quest quest = new Quest();
            quest.QuestType = availableQuests[UnityEngine.Random.Range(0, availableQuests.Count)];

            SetAmountNeededRewardTypeAndRewardValue(ref quest, slotPlace);

            quest.QuestCompleted = false;

            return quest;
        }

        /// <summary>
        /// Reuses the existing Quest object: it gets a new type, target and reward, a cleared
        /// completion flag, and progress set back to 0.
        /// </summary>
        private void RefreshCurrentQuest(ref Quest quest, List<Quest.QuestType_ENUM> availableQuests, int slotPlace)
        {
            quest.QuestType = availableQuests[UnityEngine.Random.Range(0, availableQuests.Count)];
            SetAmountNeededRewardTypeAndRewardValue(ref quest, slotPlace);

            quest.QuestCompleted = false;
            quest.CurrentAmount = 0;
        }

        /// <summary>
        /// Returns enum values 0 to 9 by cast, so it relies on the quest types taking exactly those
        /// numbers. A new list is built on every call because the refresh methods remove entries
        /// from it.
        /// </summary>
        private List<Quest.QuestType_ENUM> AvailableQuestTypes()
        {
            var list = new List<Quest.QuestType_ENUM>();

            var questTypeCount = (int)Quest.QuestType_ENUM.Count;
            for (int i = 0; i < questTypeCount; i++)
            {
                list.Add((Quest.QuestType_ENUM)i);
            }
            
            return list;
        }

        int IBinarySerializable.GetCurrentFormatId()
        {
            return CURRENT_FORMAT_ID;
        }

        /// <summary>
        /// Clears the completion animation flag on every slot, whatever the array length; quests
        /// must be non-null.
        /// </summary>
        public void ResetAnimation()
        {
            for (int i = 0; i < quests.Length; i++)
            {
                quests[i].AnimateCompleteTransition = false;
            }
        }

        public string GetTimeToNewQuests()
        {
            // Seconds from now until one day after the stamped midnight, truncated to whole
            // seconds by the int cast below.
            float time = (float)(DateTime.FromBinary(lastQuestRefreshDateTime).AddDays(1d) - DateTime.Now).TotalSeconds;
            int time_i = (int)time;
            // The string is rebuilt only when the whole-second value changes, so repeated calls
            // within the same second return the cached text.
            if (time_i != cachedSecondsToNewQuests)
            {
                // Once the refresh time has passed, the flag is turned off; the string is still
                // rebuilt for the negative value.
                if (time_i < 0)
                    updateTimeToNextQuests = false;

                cachedSecondsToNewQuests = time_i;
                // Example: 3725 seconds gives 1 hour, 2 minutes and 5 seconds, formatted as
                // 01:02:05, with each part zero-padded to two digits.
                int hours_i = time_i / 3600;
                int mins_i = (time_i % 3600) / 60;
                int secs_i = time_i % 60;
                // The builder is shared through Utility, so its Length is cleared before
                // appending, and the text is copied out with ToString before returning.
                StringBuilder sb = Utility.StringBuilder;
                sb.Length = 0;
                if (hours_i < 10)
                    sb.Append("0");
                sb.Append(hours_i.ToString());
                sb.Append(":");
                if (mins_i < 10)
                    sb.Append("0");
                sb.Append(mins_i.ToString());
                sb.Append(":");
                if (secs_i < 10)
                    sb.Append("0");
                sb.Append(secs_i.ToString());

                cachedTimeToNewQuestsString = sb.ToString();
            }

            return cachedTimeToNewQuestsString;
        }

        public int ReportActiveQuestCount()
        {
            int activeQuests = 0;

            // Runs the daily refresh first, so on a new day this call also rerolls, saves and then
            // counts all slots as active; the result runs from 0 to quests.Length.
            RefreshQuests_Daily();

            for (int i = 0; i < quests.Length; i++)
            {
                if (!quests[i].QuestCompleted)
                {
                    activeQuests++;
                }
            }


            return activeQuests;

        }

        private void SetAmountNeededRewardTypeAndRewardValue(ref Quest quest, int slotPlace)
        {
            // AmountNeeded starts at 1 as a fallback. A type with no branch below, or a slot
            // outside 0 to 2, keeps that target and leaves the reward type and amount as they
            // were.
            quest.AmountNeeded = 1;

            if (quest.QuestType == Quest.QuestType_ENUM.DestroyBricks)
            {
                // Slots 0 and 1 pay 30 and 60 coins; slot 2 pays gems, 1 for most types and 2 for
                // ReachLevel and ScorePoints.
                if (slotPlace == 0)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(DESTROY_BRICKS_EASY_LOWER, DESTROY_BRICKS_EASY_UPPER);

                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 30;
                }
                else if (slotPlace == 1)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(DESTROY_BRICKS_MEDIUM_LOWER, DESTROY_BRICKS_MEDIUM_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 60;
                }
                else if (slotPlace == 2)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(DESTROY_BRICKS_HARD_LOWER, DESTROY_BRICKS_HARD_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Gem;
                    quest.QuestRewardAmount = 1;
                }
            }
            else if (quest.QuestType == Quest.QuestType_ENUM.ReachLevel)
            {
                if (slotPlace == 0)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(REACH_ROUND_EASY_LOWER, REACH_ROUND_EASY_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 30;
                }
                else if (slotPlace == 1)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(REACH_ROUND_MEDIUM_LOWER, REACH_ROUND_MEDIUM_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 60;
                }
                else if (slotPlace == 2)
                {
                    // Hard round quests pay two gems rather than one.
                    quest.AmountNeeded = UnityEngine.Random.Range(REACH_ROUND_HARD_LOWER, REACH_ROUND_HARD_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Gem;
                    quest.QuestRewardAmount = 2;
                }
            }
            else if (quest.QuestType == Quest.QuestType_ENUM.CollectGun)
            {
                if (slotPlace == 0)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_GUN_EASY_LOWER, COLLECT_GUN_EASY_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 30;
                }
                else if (slotPlace == 1)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_GUN_MEDIUM_LOWER, COLLECT_GUN_MEDIUM_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 60;
                }
                else if (slotPlace == 2)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_GUN_HARD_LOWER, COLLECT_GUN_HARD_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Gem;
                    quest.QuestRewardAmount = 1;
                }
            }
            else if (quest.QuestType == Quest.QuestType_ENUM.CollectWreckingBall)
            {
                if (slotPlace == 0)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_WRECKINGBALL_EASY_LOWER, COLLECT_WRECKINGBALL_EASY_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 30;
                }
                else if (slotPlace == 1)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_WRECKINGBALL_MEDIUM_LOWER, COLLECT_WRECKINGBALL_MEDIUM_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 60;
                }
                else if (slotPlace == 2)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_WRECKINGBALL_HARD_LOWER, COLLECT_WRECKINGBALL_HARD_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Gem;
                    quest.QuestRewardAmount = 1;
                }
            }
            else if (quest.QuestType == Quest.QuestType_ENUM.CollectFireBall)
            {
                if (slotPlace == 0)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_FIREBALL_EASY_LOWER, COLLECT_FIREBALL_EASY_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 30;
                }
                else if (slotPlace == 1)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_FIREBALL_MEDIUM_LOWER, COLLECT_FIREBALL_MEDIUM_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 60;
                }
                else if (slotPlace == 2)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_FIREBALL_HARD_LOWER, COLLECT_FIREBALL_HARD_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Gem;
                    quest.QuestRewardAmount = 1;
                }
            }
            else if (quest.QuestType == Quest.QuestType_ENUM.CollectElectricBall)
            {
                if (slotPlace == 0)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_ELECTRICBALL_EASY_LOWER, COLLECT_ELECTRICBALL_EASY_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 30;
                }
                else if (slotPlace == 1)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_ELECTRICBALL_MEDIUM_LOWER, COLLECT_ELECTRICBALL_MEDIUM_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 60;
                }
                else if (slotPlace == 2)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_ELECTRICBALL_HARD_LOWER, COLLECT_ELECTRICBALL_HARD_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Gem;
                    quest.QuestRewardAmount = 1;
                }
            }
            else if (quest.QuestType == Quest.QuestType_ENUM.CollectSlow)
            {
                if (slotPlace == 0)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_SLOWDOWNS_EASY_LOWER, COLLECT_SLOWDOWNS_EASY_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 30;
                }
                else if (slotPlace == 1)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_SLOWDOWNS_MEDIUM_LOWER, COLLECT_SLOWDOWNS_MEDIUM_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 60;
                }
                else if (slotPlace == 2)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_SLOWDOWNS_HARD_LOWER, COLLECT_SLOWDOWNS_HARD_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Gem;
                    quest.QuestRewardAmount = 1;
                }
            }
            else if (quest.QuestType == Quest.QuestType_ENUM.CollectExpandPad)
            {
                if (slotPlace == 0)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_EXPANDERS_EASY_LOWER, COLLECT_EXPANDERS_EASY_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 30;
                }
                else if (slotPlace == 1)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_EXPANDERS_MEDIUM_LOWER, COLLECT_EXPANDERS_MEDIUM_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 60;
                }
                else if (slotPlace == 2)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_EXPANDERS_HARD_LOWER, COLLECT_EXPANDERS_HARD_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Gem;
                    quest.QuestRewardAmount = 1;
                }
            }
            else if (quest.QuestType == Quest.QuestType_ENUM.CollectMultiball)
            {
                if (slotPlace == 0)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_MULTIBALLS_EASY_LOWER, COLLECT_MULTIBALLS_EASY_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 30;
                }
                else if (slotPlace == 1)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_MULTIBALLS_MEDIUM_LOWER, COLLECT_MULTIBALLS_MEDIUM_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 60;
                }
                else if (slotPlace == 2)
                {
                    quest.AmountNeeded = UnityEngine.Random.Range(COLLECT_MULTIBALLS_HARD_LOWER, COLLECT_MULTIBALLS_HARD_UPPER);
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Gem;
                    quest.QuestRewardAmount = 1;
                }
            }
            else if (quest.QuestType == Quest.QuestType_ENUM.ScorePoints)
            {
                if (slotPlace == 0)
                {
                    // Dividing by 1000 and then multiplying floors the target to whole thousands,
                    // so a draw of 63457 becomes 63000.
                    int amountNeeded = UnityEngine.Random.Range(SCORE_POINTS_EASY_LOWER, SCORE_POINTS_EASY_UPPER) / 1000;
                    quest.AmountNeeded = amountNeeded * 1000;
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 30;
                }
                else if (slotPlace == 1)
                {
                    int amountNeeded = UnityEngine.Random.Range(SCORE_POINTS_MEDIUM_LOWER, SCORE_POINTS_MEDIUM_UPPER) / 1000;
                    quest.AmountNeeded = amountNeeded * 1000;
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Coin;
                    quest.QuestRewardAmount = 60;
                }
                else if (slotPlace == 2)
                {
                    // Hard score targets run from 140000 to 159000 and pay two gems.
                    int amountNeeded = UnityEngine.Random.Range(SCORE_POINTS_HARD_LOWER, SCORE_POINTS_HARD_UPPER) / 1000;
                    quest.AmountNeeded = amountNeeded * 1000;
                    quest.QuestRewardType = Quest.QuestRewardType_ENUM.Gem;
                    quest.QuestRewardAmount = 2;
                }
            }
        }
    }
}
