/*
 * Keeps one player's saved progress. Most values live in a SerializedPlayerData object, pad
 * ownership lives in one SerializedPadData per pad skin path, and power-up levels live in a
 * SerializedPowerUpData, with properties forwarding to them. Settings setters, currency changes
 * and most pad changes call GameManager.SaveGame, while most game-parameter setters leave saving
 * to the caller. Serialize writes a format id, the three blocks and the quest manager's state; the
 * version readers accept older layouts and tell each pad which index it is through
 * currentPadDeserializationId. Save and SaveOnCloud take a BinarySerializer, and the cloud path
 * copies its bytes into a reused buffer before handing them to GooglePlayManager.
 */
using System;
using Titan.Localization;
using Titan.Managers;
using Titan.Match;
using Titan.Serialization;
using UnityEngine;
using Titan.Levels;

namespace Titan
{
    public class Player : IBinarySerializable
    {
        #region Accessors

        /// <summary>
        /// The four settings properties save the whole game on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public LocalizationLanguage Language
        {
            get
            {
                return serializedPlayerData.language;
            }
            set
            {
                serializedPlayerData.language = value;
                GameManager.Instance.SaveGame();
            }
        }

        public bool AudioSFXEnabled
        {
            get
            {
                return serializedPlayerData.audioSFXEnabled;
            }
            set
            {
                serializedPlayerData.audioSFXEnabled = value;
                GameManager.Instance.SaveGame();
            }
        }

        public bool AudioMusicEnabled
        {
            get
            {
                return serializedPlayerData.audioMusicEnabled;
            }
            set
            {
                serializedPlayerData.audioMusicEnabled = value;
                GameManager.Instance.SaveGame();
            }
        }

        public bool NotificationsEnabled
        {
            get
            {
                return serializedPlayerData.notificationsEnabled;
            }
            set
            {
                serializedPlayerData.notificationsEnabled = value;
                GameManager.Instance.SaveGame();
            }
        }

        #endregion
        private const string CLOUD_SAVED_GAME_FILENAME = "player"; //Maximum 12 characters according to Google

        //Bump this number up when making a change to this class and make sure to alter the Deserialize method
        private const int CURRENT_FORMAT_ID = 3;

        /// <summary>
        /// Static, so it is shared by all Player instances.
        /// </summary>
        private static bool preventNextSaveToCloud = false;

        // Equipped PAD Skin prefab
        PadSkin padSkinPrefab;
        public PadSkin PadSkinPrefab { get { return padSkinPrefab; } }

        // Equipped Brick Theme prefab
        BrickTheme brickThemePrefab;
        public BrickTheme BrickThemePrefab { get { return brickThemePrefab; } }
        /// <summary>
        /// Only the first brick theme path is ever loaded.
        /// </summary>
        const int BRICK_THEME_PREFAB_INDEX = 0;


        /// <summary>
        /// Serialize and every version reader handle these three objects in this order.
        /// </summary>
        SerializedPlayerData serializedPlayerData;
        /// <summary>
        /// One entry per pad skin path, indexed by pad id, so its length follows the pad skin
        /// collection of this build rather than the save.
        /// </summary>
        SerializedPadData[] serializedPadDataArray;
        SerializedPowerUpData serializedPowerUpData;

        /// <summary>
        /// currentLife is not written by Serialize, so each new Player starts it at zero.
        /// </summary>
        int currentLife;
        public int CurrentLife { get { return currentLife; } set { currentLife = value; } }

        /// <summary>
        /// Set to the index of the pad being read just before that pad's Deserialize.
        /// EquipPadFromLastSession reads it, so it names the right pad only during that call.
        /// </summary>
        byte currentPadDeserializationId; //Temporary variable used while deserializing
        
        public bool IsPayingUser
        {
            get { return serializedPlayerData.isPayingUser; }
            set { serializedPlayerData.isPayingUser = value; }
        }

        #region Game parameters

        /// <summary>
        /// Both currencies are read-only here; they change only through AddPrimaryCurrency,
        /// AddSecondaryCurrency and AddStartingCurrency, which keep the balance checks and saving
        /// in one place.
        /// </summary>
        public long PrimaryCurrency
        {
            get { return serializedPlayerData.PrimaryCurrency; }
        }

        public long SecondaryCurrency
        {
            get { return serializedPlayerData.SecondaryCurrency; }
        }

        /// <summary>
        /// Unlike the settings properties, this setter and the game-parameter setters after it do
        /// not save; the caller must call GameManager.SaveGame for a change to persist.
        /// </summary>
        public byte BoosterFireBall
        {
            get { return serializedPlayerData.BoosterFireBall; }
            set { serializedPlayerData.BoosterFireBall = value; }
        }

        public byte BoosterWreckingBall
        {
            get { return serializedPlayerData.BoosterWreckingBall; }
            set { serializedPlayerData.BoosterWreckingBall = value; }
        }

        public byte BoosterShootingPad
        {
            get { return serializedPlayerData.BoosterShootingPad; }
            set { serializedPlayerData.BoosterShootingPad = value; }
        }

        public bool IsCheating
        { 
            get { return serializedPlayerData.isCheating; }
            // Any assignment, including false, also reports the user to analytics as a cheater.
            set { serializedPlayerData.isCheating = value; AnalyticsManager.Instance.MarkUserAsCheater(); }
        }

        public int Energy
        {
            get { return serializedPlayerData.energy; }
            set { serializedPlayerData.energy = value; }
        }

        public long LastEnergyRefillDateTime
        {
            get { return serializedPlayerData.lastEnergyRefillDateTime; }
            set { serializedPlayerData.lastEnergyRefillDateTime = value; }
        }

        public long UnlimitedLivesUntilDateTime
        {
            get { return serializedPlayerData.unlimitedLivesUntilDateTime; }
            set { serializedPlayerData.unlimitedLivesUntilDateTime = value; }
        }

        public byte EquippedPadId
        {
            get { return serializedPlayerData.equippedPadId; }
            set { serializedPlayerData.equippedPadId = value; }
        }

        public byte EquippedPadColorId
        {
            get { return serializedPlayerData.equippedPadColorId; }
            set { serializedPlayerData.equippedPadColorId = value; }
        }

        public long LastUpsaleOfferShownDateTime
        {
            get { return serializedPlayerData.lastUpsaleOfferShownDateTime; }
            set { serializedPlayerData.lastUpsaleOfferShownDateTime = value; }
        }

        public string MostExpensiveItemBoughtSKU
        {
            get { return serializedPlayerData.mostExpensiveItemBoughtSKU; }
            set { serializedPlayerData.mostExpensiveItemBoughtSKU = value; }
        }

        public long BreakoutModeBestScore
        {
            get { return serializedPlayerData.breakoutModeBestScore; }
            set { serializedPlayerData.breakoutModeBestScore = value; }
        }

        public long LastFacebookConnectDialogOpenTime
        {
            get { return serializedPlayerData.lastFacebookConnectDialogOpenTime; }
            set { serializedPlayerData.lastFacebookConnectDialogOpenTime = value; }
        }

        public byte NumberOfFacebookConnectDialogShown
        {
            get { return serializedPlayerData.numberOfFacebookConnectDialogShown; }
            set { serializedPlayerData.numberOfFacebookConnectDialogShown = value; }
        }

        public bool HasConnectedToFacebook
        {
            get { return serializedPlayerData.hasConnectedToFacebook; }
            set { serializedPlayerData.hasConnectedToFacebook = value; }
        }

        public long LastFacebookSendLifeDialogShown
        {
            get { return serializedPlayerData.lastFacebookSendLifeDialogShown; }
            set { serializedPlayerData.lastFacebookSendLifeDialogShown = value; }
        }

        public bool ShowWatchVideoTutorial
        {
            get { return serializedPlayerData.showWatchVideoTutorial; }
            set { serializedPlayerData.showWatchVideoTutorial = value; }
        }

        public long PreviousDailyRewardCollectionTime
        {
            get { return serializedPlayerData.previousDailyRewardCollectionTime; }
            set { serializedPlayerData.previousDailyRewardCollectionTime = value; }
        }

        public long TimeOfLastActivity
        {
            get { return serializedPlayerData.timeOfLastActivity; }
            set { serializedPlayerData.timeOfLastActivity = value; }
        }

        public long PreviousVideoRewardFillTime
        {
            get { return serializedPlayerData.previousVideoRewardFillTime; }
            set { serializedPlayerData.previousVideoRewardFillTime = value; }
        }

        public byte VideosInCurrentBatch
        {
            get { return serializedPlayerData.videosInCurrentBatch; }
            set { serializedPlayerData.videosInCurrentBatch = value; }
        }

        public byte VideosWatchedToday
        {
            get { return serializedPlayerData.videosWatchedToday; }
            set { serializedPlayerData.videosWatchedToday = value; }
        }

        public long VideosWatchedTotal
        {
            get { return serializedPlayerData.videosWatchedTotal; }
            set { serializedPlayerData.videosWatchedTotal = value; }
        }

        public bool RecievedGemFromVideosToday
        {
            get { return serializedPlayerData.recievedGemFromVideosToday; }
            set { serializedPlayerData.recievedGemFromVideosToday = value; }
        }

        public byte BoosterNumberUnlocked
        {
            get { return serializedPlayerData.boosterNumberUnlocked; }
            set { serializedPlayerData.boosterNumberUnlocked = value; }
        }

        public DateTime StarterPack_FirstShownDateTime
        {
            get { return serializedPlayerData.starterPack_firstShownDateTime; }
            set { serializedPlayerData.starterPack_firstShownDateTime = value; }
        }

        public DateTime StarterPack_LastShownDateTime
        {
            get { return serializedPlayerData.starterPack_lastShownDateTime; }
            set { serializedPlayerData.starterPack_lastShownDateTime = value; }
        }

        public DateTime StarterPack_boughtDateTime
        {
            get { return serializedPlayerData.starterPack_boughtDateTime; }
            set { serializedPlayerData.starterPack_boughtDateTime = value; }
        }

        public bool StarterPack_IsOfferOver
        {
            get { return serializedPlayerData.starterPack_isOfferOver; }
            set { serializedPlayerData.starterPack_isOfferOver = value; }
        }

        public bool StarterPack_isOfferInProgress
        {
            get { return serializedPlayerData.starterPack_isOfferInProgress; }
            set { serializedPlayerData.starterPack_isOfferInProgress = value; }
        }

        public DateTime PayingUserSpecialOffer_firstShownDateTime
        {
            get { return serializedPlayerData.payingUserSpecialOffer_firstShownDateTime; }
            set { serializedPlayerData.payingUserSpecialOffer_firstShownDateTime = value; }
        }

        public DateTime PayingUserSpecialOffer_lastShownDateTime
        {
            get { return serializedPlayerData.payingUserSpecialOffer_lastShownDateTime; }
            set { serializedPlayerData.payingUserSpecialOffer_lastShownDateTime = value; }
        }

        public bool PayingUserSpecialOffer_over
        {
            get { return serializedPlayerData.payingUserSpecialOffer_over; }
            set { serializedPlayerData.payingUserSpecialOffer_over = value; }
        }

        public bool PayingUserSpecialOffer_active
        {
            get { return serializedPlayerData.payingUserSpecialOffer_active; }
            set { serializedPlayerData.payingUserSpecialOffer_active = value; }
        }

        public DateTime SaveMeLastVideoWatchedDateTime
        {
            get { return serializedPlayerData.saveMe_lastVideoWatchedDateTime; }
            set { serializedPlayerData.saveMe_lastVideoWatchedDateTime = value; }
        }

        public int SaveMeNumberOfVideosWatchedToday
        {
            get { return serializedPlayerData.saveMe_numberOfVideosWatchedToday; }
            set { serializedPlayerData.saveMe_numberOfVideosWatchedToday = value; }
        }

        public int SaveMeBreakout_numberOfVideosWatchedToday
        {
            get { return serializedPlayerData.saveMeBreakout_numberOfVideosWatchedToday; }
            set { serializedPlayerData.saveMeBreakout_numberOfVideosWatchedToday = value; }
        }

        public int MaxLevelCompleted
        {
            get { return serializedPlayerData.maxLevelCompleted; }
            set { serializedPlayerData.maxLevelCompleted = value; }
        }

        public int FocusedLevelId
        {
            get { return serializedPlayerData.focusedLevelId; }
            set { serializedPlayerData.focusedLevelId = value; }
        }

        public int LatestLevelIdWithFocusAnimationPlayed
        {
            get { return serializedPlayerData.latestLevelIdWithFocusAnimationPlayed; }
            set { serializedPlayerData.latestLevelIdWithFocusAnimationPlayed = value; }
        }
        #endregion

        /// <summary>
        /// Order matters: the data objects must exist before LoadPadSkinAndBrickThemePrefabs reads
        /// equippedPadId and before BuyDefaultPad touches pad 0. On a player whose pad 0 is
        /// unowned, BuyDefaultPad also saves from inside the constructor.
        /// </summary>
        public Player()
        {
            serializedPlayerData = new SerializedPlayerData();
            serializedPadDataArray = new SerializedPadData[PadSkinCollection.PadSkinCollectionPrefab.PadSkinPaths.Length];
            for (int i = 0; i < serializedPadDataArray.Length; i++)
            {
                serializedPadDataArray[i] = new SerializedPadData();
            }

            serializedPowerUpData = new SerializedPowerUpData();

            LoadPadSkinAndBrickThemePrefabs();
            BuyDefaultPad();
        }

        #region Binary Serialization
        void IBinarySerializable.Serialize(IBinaryWrite bw)
        {
            bw.Write(CURRENT_FORMAT_ID);

            ((IBinarySerializable)serializedPlayerData).Serialize(bw);
            // Writes the actual pad count so the reader knows how many pad blocks follow.
            bw.Write(serializedPadDataArray.Length);
            for (int padIndex = 0; padIndex < serializedPadDataArray.Length; padIndex++)
            {
                ((IBinarySerializable)serializedPadDataArray[padIndex]).Serialize(bw);
            }
            ((IBinarySerializable)serializedPowerUpData).Serialize(bw);

            ((IBinarySerializable)QuestManager.Instance).Serialize(bw);
        }

        void IBinarySerializable.Deserialize(IBinaryRead br)
        {
            // Unknown format ids match no case and leave the player's current data in place.
            int formatId = br.ReadInt32();

            switch (formatId)
            {
                case 1: Deserialize_Version_1(br); break;
                case 2: Deserialize_Version_2(br); break;
                case 3: Deserialize_Version_3(br); break;
            }
        }

        /// <summary>
        /// Format 3 adds the quest manager's state after the power-up data; formats 1 and 2 leave
        /// the quest manager as it is.
        /// </summary>
        private void Deserialize_Version_3(IBinaryRead br)
        {
            ((IBinarySerializable)serializedPlayerData).Deserialize(br);

            // The stored count indexes the array directly, so it must not exceed the number of pad
            // skin paths in this build. A smaller count leaves the remaining pads as constructed.
            int numPads = br.ReadInt32();
            for (int padIndex = 0; padIndex < numPads; padIndex++)
            {
                currentPadDeserializationId = (byte)padIndex;
                // SetOwner runs before Deserialize so the pad data can reach this Player while it
                // is being read.
                serializedPadDataArray[padIndex].SetOwner(this);
                ((IBinarySerializable)serializedPadDataArray[padIndex]).Deserialize(br);
            }

            ((IBinarySerializable)serializedPowerUpData).Deserialize(br);

            ((IBinarySerializable)QuestManager.Instance).Deserialize(br);
        }

        private void Deserialize_Version_2(IBinaryRead br)
        {
            ((IBinarySerializable)serializedPlayerData).Deserialize(br);

            int numPads = br.ReadInt32();
            for(int padIndex = 0; padIndex < numPads; padIndex++)
            {                
                currentPadDeserializationId = (byte)padIndex;
                serializedPadDataArray[padIndex].SetOwner(this);
                ((IBinarySerializable)serializedPadDataArray[padIndex]).Deserialize(br);
            }

            ((IBinarySerializable)serializedPowerUpData).Deserialize(br);
        }

        /// <summary>
        /// Format 1 holds exactly one pad block with no count in front of it, and it is read into
        /// pad 0.
        /// </summary>
        private void Deserialize_Version_1(IBinaryRead br)
        {
            ((IBinarySerializable)serializedPlayerData).Deserialize(br);
            
            currentPadDeserializationId = 0;
            serializedPadDataArray[0].SetOwner(this);
            ((IBinarySerializable)serializedPadDataArray[0]).Deserialize(br);

            ((IBinarySerializable)serializedPowerUpData).Deserialize(br);           
        }

        int IBinarySerializable.GetCurrentFormatId()
        {
            return CURRENT_FORMAT_ID;
        }
        #endregion

        /// <summary>
        /// Level ids are 1-based: level 1 is element 0, so an id below 1 or above the array length
        /// throws.
        /// </summary>
        public LevelData GetLevelData(int levelId)
        {
            return serializedPlayerData.levelDataArray[levelId - 1];
        }

        /// <summary>
        /// Sums the stars of array entries 0 to MaxLevelCompleted - 1. For example, with
        /// MaxLevelCompleted 3 and stars 3, 2 and 1 the result is 6.
        /// </summary>
        public int CountStars()
        {
            int starsCount = 0;
            LevelData[] levelDataArray = serializedPlayerData.levelDataArray;
            int maxLevelCompleted = MaxLevelCompleted;
            for(int i = 0; i < maxLevelCompleted; i++)
            {
                starsCount += levelDataArray[i].starsCount;
            }

            return starsCount;
        }

        /// <summary>
        /// Returns true when the change was applied and false when it would leave a negative
        /// balance.
        /// </summary>
        public bool AddPrimaryCurrency(long value)
        {
            // Zero returns true at once, with no save and no cheat check.
            if(value == 0)
            {
                return true;
            }

            // For example, a balance of 50 with value -30 becomes 20 and succeeds. A value of -80
            // would give -30, so nothing changes and the coin shop opens instead.
            if (serializedPlayerData.PrimaryCurrency + value >= 0)
            {
                serializedPlayerData.PrimaryCurrency += value;

                // Reaching twice the remote config value flags cheating: if
                // currency_primary_6_value is 1000, any balance of 2000 or more sets the flag. It
                // is set on PlayerManager's current player, which need not be this instance.
                if (serializedPlayerData.PrimaryCurrency >= RemoteConfig.Instance.values.currency_primary_6_value * 2)
                {
                    PlayerManager.Instance.CurrentPlayer.IsCheating = true;
                }

                // The save runs only on success; a refused change leaves the save untouched.
                GameManager.Instance.SaveGame();

                return true;
            }

            //Not enough Coins
            GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_CoinShop);

            return false;
        }

        /// <summary>
        /// Follows the same rules as AddPrimaryCurrency for the secondary currency, opening the gem
        /// shop when the balance would go negative.
        /// </summary>
        public bool AddSecondaryCurrency(long value)
        {
            if (value == 0)
            {
                return true;
            }

            // A spend is reported as a positive amount; for example, -30 reports 30.
            if(value < 0)
            {
                StatsManager.Instance.ReportGemsSpent(-value);
            }

            if (serializedPlayerData.SecondaryCurrency + value >= 0)
            {
                serializedPlayerData.SecondaryCurrency += value;

                if (serializedPlayerData.SecondaryCurrency >= RemoteConfig.Instance.values.currency_secondary_6_value * 2)
                {
                    PlayerManager.Instance.CurrentPlayer.IsCheating = true;
                }

                GameManager.Instance.SaveGame();

                return true;
            }

            //Not enough Gems
            GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_GemShop);

            return false;
        }

        /// <summary>
        /// Adds both amounts with no negative-balance or cheat check, then always saves.
        /// </summary>
        public void AddStartingCurrency(int primary, int secondary)
        {
            serializedPlayerData.PrimaryCurrency += primary;
            serializedPlayerData.SecondaryCurrency += secondary;

            GameManager.Instance.SaveGame();
        }

        #region Pads

        /// <summary>
        /// Set the padSkinPrefab to the current selected PAD
        /// </summary>
        public void EquipPadSkin()
        {
            string[] padSkinPaths = PadSkinCollection.PadSkinCollectionPrefab.PadSkinPaths;
            // equippedPadId indexes the collection's path array, so it must be below its length;
            // the prefab is loaded from Resources on every call.
            padSkinPrefab = Resources.Load<PadSkin>(padSkinPaths[serializedPlayerData.equippedPadId]);
        }

        /// <summary>
        /// Gives to the player his first starting PAD for free
        /// </summary>
        public void BuyDefaultPad()
        {
            // Runs only while pad 0 is unowned, so a player who already owns it keeps their
            // equipped pad and colour.
            if(!serializedPadDataArray[0].padOwned)
            {
                EquippedPadId = 0;
                EquippedPadColorId = 0;

                SerializedPadData serializedPadData = serializedPadDataArray[EquippedPadId];
                serializedPadData.padOwned = true;
                serializedPadData.SetPadColorSchemeData(EquippedPadColorId, PadColorScheme.PadColorSchemeStatus.Equipped);

                GameManager.Instance.SaveGame();
            }
        }        

        /// <summary>
        /// Buy the selected PAD
        /// padIndex is the PAD index. 
        /// </summary>
        public void BuyPad(int padIndex, int padPrice)
        {
            // The price is taken first in secondary currency through AddSecondaryCurrency, which
            // saves on success and opens the gem shop when the gems are too few; a refused payment
            // leaves the pads as they were. BuyPad itself does not call SaveGame.
            if (!AddSecondaryCurrency(-padPrice))
            {
                return;
            }

            // Buying equips the pad at once with colour scheme 0, and that scheme is marked
            // Equipped.
            SetEquippedPadColorSchemeStatusToOwned();
            EquippedPadId = (byte)padIndex;
            EquippedPadColorId = 0;

            SerializedPadData serializedPadData = serializedPadDataArray[EquippedPadId];
            serializedPadData.padOwned = true;
            serializedPadData.SetPadColorSchemeData(EquippedPadColorId, PadColorScheme.PadColorSchemeStatus.Equipped);

            // The currency display is refreshed only when a game state exists.
            if (GameManager.Instance.CurrentGameState != null)
            {
                GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.RefreshValues();
            }
        }

        /// <summary>
        /// Buy the selected PAD Color in the shop
        /// padIndex is the PAD index, padColorScheme is the PAD Color Scheme index
        /// After buying this color scheme it's set like the Equipped
        /// </summary>
        public void BuyPadColor(int padIndex, int padColorScheme, int padColorSchemePrice)
        {            
            // The colour is paid first in primary currency through AddPrimaryCurrency, which saves
            // on success and opens the coin shop when the coins are too few; a refused payment
            // leaves the colour schemes as they were.
            if (!AddPrimaryCurrency(-padColorSchemePrice))
            {
                return;
            }

            // SetEquippedPadColorSchemeStatusToOwned works on the currently equipped ids. If the
            // old scheme should drop from Equipped to Owned, it has to run before this method or
            // EquipPad replaces those ids.
            EquippedPadId = (byte)padIndex;
            EquippedPadColorId = (byte)padColorScheme;

            SerializedPadData serializedPadData = serializedPadDataArray[EquippedPadId];
            serializedPadData.SetPadColorSchemeData(EquippedPadColorId, PadColorScheme.PadColorSchemeStatus.Equipped);

            // This refresh has no null check, unlike the one in BuyPad, so a current game state
            // must exist when this is called.
            GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.RefreshValues();
        }

        /// <summary>
        /// Equip the selected PAD Skin and Color Scheme
        /// </summary>
        public void EquipPad(int padIndex, int padColorScheme)
        {
            SetEquippedPadColorSchemeStatusToOwned();
            EquippedPadId = (byte)padIndex;
            EquippedPadColorId = (byte)padColorScheme;

            SerializedPadData serializedPadData = serializedPadDataArray[EquippedPadId];
            serializedPadData.SetPadColorSchemeData(EquippedPadColorId, PadColorScheme.PadColorSchemeStatus.Equipped);

            GameManager.Instance.SaveGame();
        }        

        /// <summary>
        /// Get the current PAD Skin and PAD Color Scheme status
        /// Returns if the PAD Skin is owned. The status of the PAD color scheme is in the out value
        /// </summary>
        public bool GetPadColorSchemeStatus(int padIndex, int colorSchemeIndex, out PadColorScheme.PadColorSchemeStatus colorSchemeStatus)
        {
            SerializedPadData serializedPadData = serializedPadDataArray[padIndex];
            // The colour status is returned through the out parameter even when the pad itself is
            // not owned.
            colorSchemeStatus = serializedPadData.GetPadColorSchemeStatus(colorSchemeIndex);

            return serializedPadData.padOwned;
        }

        /// <summary>
        /// Mark as messages PadColorSchemeStatus.Equipped to PadColorSchemeStatus.Owned for the current PAD Skin and Color Scheme owned
        /// This is done to prevent previous equipped PADs to be different to 'PadColorSchemeStatus.Owned'
        /// </summary>
        public void SetEquippedPadColorSchemeStatusToOwned()
        {
            SerializedPadData serializedPadData = serializedPadDataArray[EquippedPadId];
            // Marks the scheme at the current EquippedPadId and EquippedPadColorId as Owned.
            serializedPadData.SetPadColorSchemeData(EquippedPadColorId, PadColorScheme.PadColorSchemeStatus.Owned);
        }

        /// <summary>
        /// The user was logged and data synced from the cloud.
        /// Ally changes to the local save are meaningless
        /// Hence, we update the current sesssion without saving to create a temporary notion of the current pad being saved from the last session
        /// </summary>
        public void EquipPadFromLastSession(byte padColorSchemeIndex)
        {
            // Takes the pad id from currentPadDeserializationId, so it names the right pad only
            // while one of the version readers is reading pad data. It writes the fields directly
            // and reloads the prefab without saving.
            serializedPlayerData.equippedPadId = currentPadDeserializationId;
            serializedPlayerData.equippedPadColorId = padColorSchemeIndex;
            EquipPadSkin();
        }
        #endregion
        
        #region PowerUp
        /// <summary>
        /// Return the power up upgrade level for the specified power up type
        /// </summary>
        public byte GetPowerUpUpgradeLevel(PowerUp.PowerUpType powerUpType)
        {
            return serializedPowerUpData.GetUpgradeLevel(powerUpType);
        }

        /// <summary>
        /// Set the power up upgrade level for the specified power up type
        /// </summary>
        public void SetPowerUpUpgradeLevel(PowerUp.PowerUpType powerUpType, byte level)
        {
            // Does not save; the new level persists with the next GameManager.SaveGame.
            serializedPowerUpData.SetUpgradeLevel(powerUpType, level);
        }

        public int GetTutorialTipData(int tutorialTipIndex)
        {
            return serializedPlayerData.tutorialTipsData[tutorialTipIndex];
        }

        public void SetTutorialTipData(int tutorialTipIndex, int seenCountValue)
        {
            // The index must be within tutorialTipsData, and the change is saved at once.
            serializedPlayerData.tutorialTipsData[tutorialTipIndex] = seenCountValue;
            GameManager.Instance.SaveGame();
        }
        #endregion

        #region Google Play Games
        public void Save(BinarySerializer bs)
        {
            bs.Serialize(this);
        }

        public void SaveOnCloud(BinarySerializer bs)
        {
            // Uploads only when the user is signed in, no other cloud operation is running,
            // PreventNextSaveToCloud is not in effect, and GlobalSettings' cloud-save block, which
            // starts on, has been turned off.
            if (GooglePlayManager.Instance.IsUserAuthenticated() && !GooglePlayManager.Instance.IsCloudOperationInProgress
                && !preventNextSaveToCloud && !GlobalSettings.Instance.ShouldBlockCloudSaveGame)
            {
                long dataSize;
                // dataSize is the number of valid bytes; the returned buffer may be longer.
                byte[] dataBuffer = bs.GetBuffer(out dataSize);
                // The buffer only grows, reallocating when a save is larger than the current
                // buffer, so repeated saves of similar size reuse it.
                if (cloudSaveBuffer == null || cloudSaveBuffer.Length < dataSize)
                {
                    cloudSaveBuffer = new byte[dataSize];
                }

                //This avoids a memcpy when sending the cloud saved game.
                System.Buffer.BlockCopy(dataBuffer, 0, cloudSaveBuffer, 0, (int)dataSize);

                // MaxLevelCompleted is passed as a TimeSpan of that many seconds; for example, 42
                // completed levels become 0:00:42.
                GooglePlayManager.Instance.SaveGame(CLOUD_SAVED_GAME_FILENAME, cloudSaveBuffer
                    , new TimeSpan(0, 0, PlayerManager.Instance.CurrentPlayer.MaxLevelCompleted), OnGooglePlayGameSavedCallback);
            }
        }

        public void LoadFromCloud()
        {
            // Does nothing when the user is not authenticated; otherwise the data arrives later
            // through OnGooglePlayGameLoadedCallback.
            if (GooglePlayManager.Instance.IsUserAuthenticated())
            {
                GooglePlayManager.Instance.LoadGame(CLOUD_SAVED_GAME_FILENAME, OnGooglePlayGameLoadedCallback);
            }
        }

        private void LoadPadSkinAndBrickThemePrefabs()
        {
            // Uses whatever equippedPadId holds at call time, which in the constructor is the
            // initial value from SerializedPlayerData.
            EquipPadSkin();

            string[] brickThemePaths = BrickThemeCollection.BrickThemeCollectionPrefab.BrickThemePaths;
            brickThemePrefab = Resources.Load<BrickTheme>(brickThemePaths[BRICK_THEME_PREFAB_INDEX]);
        }

        byte[] cloudSaveBuffer; //Reusable buffer to avoid excessive memory allocations when syncing the game save to the cloud

        //-----------------------------------------------------------------------------
        // Callbacks
        //-----------------------------------------------------------------------------
        void OnGooglePlayGameSavedCallback(bool success)
        {

        }
        
        static void OnGooglePlayGameLoadedCallback(byte[] data)
        {
            // Static, so it forwards the downloaded bytes to GameManager no matter which Player
            // started the load.
            GameManager.Instance.OnCloudGameDownloaded(data);
        }

        public static void PreventNextSaveToCloud()
        {
            // The block lasts until EnableSaveToCloud is called, because SaveOnCloud never clears
            // it.
            preventNextSaveToCloud = true;
        }

        public static void EnableSaveToCloud()
        {
            preventNextSaveToCloud = false;
        }

        #endregion
    }
}
