/*
 * Holds the saved player profile and turns it into a binary stream and back through
 * IBinarySerializable. Serialize always writes format 7. Deserialize dispatches on the stored
 * format id to one of seven readers, and each reader consumes fields in exactly the order that
 * format wrote them. Currency and booster counts are held masked by random offsets behind
 * properties: Serialize writes the unmasked values through the getters, readers for formats 4 to 7
 * assign through the setters, and readers for formats 1 to 3 load the raw fields and zero the
 * offsets. After any read, a shared step unlocks the level that follows maxLevelCompleted. The
 * constructor depends on LevelManager.Instance to size the level array.
 */
using Titan.Levels;
using Titan.Localization;
using Titan.Managers;
using Titan.Match;
using Titan.Serialization;
using System;
using UnityEngine;

namespace Titan
{
    public class SerializedPlayerData : IBinarySerializable
    {
        /// <summary>
        /// Serialize writes this id first. A new id needs a new case in Deserialize and a matching
        /// reader, and the older readers have to stay so that existing saves still load.
        /// </summary>
        private const int CURRENT_FORMAT_ID = 7; // !!! IF EVER CHANGE == UPGRADE SerializedPlayerData.Deserialize !!!

        public LocalizationLanguage language;
        public bool audioSFXEnabled;
        public bool audioMusicEnabled;
        public bool notificationsEnabled;
        public bool isPayingUser;
        
        /// <summary>
        /// Each setter picks a new offset from UnityEngine.Random.Range(1, 100), which excludes its
        /// upper bound and so gives 1 to 99. The backing field then stores value plus offset.
        /// Reading a backing field directly gives the masked number, so other code should use the
        /// properties.
        /// </summary>
        private long pc_o; // the randomized value decided upon each write and read (see format version 3)
        private long sc_o; // the randomized value decided upon each write and read (see format version 3)
        private byte fb_o; // the randomized value decided upon each write and read (see format version 3)
        private byte wb_o; // the randomized value decided upon each write and read (see format version 3)
        private byte sp_o; // the randomized value decided upon each write and read (see format version 3)

        /// <summary>
        /// 7th format version
        /// </summary>
        private long primaryCurrency;
        private long secondaryCurrency;
        /// <summary>
        /// The offsets start at 0, so each booster getter returns 2 until a setter or a reader
        /// assigns it.
        /// </summary>
        private byte boosterFireBall = 2;
        private byte boosterWreckingBall = 2;
        private byte boosterShootingPad = 2;
        public bool isCheating;
        public int energy;
        public long lastEnergyRefillDateTime;
        public long unlimitedLivesUntilDateTime;
        public byte equippedPadId;
        public byte equippedPadColorId;
        public long lastUpsaleOfferShownDateTime;
        public string mostExpensiveItemBoughtSKU = string.Empty;
        public long breakoutModeBestScore;
        public long lastFacebookConnectDialogOpenTime;
        public byte numberOfFacebookConnectDialogShown;
        public bool hasConnectedToFacebook;
        public long lastFacebookSendLifeDialogShown;
        public bool showWatchVideoTutorial = true;
        public long previousDailyRewardCollectionTime;
        public long timeOfLastActivity;
        public long previousVideoRewardFillTime;
        public byte videosInCurrentBatch; // Resets each time you wait for new batch
        public byte videosWatchedToday; // Resets each new day is coming
        public long videosWatchedTotal; // Resets only after game is finished
        public bool recievedGemFromVideosToday; // Resets each new day is coming
        public int[] tutorialTipsData;
        public byte boosterNumberUnlocked;
        public LevelData[] levelDataArray;
        
        public int maxLevelCompleted;
        public int focusedLevelId;
        public int latestLevelIdWithFocusAnimationPlayed = -1;

        public bool starterPack_isOfferInProgress;
        public bool starterPack_isOfferOver;
        /// <summary>
        /// DateTime.MinValue is the default when the offer was never shown. A reader for a format
        /// without these fields leaves them at that value.
        /// </summary>
        public DateTime starterPack_firstShownDateTime = DateTime.MinValue;
        public DateTime starterPack_lastShownDateTime = DateTime.MinValue;
        public DateTime starterPack_boughtDateTime = DateTime.MinValue;

        public DateTime payingUserSpecialOffer_firstShownDateTime = DateTime.MinValue;
        public DateTime payingUserSpecialOffer_lastShownDateTime = DateTime.MinValue;
        public bool payingUserSpecialOffer_over;
        public bool payingUserSpecialOffer_active;

        public DateTime saveMe_lastVideoWatchedDateTime = DateTime.MinValue;
        public int saveMe_numberOfVideosWatchedToday;
        public int saveMeBreakout_numberOfVideosWatchedToday;

        /// <summary>
        /// Level index i is built as LevelData(i+1), so index 0 holds level 1 and index 199 holds
        /// level 200. The size of tutorialTipsData is fixed here, and every reader fills it by
        /// index.
        /// </summary>
        public SerializedPlayerData()
        {
            tutorialTipsData = new int[(int)Titan.Ui.TutorialTip.TutorialTipType.Count];
            levelDataArray = new LevelData[LevelManager.Instance.NumberOfLevels];

            for (int i = 0; i < levelDataArray.Length; i++)
            {
                levelDataArray[i] = new LevelData(i+1);
            }
        }

        /// <summary>
        /// The getter returns the stored field minus pc_o and raises the current player's
        /// IsCheating flag when that real amount is at least twice the remote config value.
        /// Serialize also goes through this getter, so the check runs on every save too. For
        /// example, setting 500 with an offset of 37 stores 537, and the getter returns 537 - 37 =
        /// 500.
        /// </summary>
        public long PrimaryCurrency
        {
            get
            {
                if (primaryCurrency - pc_o >= RemoteConfig.Instance.values.currency_primary_6_value * 2)
                {
                    PlayerManager.Instance.CurrentPlayer.IsCheating = true;
                }
                return primaryCurrency - pc_o;
            }
            set
            {
                primaryCurrency = value;
                pc_o = UnityEngine.Random.Range(1, 100);
                primaryCurrency += pc_o;
            }
        }

        /// <summary>
        /// Same masking and cheat check as PrimaryCurrency, using sc_o and the secondary remote
        /// config value as the threshold.
        /// </summary>
        public long SecondaryCurrency
        {
            get
            {
                if (secondaryCurrency - sc_o >= RemoteConfig.Instance.values.currency_secondary_6_value * 2)
                {
                    PlayerManager.Instance.CurrentPlayer.IsCheating = true;
                }
                return secondaryCurrency - sc_o;
            }
            set
            {
                secondaryCurrency = value;
                sc_o = UnityEngine.Random.Range(1, 100);
                secondaryCurrency += sc_o;
            }
        }

        /// <summary>
        /// Byte arithmetic wraps around in both directions, so any value round-trips. For example,
        /// setting 200 with an offset of 80 stores (200 + 80) mod 256 = 24, and the getter computes
        /// (byte)(24 - 80) = 200. There is no cheat check here.
        /// </summary>
        public byte BoosterFireBall
        {
            get
            {
                return (byte)(boosterFireBall - fb_o);
            }
            set
            {
                boosterFireBall = value;
                fb_o = (byte)UnityEngine.Random.Range(1, 100);
                boosterFireBall += fb_o;
            }
        }

        public byte BoosterWreckingBall
        {
            get
            {
                return (byte)(boosterWreckingBall - wb_o);
            }
            set
            {
                boosterWreckingBall = value;
                wb_o = (byte)UnityEngine.Random.Range(1, 100);
                boosterWreckingBall += wb_o;
            }
        }

        public byte BoosterShootingPad
        {
            get
            {
                return (byte)(boosterShootingPad - sp_o);
            }
            set
            {
                boosterShootingPad = value;
                sp_o = (byte)UnityEngine.Random.Range(1, 100);
                boosterShootingPad += sp_o;
            }
        }

        #region IBinarySerializableInterface
        /// <summary>
        /// The write order is the format: Deserialize_Version_7 has to read the same fields, with
        /// the same types, in the same order. The language is written as the enum name string.
        /// </summary>
        void IBinarySerializable.Serialize(IBinaryWrite bw)
        {
            bw.Write(CURRENT_FORMAT_ID);
            bw.Write(language.ToString());
            bw.Write(audioSFXEnabled);
            bw.Write(audioMusicEnabled);
            bw.Write(notificationsEnabled);
            bw.Write(isPayingUser);
            // These properties write real values, not masked ones, so a reader can apply new
            // offsets when it assigns them.
            bw.Write(PrimaryCurrency);
            bw.Write(SecondaryCurrency);
            bw.Write(BoosterFireBall);
            bw.Write(BoosterWreckingBall);
            bw.Write(BoosterShootingPad);
            bw.Write(isCheating);
            bw.Write(energy);
            bw.Write(lastEnergyRefillDateTime);
            bw.Write(unlimitedLivesUntilDateTime);
            bw.Write(equippedPadId);
            bw.Write(equippedPadColorId);
            bw.Write(lastUpsaleOfferShownDateTime);
            bw.Write(mostExpensiveItemBoughtSKU);
            bw.Write(breakoutModeBestScore);
            bw.Write(lastFacebookConnectDialogOpenTime);
            bw.Write(numberOfFacebookConnectDialogShown);
            bw.Write(hasConnectedToFacebook);
            bw.Write(lastFacebookSendLifeDialogShown);
            bw.Write(showWatchVideoTutorial);
            bw.Write(previousDailyRewardCollectionTime);
            bw.Write(timeOfLastActivity);
            bw.Write(previousVideoRewardFillTime);
            bw.Write(videosInCurrentBatch);
            bw.Write(videosWatchedToday);
            bw.Write(videosWatchedTotal);
            bw.Write(recievedGemFromVideosToday);
            // Both arrays are prefixed with an int count, and the readers loop over that count.
            int tipsDataCount = tutorialTipsData.Length;
            bw.Write(tipsDataCount);
            for (int i = 0; i < tipsDataCount; i++)
            {
                bw.Write(tutorialTipsData[i]);
            }
            bw.Write(boosterNumberUnlocked);
            int length = levelDataArray.Length;
            bw.Write(length);
            for (int i = 0; i < length; i++)
            {
                ((IBinarySerializable)levelDataArray[i]).Serialize(bw);
            }
            bw.Write(maxLevelCompleted);
            bw.Write(focusedLevelId);
            bw.Write(latestLevelIdWithFocusAnimationPlayed);
            bw.Write(starterPack_isOfferInProgress);
            bw.Write(starterPack_isOfferOver);
            // DateTime.ToBinary keeps the Kind together with the ticks, and the readers restore
            // both with DateTime.FromBinary.
            bw.Write(starterPack_firstShownDateTime.ToBinary());
            bw.Write(starterPack_lastShownDateTime.ToBinary());
            bw.Write(starterPack_boughtDateTime.ToBinary());
            bw.Write(payingUserSpecialOffer_firstShownDateTime.ToBinary());
            bw.Write(payingUserSpecialOffer_lastShownDateTime.ToBinary());
            bw.Write(payingUserSpecialOffer_over);
            bw.Write(payingUserSpecialOffer_active);
            bw.Write(saveMe_lastVideoWatchedDateTime.ToBinary());
            bw.Write(saveMe_numberOfVideosWatchedToday);
            bw.Write(saveMeBreakout_numberOfVideosWatchedToday);
        }

        /// <summary>
        /// If the format id is unknown, nothing is read and every field keeps its constructor
        /// default, but the unlock step below still runs.
        /// </summary>
        void IBinarySerializable.Deserialize(IBinaryRead br)
        {
            int formatId = br.ReadInt32();

            switch (formatId)
            {
                case 1:
                    Deserialize_Version_1(br);
                    break;
                case 2:
                    Deserialize_Version_2(br);
                    break;
                case 3:
                    Deserialize_Version_3(br);
                    break;
                case 4:
                    Deserialize_Version_4(br);
                    break;
                case 5:
                    Deserialize_Version_5(br);
                    break;
                case 6:
                    Deserialize_Version_6(br);
                    break;
                case 7:
                    Deserialize_Version_7(br);
                    break;
                default:
                    break;
            }

            // This is skipped when every level is completed, because then the index
            // maxLevelCompleted would point one past the end of levelDataArray.
            if (maxLevelCompleted != LevelManager.Instance.NumberOfLevels)
            {
                TryToUnlockNextLevelAfterUpgrade();
            }
        }

        /// <summary>
        /// maxLevelCompleted is used as an index, which makes it the zero-based slot of the next
        /// level. For example, with 5 completed, index 5 (level 6) is unlocked if it is still
        /// locked, focusedLevelId becomes 6, and the asset "Levels/LevelTree/Level-6" supplies the
        /// brick colour scheme.
        /// </summary>
        private void TryToUnlockNextLevelAfterUpgrade()
        {
            // MaxLevelCompleted points to the last compeleted level we are not trying to open it if we have it opened already
            if (levelDataArray[maxLevelCompleted].locked)
            {
                levelDataArray[maxLevelCompleted].locked = false;
                focusedLevelId = maxLevelCompleted + 1;

                // If no Level asset is found at that path, the newly unlocked level keeps its
                // current brickColorSchemeIndex.
                var levelTreeAssets = Resources.Load<Level>("Levels/LevelTree/Level-" + focusedLevelId);
                if (levelTreeAssets != null)
                {
                    // focusedLevelId - 1 equals maxLevelCompleted, so this updates the same entry
                    // that was just unlocked.
                    levelDataArray[focusedLevelId - 1].brickColorSchemeIndex = levelTreeAssets.BrickColorSchemeIndex;
                }
            }
        }

        int IBinarySerializable.GetCurrentFormatId()
        {
            return CURRENT_FORMAT_ID;
        }

        /// <summary>
        /// Reads the exact layout that Serialize writes.
        /// </summary>
        private void Deserialize_Version_7(IBinaryRead br)
        {
            language = LocalizationManager.SetupPlayerLanguage(br.ReadString());
            audioSFXEnabled = br.ReadBoolean();
            audioMusicEnabled = br.ReadBoolean();
            notificationsEnabled = br.ReadBoolean();
            isPayingUser = br.ReadBoolean();
            // Assigning through the properties gives each value a new random offset on every load.
            PrimaryCurrency = br.ReadInt64();
            SecondaryCurrency = br.ReadInt64();
            BoosterFireBall = br.ReadByte();
            BoosterWreckingBall = br.ReadByte();
            BoosterShootingPad = br.ReadByte();
            isCheating = br.ReadBoolean();
            // A stored cheating flag is reported to analytics again on each load.
            if (isCheating)
            {
                AnalyticsManager.Instance.MarkUserAsCheater();
            }
            energy = br.ReadInt32();
            lastEnergyRefillDateTime = br.ReadInt64();
            unlimitedLivesUntilDateTime = br.ReadInt64();
            equippedPadId = br.ReadByte();
            equippedPadColorId = br.ReadByte();
            lastUpsaleOfferShownDateTime = br.ReadInt64();
            mostExpensiveItemBoughtSKU = br.ReadString();
            breakoutModeBestScore = br.ReadInt64();
            lastFacebookConnectDialogOpenTime = br.ReadInt64();
            numberOfFacebookConnectDialogShown = br.ReadByte();
            hasConnectedToFacebook = br.ReadBoolean();
            lastFacebookSendLifeDialogShown = br.ReadInt64();
            showWatchVideoTutorial = br.ReadBoolean();
            previousDailyRewardCollectionTime = br.ReadInt64();
            timeOfLastActivity = br.ReadInt64();
            previousVideoRewardFillTime = br.ReadInt64();
            videosInCurrentBatch = br.ReadByte();
            videosWatchedToday = br.ReadByte();
            videosWatchedTotal = br.ReadInt64();
            recievedGemFromVideosToday = br.ReadBoolean();
            // The stored tip count has to fit the array sized in the constructor, because entries
            // are written by index.
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                tutorialTipsData[i] = br.ReadInt32();
            }
            boosterNumberUnlocked = br.ReadByte();
            count = br.ReadInt32();
            // The stored level count drives the loop, and each LevelData reads its own block from
            // the stream.
            for (int i = 0; i < count; i++)
            {
                ((IBinarySerializable)levelDataArray[i]).Deserialize(br);
            }
            maxLevelCompleted = br.ReadInt32();
            focusedLevelId = br.ReadInt32();
            latestLevelIdWithFocusAnimationPlayed = br.ReadInt32();

            starterPack_isOfferInProgress = br.ReadBoolean();
            starterPack_isOfferOver = br.ReadBoolean();
            starterPack_firstShownDateTime = DateTime.FromBinary(br.ReadInt64());
            starterPack_lastShownDateTime = DateTime.FromBinary(br.ReadInt64());
            starterPack_boughtDateTime = DateTime.FromBinary(br.ReadInt64());

            payingUserSpecialOffer_firstShownDateTime = DateTime.FromBinary(br.ReadInt64());
            payingUserSpecialOffer_lastShownDateTime = DateTime.FromBinary(br.ReadInt64());
            payingUserSpecialOffer_over = br.ReadBoolean();
            payingUserSpecialOffer_active = br.ReadBoolean();

            saveMe_lastVideoWatchedDateTime = DateTime.FromBinary(br.ReadInt64());
            saveMe_numberOfVideosWatchedToday = br.ReadInt32();
            saveMeBreakout_numberOfVideosWatchedToday = br.ReadInt32();
        }

        /// <summary>
        /// Same layout as format 7 but without the final saveMeBreakout counter, which stays at 0.
        /// </summary>
        private void Deserialize_Version_6(IBinaryRead br)
        {
            language = LocalizationManager.SetupPlayerLanguage(br.ReadString());
            audioSFXEnabled = br.ReadBoolean();
            audioMusicEnabled = br.ReadBoolean();
            notificationsEnabled = br.ReadBoolean();
            isPayingUser = br.ReadBoolean();
            PrimaryCurrency = br.ReadInt64();
            SecondaryCurrency = br.ReadInt64();
            BoosterFireBall = br.ReadByte();
            BoosterWreckingBall = br.ReadByte();
            BoosterShootingPad = br.ReadByte();
            isCheating = br.ReadBoolean();
            if (isCheating)
            {
                AnalyticsManager.Instance.MarkUserAsCheater();
            }
            energy = br.ReadInt32();
            lastEnergyRefillDateTime = br.ReadInt64();
            unlimitedLivesUntilDateTime = br.ReadInt64();
            equippedPadId = br.ReadByte();
            equippedPadColorId = br.ReadByte();
            lastUpsaleOfferShownDateTime = br.ReadInt64();
            mostExpensiveItemBoughtSKU = br.ReadString();
            breakoutModeBestScore = br.ReadInt64();
            lastFacebookConnectDialogOpenTime = br.ReadInt64();
            numberOfFacebookConnectDialogShown = br.ReadByte();
            hasConnectedToFacebook = br.ReadBoolean();
            lastFacebookSendLifeDialogShown = br.ReadInt64();
            showWatchVideoTutorial = br.ReadBoolean();
            previousDailyRewardCollectionTime = br.ReadInt64();
            timeOfLastActivity = br.ReadInt64();
            previousVideoRewardFillTime = br.ReadInt64();
            videosInCurrentBatch = br.ReadByte();
            videosWatchedToday = br.ReadByte();
            videosWatchedTotal = br.ReadInt64();
            recievedGemFromVideosToday = br.ReadBoolean();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                tutorialTipsData[i] = br.ReadInt32();
            }
            boosterNumberUnlocked = br.ReadByte();
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ((IBinarySerializable)levelDataArray[i]).Deserialize(br);
            }
            maxLevelCompleted = br.ReadInt32();
            focusedLevelId = br.ReadInt32();
            latestLevelIdWithFocusAnimationPlayed = br.ReadInt32();

            starterPack_isOfferInProgress = br.ReadBoolean();
            starterPack_isOfferOver = br.ReadBoolean();
            starterPack_firstShownDateTime = DateTime.FromBinary(br.ReadInt64());
            starterPack_lastShownDateTime = DateTime.FromBinary(br.ReadInt64());
            starterPack_boughtDateTime = DateTime.FromBinary(br.ReadInt64());

            payingUserSpecialOffer_firstShownDateTime = DateTime.FromBinary(br.ReadInt64());
            payingUserSpecialOffer_lastShownDateTime = DateTime.FromBinary(br.ReadInt64());
            payingUserSpecialOffer_over = br.ReadBoolean();
            payingUserSpecialOffer_active = br.ReadBoolean();

            saveMe_lastVideoWatchedDateTime = DateTime.FromBinary(br.ReadInt64());
            saveMe_numberOfVideosWatchedToday = br.ReadInt32();
        }

        /// <summary>
        /// Same layout as format 6 but without the three save-me fields at the end, which keep
        /// their defaults.
        /// </summary>
        private void Deserialize_Version_5(IBinaryRead br)
        {
            language = LocalizationManager.SetupPlayerLanguage(br.ReadString());
            audioSFXEnabled = br.ReadBoolean();
            audioMusicEnabled = br.ReadBoolean();
            notificationsEnabled = br.ReadBoolean();
            isPayingUser = br.ReadBoolean();
            PrimaryCurrency = br.ReadInt64();
            SecondaryCurrency = br.ReadInt64();
            BoosterFireBall = br.ReadByte();
            BoosterWreckingBall = br.ReadByte();
            BoosterShootingPad = br.ReadByte();
            isCheating = br.ReadBoolean();
            if (isCheating)
            {
                AnalyticsManager.Instance.MarkUserAsCheater();
            }
            energy = br.ReadInt32();
            lastEnergyRefillDateTime = br.ReadInt64();
            unlimitedLivesUntilDateTime = br.ReadInt64();
            equippedPadId = br.ReadByte();
            equippedPadColorId = br.ReadByte();
            lastUpsaleOfferShownDateTime = br.ReadInt64();
            mostExpensiveItemBoughtSKU = br.ReadString();
            breakoutModeBestScore = br.ReadInt64();
            lastFacebookConnectDialogOpenTime = br.ReadInt64();
            numberOfFacebookConnectDialogShown = br.ReadByte();
            hasConnectedToFacebook = br.ReadBoolean();
            lastFacebookSendLifeDialogShown = br.ReadInt64();
            showWatchVideoTutorial = br.ReadBoolean();
            previousDailyRewardCollectionTime = br.ReadInt64();
            timeOfLastActivity = br.ReadInt64();
            previousVideoRewardFillTime = br.ReadInt64();
            videosInCurrentBatch = br.ReadByte();
            videosWatchedToday = br.ReadByte();
            videosWatchedTotal = br.ReadInt64();
            recievedGemFromVideosToday = br.ReadBoolean();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                tutorialTipsData[i] = br.ReadInt32();
            }
            boosterNumberUnlocked = br.ReadByte();
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ((IBinarySerializable)levelDataArray[i]).Deserialize(br);
            }
            maxLevelCompleted = br.ReadInt32();
            focusedLevelId = br.ReadInt32();
            latestLevelIdWithFocusAnimationPlayed = br.ReadInt32();

            starterPack_isOfferInProgress = br.ReadBoolean();
            starterPack_isOfferOver = br.ReadBoolean();
            starterPack_firstShownDateTime = DateTime.FromBinary(br.ReadInt64());
            starterPack_lastShownDateTime = DateTime.FromBinary(br.ReadInt64());
            starterPack_boughtDateTime = DateTime.FromBinary(br.ReadInt64());

            payingUserSpecialOffer_firstShownDateTime = DateTime.FromBinary(br.ReadInt64());
            payingUserSpecialOffer_lastShownDateTime = DateTime.FromBinary(br.ReadInt64());
            payingUserSpecialOffer_over = br.ReadBoolean();
            payingUserSpecialOffer_active = br.ReadBoolean();
        }

        /// <summary>
        /// Compared with format 5, this layout has no mostExpensiveItemBoughtSKU,
        /// recievedGemFromVideosToday, starterPack_boughtDateTime or paying-user offer fields. All
        /// of these keep their defaults.
        /// </summary>
        private void Deserialize_Version_4(IBinaryRead br)
        {
            language = LocalizationManager.SetupPlayerLanguage(br.ReadString());
            audioSFXEnabled = br.ReadBoolean();
            audioMusicEnabled = br.ReadBoolean();
            notificationsEnabled = br.ReadBoolean();
            isPayingUser = br.ReadBoolean();
            PrimaryCurrency = br.ReadInt64();
            SecondaryCurrency = br.ReadInt64();
            BoosterFireBall = br.ReadByte();
            BoosterWreckingBall = br.ReadByte();
            BoosterShootingPad = br.ReadByte();
            isCheating = br.ReadBoolean();
            if (isCheating)
            {
                AnalyticsManager.Instance.MarkUserAsCheater();
            }
            energy = br.ReadInt32();
            lastEnergyRefillDateTime = br.ReadInt64();
            unlimitedLivesUntilDateTime = br.ReadInt64();
            equippedPadId = br.ReadByte();
            equippedPadColorId = br.ReadByte();
            lastUpsaleOfferShownDateTime = br.ReadInt64();
            breakoutModeBestScore = br.ReadInt64();
            lastFacebookConnectDialogOpenTime = br.ReadInt64();
            numberOfFacebookConnectDialogShown = br.ReadByte();
            hasConnectedToFacebook = br.ReadBoolean();
            lastFacebookSendLifeDialogShown = br.ReadInt64();
            showWatchVideoTutorial = br.ReadBoolean();
            previousDailyRewardCollectionTime = br.ReadInt64();
            timeOfLastActivity = br.ReadInt64();
            previousVideoRewardFillTime = br.ReadInt64();
            videosInCurrentBatch = br.ReadByte();
            videosWatchedToday = br.ReadByte();
            videosWatchedTotal = br.ReadInt64();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                tutorialTipsData[i] = br.ReadInt32();
            }
            boosterNumberUnlocked = br.ReadByte();
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ((IBinarySerializable)levelDataArray[i]).Deserialize(br);
            }
            maxLevelCompleted = br.ReadInt32();
            focusedLevelId = br.ReadInt32();
            latestLevelIdWithFocusAnimationPlayed = br.ReadInt32();

            starterPack_isOfferInProgress = br.ReadBoolean();
            starterPack_isOfferOver = br.ReadBoolean();
            starterPack_firstShownDateTime = DateTime.FromBinary(br.ReadInt64());
            starterPack_lastShownDateTime = DateTime.FromBinary(br.ReadInt64());
        }

        /// <summary>
        /// Format 3 stores unmasked values and has none of the cheating, unlimited-lives, upsell,
        /// SKU, gem-flag or starter-pack fields.
        /// </summary>
        private void Deserialize_Version_3(IBinaryRead br)
        {
            language = LocalizationManager.SetupPlayerLanguage(br.ReadString());
            audioSFXEnabled = br.ReadBoolean();
            audioMusicEnabled = br.ReadBoolean();
            notificationsEnabled = br.ReadBoolean();
            isPayingUser = br.ReadBoolean();
            // Values are written into the backing fields directly, without going through the
            // setters. Zeroing the offsets at the end makes the getters return them unchanged.
            primaryCurrency = br.ReadInt64();
            secondaryCurrency = br.ReadInt64();
            boosterFireBall = br.ReadByte();
            boosterWreckingBall = br.ReadByte();
            boosterShootingPad = br.ReadByte();
            energy = br.ReadInt32();
            lastEnergyRefillDateTime = br.ReadInt64();
            equippedPadId = br.ReadByte();
            equippedPadColorId = br.ReadByte();
            breakoutModeBestScore = br.ReadInt64();
            lastFacebookConnectDialogOpenTime = br.ReadInt64();
            numberOfFacebookConnectDialogShown = br.ReadByte();
            hasConnectedToFacebook = br.ReadBoolean();
            lastFacebookSendLifeDialogShown = br.ReadInt64();
            showWatchVideoTutorial = br.ReadBoolean();
            previousDailyRewardCollectionTime = br.ReadInt64();
            timeOfLastActivity = br.ReadInt64();
            previousVideoRewardFillTime = br.ReadInt64();
            videosInCurrentBatch = br.ReadByte();
            videosWatchedToday = br.ReadByte();
            videosWatchedTotal = br.ReadInt64();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                tutorialTipsData[i] = br.ReadInt32();
            }
            boosterNumberUnlocked = br.ReadByte();
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ((IBinarySerializable)levelDataArray[i]).Deserialize(br);
            }
            maxLevelCompleted = br.ReadInt32();
            focusedLevelId = br.ReadInt32();
            latestLevelIdWithFocusAnimationPlayed = br.ReadInt32();

            // This resets any offset left over from a previous setter call, which would otherwise
            // be subtracted from these raw values.
            pc_o = 0;
            sc_o = 0;
            fb_o = 0;
            wb_o = 0;
            sp_o = 0;
        }

        /// <summary>
        /// Format 2 has no Facebook fields and no stored focusedLevelId. The focused level is
        /// derived from maxLevelCompleted, with a result of 0 raised to 1.
        /// </summary>
        private void Deserialize_Version_2(IBinaryRead br)
        {
            language = LocalizationManager.SetupPlayerLanguage(br.ReadString());
            audioSFXEnabled = br.ReadBoolean();
            audioMusicEnabled = br.ReadBoolean();
            notificationsEnabled = br.ReadBoolean();
            isPayingUser = br.ReadBoolean();
            primaryCurrency = br.ReadInt64();
            secondaryCurrency = br.ReadInt64();
            boosterFireBall = br.ReadByte();
            boosterWreckingBall = br.ReadByte();
            boosterShootingPad = br.ReadByte();
            energy = br.ReadInt32();
            lastEnergyRefillDateTime = br.ReadInt64();
            equippedPadId = br.ReadByte();
            equippedPadColorId = br.ReadByte();
            breakoutModeBestScore = br.ReadInt64();
            showWatchVideoTutorial = br.ReadBoolean();
            previousDailyRewardCollectionTime = br.ReadInt64();
            timeOfLastActivity = br.ReadInt64();
            previousVideoRewardFillTime = br.ReadInt64();
            videosInCurrentBatch = br.ReadByte();
            videosWatchedToday = br.ReadByte();
            videosWatchedTotal = br.ReadInt64();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                tutorialTipsData[i] = br.ReadInt32();
            }
            boosterNumberUnlocked = br.ReadByte();
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ((IBinarySerializable)levelDataArray[i]).Deserialize(br);
            }
            maxLevelCompleted = br.ReadInt32();
            focusedLevelId = maxLevelCompleted;
            if (focusedLevelId == 0)
            {
                focusedLevelId = 1;
            }
            latestLevelIdWithFocusAnimationPlayed = br.ReadInt32();

            // Index 199 is level 200 and index 200 is level 201. If level 200 is open, level 201
            // is opened and focused, and a maxLevelCompleted of 199 is raised to 200. This needs
            // at least 201 levels in levelDataArray.
            if (levelDataArray[199].locked == false)
            {
                levelDataArray[200].locked = false;
                focusedLevelId = 201;
                if (maxLevelCompleted == 199)
                {
                    maxLevelCompleted = 200;
                }
            }

            pc_o = 0;
            sc_o = 0;
            fb_o = 0;
            wb_o = 0;
            sp_o = 0;
        }

        /// <summary>
        /// Same as format 2 but without videosInCurrentBatch, which keeps its default, and without
        /// the level-201 step. Offsets are zeroed for the same reason.
        /// </summary>
        private void Deserialize_Version_1(IBinaryRead br)
        {
            language = LocalizationManager.SetupPlayerLanguage(br.ReadString());
            audioSFXEnabled = br.ReadBoolean();
            audioMusicEnabled = br.ReadBoolean();
            notificationsEnabled = br.ReadBoolean();
            isPayingUser = br.ReadBoolean();
            primaryCurrency = br.ReadInt64();
            secondaryCurrency = br.ReadInt64();
            boosterFireBall = br.ReadByte();
            boosterWreckingBall = br.ReadByte();
            boosterShootingPad = br.ReadByte();
            energy = br.ReadInt32();
            lastEnergyRefillDateTime = br.ReadInt64();
            equippedPadId = br.ReadByte();
            equippedPadColorId = br.ReadByte();
            breakoutModeBestScore = br.ReadInt64();
            showWatchVideoTutorial = br.ReadBoolean();
            previousDailyRewardCollectionTime = br.ReadInt64();
            timeOfLastActivity = br.ReadInt64();
            previousVideoRewardFillTime = br.ReadInt64();
            videosWatchedToday = br.ReadByte();
            videosWatchedTotal = br.ReadInt64();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                tutorialTipsData[i] = br.ReadInt32();
            }
            boosterNumberUnlocked = br.ReadByte();
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ((IBinarySerializable)levelDataArray[i]).Deserialize(br);
            }
            maxLevelCompleted = br.ReadInt32();
            focusedLevelId = maxLevelCompleted;
            if (focusedLevelId == 0)
            {
                focusedLevelId = 1;
            }
            latestLevelIdWithFocusAnimationPlayed = br.ReadInt32();

            pc_o = 0;
            sc_o = 0;
            fb_o = 0;
            wb_o = 0;
            sp_o = 0;
        }
        #endregion
    }
}
