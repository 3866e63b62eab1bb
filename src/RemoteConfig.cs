/*
 * Holds the game's tunable settings in one shared Values object, starting from its field
 * initializers and replacing them from Firebase Remote Config when a fetch finishes in time.
 * RemoteConfigSetup is a Unity coroutine that runs in a fixed order: it pushes the current values
 * into static UI settings, registers them as Remote Config defaults, and waits up to about five
 * seconds for a fetch. If the fetch is activated, ApplyNewData copies its values in, and the
 * coroutine always ends in OnRemoteConfigSetupFinished. That method tags the experiment as an
 * analytics user property, sets up a first session once and builds the two reward generators. It
 * then pushes values into the static settings again and notifies the purchase, loading-screen and
 * game managers. CurrencyRewardGenerator turns comma-separated remote strings into weighted random
 * rewards, and Values writes and reads itself in a versioned binary layout.
 */
using Firebase.Analytics;
using Firebase.RemoteConfig;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Titan.Serialization;
using UnityEngine;

namespace Titan
{
    /// <summary>
    /// Normally reached through Instance; its values object is what the defaults map, fetched data
    /// and the static settings all read from or write to.
    /// </summary>
    public class RemoteConfig
    {
        /// <summary>
        /// Assigned only by the constructor here; ApplyNewData overwrites its fields in place
        /// rather than swapping the object, so code holding this reference sees new values.
        /// </summary>
        public Values values;

        #region KEYS

        /// <summary>
        /// Each constant is used both for the defaults map in RemoteConfigSetup and for the lookup
        /// in ApplyNewData, so changing a string here makes the lookup return the default
        /// registered under the new name instead of the server parameter under the old one.
        /// </summary>
        private const string key_test_key = "test_key";
        private const string key_powerup_gun_price = "powerup_gun_price";
        private const string key_powerup_wreckingball_price = "powerup_wreckingball_price";
        private const string key_powerup_fireball_price = "powerup_fireball_price";
        private const string key_refill_lives_price = "refill_lives_price";
        private const string key_saveme_price = "saveme_price";
        private const string key_init_coins_value = "init_coins_value";
        private const string key_init_gems_value = "init_gems_value";
        private const string key_max_lives = "max_lives";
        private const string key_life_refill_time_seconds = "life_refill_time_seconds";
        private const string key_currency_primary_1_value = "currency_primary_1_value";
        private const string key_currency_primary_2_value = "currency_primary_2_value";
        private const string key_currency_primary_3_value = "currency_primary_3_value";
        private const string key_currency_primary_4_value = "currency_primary_4_value";
        private const string key_currency_primary_5_value = "currency_primary_5_value";
        private const string key_currency_primary_6_value = "currency_primary_6_value";
        private const string key_currency_secondary_1_value = "currency_secondary_1_value";
        private const string key_currency_secondary_2_value = "currency_secondary_2_value";
        private const string key_currency_secondary_3_value = "currency_secondary_3_value";
        private const string key_currency_secondary_4_value = "currency_secondary_4_value";
        private const string key_currency_secondary_5_value = "currency_secondary_5_value";
        private const string key_currency_secondary_6_value = "currency_secondary_6_value";
        private const string key_bundle_1_level_treshold = "bundle_1_level_treshold";
        private const string key_bundle_1_duration_minutes = "bundle_1_duration_minutes";
        private const string key_video_reward_level_treshold = "video_reward_level_treshold";
        private const string key_video_reward_enabled = "video_reward_enabled";
        private const string key_video_reward_daily_cap = "video_reward_daily_cap";
        private const string key_video_reward_cooldown_minutes = "video_reward_cooldown_minutes";
        private const string key_video_reward_batch_size = "video_reward_batch_size";
        /// <summary>
        /// These three keys, and the three daily ones below, hold comma-separated integer lists
        /// parsed by CurrencyRewardGenerator, with entries at matching positions across each set of
        /// three.
        /// </summary>
        private const string key_video_reward_amounts = "video_reward_amounts";
        private const string key_video_reward_probabilities = "video_reward_probabilities";
        private const string key_video_reward_types = "video_reward_types";
        private const string key_daily_reward_amounts = "daily_reward_amounts";
        private const string key_daily_reward_probabilities = "daily_reward_probabilities";
        private const string key_daily_reward_types = "daily_reward_types";
        private const string key_daily_reward_enabled = "daily_reward_enabled";
        private const string key_interstitial_level_treshold = "interstitial_level_treshold";
        private const string key_interstitial_cooldown_seconds = "interstitial_cooldown_seconds";
        /// <summary>
        /// Also used as the analytics user property name in OnRemoteConfigSetupFinished.
        /// </summary>
        private const string key_experiment_1 = "experiment_1";
        private const string key_latest_google_play_version = "latest_google_play_version";
        private const string key_latest_ios_version = "latest_ios_version";
        private const string key_saveme_max_videos_per_day = "saveme_max_videos_per_day";
        private const string key_saveme_watch_video_level_treshold = "saveme_watch_video_level_treshold";
        #endregion KEY


        /// <summary>
        /// Starts from the field initializers of Values, which stay in effect until a fetch or a
        /// deserialize overwrites them.
        /// </summary>
        public RemoteConfig()
        {
            values = new Values();
        }

        private static RemoteConfig instance = null;
        /// <summary>
        /// Created on first access and then reused; the constructor is public, so other instances
        /// can exist, but OnInitializeFirstSession and the fetch path read and write through this
        /// one.
        /// </summary>
        public static RemoteConfig Instance
        {
            get
            {
                if (instance == null)
                    instance = new RemoteConfig();
                return instance;
            }
        }

        /// <summary>
        /// Both generators are null until OnRemoteConfigSetupFinished has run once, so rewards
        /// cannot be drawn before setup completes.
        /// </summary>
        public CurrencyRewardGenerator DailyRewardGenerator { get { return dailyRewardGenerator; } }
        public CurrencyRewardGenerator VideoRewardGenerator { get { return videoRewardGenerator; } }

        #region FIREBASE REMOTE CONFIG

        /// <summary>
        /// Returns the active value, which is the registered default for that key until fetched
        /// data has been activated.
        /// </summary>
        private ConfigValue GetValue(string key)
        {
            return FirebaseRemoteConfig.GetValue(key);
        }

        /// <summary>
        /// Copies every keyed parameter into values. Integer parameters arrive as long and are
        /// narrowed by a cast that, in C#'s default unchecked context, keeps only the low 32 bits,
        /// so 4294967297 becomes 1. The upsale and shiny pack fields have no key and keep their
        /// current values.
        /// </summary>
        public void ApplyNewData()
        {
            values.test_key = GetValue(key_test_key).StringValue;
            values.powerup_gun_price = (int)GetValue(key_powerup_gun_price).LongValue;
            values.powerup_wreckingball_price = (int)GetValue(key_powerup_wreckingball_price).LongValue;
            values.powerup_fireball_price = (int)GetValue(key_powerup_fireball_price).LongValue;
            values.refill_lives_price = (int)GetValue(key_refill_lives_price).LongValue;
            values.saveme_price = (int)GetValue(key_saveme_price).LongValue;
            values.init_coins_value = (int)GetValue(key_init_coins_value).LongValue;
            values.init_gems_value = (int)GetValue(key_init_gems_value).LongValue;
            values.max_lives = (int)GetValue(key_max_lives).LongValue;
            values.life_refill_time_seconds = (int)GetValue(key_life_refill_time_seconds).LongValue;
            values.currency_primary_1_value = (int)GetValue(key_currency_primary_1_value).LongValue;
            values.currency_primary_2_value = (int)GetValue(key_currency_primary_2_value).LongValue;
            values.currency_primary_3_value = (int)GetValue(key_currency_primary_3_value).LongValue;
            values.currency_primary_4_value = (int)GetValue(key_currency_primary_4_value).LongValue;
            values.currency_primary_5_value = (int)GetValue(key_currency_primary_5_value).LongValue;
            values.currency_primary_6_value = (int)GetValue(key_currency_primary_6_value).LongValue;
            values.currency_secondary_1_value = (int)GetValue(key_currency_secondary_1_value).LongValue;
            values.currency_secondary_2_value = (int)GetValue(key_currency_secondary_2_value).LongValue;
            values.currency_secondary_3_value = (int)GetValue(key_currency_secondary_3_value).LongValue;
            values.currency_secondary_4_value = (int)GetValue(key_currency_secondary_4_value).LongValue;
            values.currency_secondary_5_value = (int)GetValue(key_currency_secondary_5_value).LongValue;
            values.currency_secondary_6_value = (int)GetValue(key_currency_secondary_6_value).LongValue;
            values.bundle_1_level_treshold = (int)GetValue(key_bundle_1_level_treshold).LongValue;
            values.bundle_1_duration_minutes = (int)GetValue(key_bundle_1_duration_minutes).LongValue;
            values.video_reward_level_treshold = (int)GetValue(key_video_reward_level_treshold).LongValue;
            values.video_reward_enabled = (int)GetValue(key_video_reward_enabled).LongValue;
            values.video_reward_daily_cap = (int)GetValue(key_video_reward_daily_cap).LongValue;
            values.video_reward_cooldown_minutes = (int)GetValue(key_video_reward_cooldown_minutes).LongValue;
            values.video_reward_batch_size = (int)GetValue(key_video_reward_batch_size).LongValue;
            // The lists are copied as raw strings and parsed only when the reward generators are
            // built, so a malformed list fails later, in the CurrencyRewardGenerator constructor.
            values.video_reward_amounts = GetValue(key_video_reward_amounts).StringValue;
            values.video_reward_probabilities = GetValue(key_video_reward_probabilities).StringValue;
            values.video_reward_types = GetValue(key_video_reward_types).StringValue;
            values.daily_reward_amounts = GetValue(key_daily_reward_amounts).StringValue;
            values.daily_reward_probabilities = GetValue(key_daily_reward_probabilities).StringValue;
            values.daily_reward_types = GetValue(key_daily_reward_types).StringValue;
            values.daily_reward_enabled = (int)GetValue(key_daily_reward_enabled).LongValue;
            values.interstitial_level_treshold = (int)GetValue(key_interstitial_level_treshold).LongValue;
            values.interstitial_cooldown_seconds = (int)GetValue(key_interstitial_cooldown_seconds).LongValue;
            values.experiment_1 = GetValue(key_experiment_1).StringValue;
            values.latest_google_play_version = GetValue(key_latest_google_play_version).StringValue;
            values.latest_ios_version = GetValue(key_latest_ios_version).StringValue;
            values.saveme_max_videos_per_day = (int)GetValue(key_saveme_max_videos_per_day).LongValue;
            values.saveme_watch_video_level_treshold = (int)GetValue(key_saveme_watch_video_level_treshold).LongValue;
        }

        /// <summary>
        /// Reached at the end of every RemoteConfigSetup path: fetched, timed out, not activated or
        /// offline. Steps run in this order: analytics tag, one-time first session, generators,
        /// static settings, then manager notifications, so each manager sees final values and ready
        /// generators.
        /// </summary>
        private void OnRemoteConfigSetupFinished()
        {
            if (Managers.GameManager.Instance.isFirebaseAvailable)
            {
                // Log current experiment to firebase property.
                // This will make analytics easier to track because this way
                // it is possible to filter by single experiment and not multiple key/value pairs
                if (values.experiment_1 != string.Empty)
                {
                    // experiment_1 serves as both the property name and, through values, its
                    // value; the default empty string sets no property.
                    FirebaseAnalytics.SetUserProperty(key_experiment_1, values.experiment_1);
                }
            }

            // Runs before the generators and notifications so the starting currency uses whatever
            // init values are active now, fetched or default; the flag set at the end of that
            // method keeps it from repeating.
            if (!GlobalSettings.Instance.WasFirstSessionInitialized)
                OnInitializeFirstSession();

            // Both generators are built together the first time only, guarded by the daily one
            // alone; later calls keep the lists parsed then, even if ApplyNewData has since
            // written new strings.
            if (dailyRewardGenerator == null)
            {
                // The last argument marks which generator applies the fixed first-two-videos rule
                // in GenerateReward.
                dailyRewardGenerator = new CurrencyRewardGenerator(values.daily_reward_amounts, values.daily_reward_probabilities, values.daily_reward_types, false);
                videoRewardGenerator = new CurrencyRewardGenerator(values.video_reward_amounts, values.video_reward_probabilities, values.video_reward_types, true);
            }

            // Repeated after the fetch so the static prices and limits pick up anything
            // ApplyNewData just wrote.
            SetStaticVeriables();
            Managers.IabManager.Instance.OnRemoteConfigUpdated();
            Managers.GameManager.Instance.LoadingScreenController.OnRemoteConfigFetched();
            Managers.GameManager.Instance.OnRemoteConfigValuesFetched();
        }

        /// <summary>
        /// One-time setup of the current player: grants starting currency from the init values,
        /// unlocks level 1, stamps two timers with the current local time, turns audio and
        /// notifications on and picks a system language. It reads values through Instance, the
        /// shared singleton, not through this object's own field.
        /// </summary>
        private void OnInitializeFirstSession()
        {
            var player = Managers.PlayerManager.Instance.CurrentPlayer;
            player.AddStartingCurrency(Instance.values.init_coins_value, Instance.values.init_gems_value);
            player.GetLevelData(1).locked = false;
            // DateTime.ToBinary stores the Kind together with the ticks, so these values are read
            // back with DateTime.FromBinary.
            player.PreviousDailyRewardCollectionTime = DateTime.Now.ToBinary();
            player.LastFacebookConnectDialogOpenTime = DateTime.Now.ToBinary();

            // This is a patch for players who didn't have those settings loaded from remote config
            // For new players it simple sets settings to true after first session is initialized aswell.
            player.AudioSFXEnabled = true;
            player.AudioMusicEnabled = true;
            player.NotificationsEnabled = true;

            // Try load system settings, such as language
            Localization.LocalizationManager.TryLoadSystemLanguage();

            // Set last: if any step above throws, the flag stays false and the next call repeats
            // the whole setup, including the currency grant.
            GlobalSettings.Instance.WasFirstSessionInitialized = true;
        }

        /// <summary>
        /// Yields null once per frame while waiting, so it runs as a Unity coroutine. When Firebase
        /// is unavailable it finishes on the first step without waiting.
        /// </summary>
        public IEnumerator RemoteConfigSetup()
        {
            // Offline path: no defaults are registered and no fetch happens, so the current values
            // are used as they stand.
            if (!Managers.GameManager.Instance.isFirebaseAvailable)
            {
                OnRemoteConfigSetupFinished();
                yield break;
            }

            // Pushes the current values into the static settings before the fetch starts, so the
            // UI has numbers to show during the wait of up to five seconds.
            SetStaticVeriables();

            // These are the values that are used if we haven't fetched data from the
            // server
            // yet, or if we ended up failing to fetch
            var dict = new Dictionary<string, object>
        {
            { key_test_key, values.test_key },
            { key_powerup_gun_price, values.powerup_gun_price },
            { key_powerup_wreckingball_price, values.powerup_wreckingball_price },
            { key_powerup_fireball_price, values.powerup_fireball_price },
            { key_refill_lives_price, values.refill_lives_price },
            { key_saveme_price, values.saveme_price },
            { key_init_coins_value, values.init_coins_value },
            { key_init_gems_value, values.init_gems_value },
            { key_max_lives, values.max_lives },
            { key_life_refill_time_seconds, values.life_refill_time_seconds },
            { key_currency_primary_1_value, values.currency_primary_1_value },
            { key_currency_primary_2_value, values.currency_primary_2_value },
            { key_currency_primary_3_value, values.currency_primary_3_value },
            { key_currency_primary_4_value, values.currency_primary_4_value },
            { key_currency_primary_5_value, values.currency_primary_5_value },
            { key_currency_primary_6_value, values.currency_primary_6_value },
            { key_currency_secondary_1_value, values.currency_secondary_1_value },
            { key_currency_secondary_2_value, values.currency_secondary_2_value },
            { key_currency_secondary_3_value, values.currency_secondary_3_value },
            { key_currency_secondary_4_value, values.currency_secondary_4_value },
            { key_currency_secondary_5_value, values.currency_secondary_5_value },
            { key_currency_secondary_6_value, values.currency_secondary_6_value },
            { key_bundle_1_level_treshold, values.bundle_1_level_treshold },
            { key_bundle_1_duration_minutes, values.bundle_1_duration_minutes },
            { key_video_reward_level_treshold, values.video_reward_level_treshold },
            { key_video_reward_enabled, values.video_reward_enabled },
            { key_video_reward_daily_cap, values.video_reward_daily_cap },
            { key_video_reward_cooldown_minutes, values.video_reward_cooldown_minutes },
            { key_video_reward_batch_size, values.video_reward_batch_size },
            { key_video_reward_amounts, values.video_reward_amounts },
            { key_video_reward_probabilities, values.video_reward_probabilities },
            { key_video_reward_types, values.video_reward_types },
            { key_daily_reward_amounts, values.daily_reward_amounts },
            { key_daily_reward_probabilities, values.daily_reward_probabilities },
            { key_daily_reward_types, values.daily_reward_types },
            { key_daily_reward_enabled, values.daily_reward_enabled },
            { key_interstitial_level_treshold, values.interstitial_level_treshold },
            { key_interstitial_cooldown_seconds, values.interstitial_cooldown_seconds },
            { key_experiment_1, values.experiment_1 },
            { key_latest_google_play_version, values.latest_google_play_version },
            { key_latest_ios_version, values.latest_ios_version },
            { key_saveme_max_videos_per_day, values.saveme_max_videos_per_day },
            { key_saveme_watch_video_level_treshold, values.saveme_watch_video_level_treshold },
        };

            // The defaults map is built from the current values rather than fixed literals.
            // Whatever values hold now, initializers or data loaded earlier, is what GetValue
            // returns for a parameter the server lacks or when nothing has been activated.
            FirebaseRemoteConfig.SetDefaults(dict);

            // Enable developer mode in debug builds
            var settings = FirebaseRemoteConfig.Settings;
            // Developer mode is switched on only outside release builds; release builds keep the
            // setting as read.
            if (BuildInfo.IsRelease() == false)
            {
                settings.IsDeveloperMode = true;
            }
            FirebaseRemoteConfig.Settings = settings;

            // Cache expiration is 3 seconds outside release builds, so server changes show up
            // almost at once, and 13 minutes in release, where a fetch within that time of the
            // last one reuses cached data instead of contacting the server.
            int cacheExpirationMin = 0;
            int cacheExpirationSec = 3;
            if (BuildInfo.IsRelease())
            {
                cacheExpirationMin = 13;
                cacheExpirationSec = 0;
            }

            // Start a fetch request.
            Task fetch = FirebaseRemoteConfig.FetchAsync(
                new TimeSpan(hours: 0, minutes: cacheExpirationMin, seconds: cacheExpirationSec));

            float timeout = 5.0f; // wait 5 seconds max before using default values.
            // Polls once per frame, subtracting the frame's deltaTime after each yield; at 60
            // frames a second it gives up after about 300 frames. Breaking out does not cancel the
            // task, and a result that arrives later is not activated here.
            while (!fetch.IsCompleted && !fetch.IsFaulted && !fetch.IsCanceled)
            {
                if (timeout <= 0)
                {
                    break;
                }

                timeout -= UnityEngine.Time.deltaTime;
                yield return null;
            }

            // Task.IsCompleted is also true for a faulted or canceled task, so this branch runs
            // whenever the fetch has ended and is skipped only on timeout. Values change only when
            // ActivateFetched returns true.
            if (fetch.IsCompleted)
            {
                // Fetch finished. Parameter values must be activated to use.
                bool activated = FirebaseRemoteConfig.ActivateFetched();

                if (activated)
                {
                    // Goes through Instance, so fetched data lands in the shared values object.
                    Instance.ApplyNewData();
                }
            }

            OnRemoteConfigSetupFinished();
        }
        #endregion FIREBASE REMOTE CONFIG

        #region HELPERS
        /// <summary>
        /// Copies values into static fields of the dialog states and the energy controller. These
        /// are plain assignments, so the statics change only when this method runs again: before
        /// the fetch and at the end of setup. Settings not listed here reach other code only
        /// through values.
        /// </summary>
        private void SetStaticVeriables()
        {
            // Link remote config values with all dialog and settings loacal static values
            DialogStates.DialogState_BuyBooster.ShootingPadPrice = values.powerup_gun_price;
            DialogStates.DialogState_BuyBooster.WreckingBallPrice = values.powerup_wreckingball_price;
            DialogStates.DialogState_BuyBooster.FireBallPrice = values.powerup_fireball_price;
            DialogStates.DialogState_EnergyRefill.RefillPrice = values.refill_lives_price;
            DialogStates.DialogState_SaveMe.ConstPrice = values.saveme_price;
            Ui.EnergyController.MaxEnergy = values.max_lives;
            Ui.EnergyController.RefillEnergyCooldown = values.life_refill_time_seconds;
            DialogStates.DialogState_WatchVideo.LevelTreshold = values.video_reward_level_treshold;
            DialogStates.DialogState_WatchVideo.VideoCapPerDay = values.video_reward_daily_cap;
            DialogStates.DialogState_WatchVideo.Reward_enabled = values.video_reward_enabled;
            DialogStates.DialogState_WatchVideo.VideoBatchSize = values.video_reward_batch_size;
            DialogStates.DialogState_WatchVideo.VideoCooldownMinutes = values.video_reward_cooldown_minutes;
        }

        /// <summary>
        /// Set once in OnRemoteConfigSetupFinished and exposed through the read-only properties
        /// near the top.
        /// </summary>
        private CurrencyRewardGenerator dailyRewardGenerator = null;
        private CurrencyRewardGenerator videoRewardGenerator = null;


        /// <summary>
        /// Weighted random picker over three parallel lists: amounts, percentage weights and
        /// currency type codes starting at 1, each given as a comma-separated integer string.
        /// </summary>
        public class CurrencyRewardGenerator
        {
            /// <summary>
            /// Enum values are one below the type codes in the remote lists: code 1 maps to
            /// Primary, code 2 to Secondary.
            /// </summary>
            public enum CurrencyType
            {
                Primary = 0,
                Secondary,
            }

            /// <summary>
            /// Result of one draw: a currency and an amount, taken from the lists or from the fixed
            /// first-videos rule.
            /// </summary>
            public struct CurrencyReward
            {
                public CurrencyType type;
                public int amount;

                public CurrencyReward(CurrencyType type, int amount)
                {
                    this.type = type;
                    this.amount = amount;
                }
            }

            /// <summary>
            /// After construction each entry holds a running total of the weights, so daily weights
            /// 30,35,15,15,5 become 30,65,80,95,100.
            /// </summary>
            readonly int[] probabilityTreholds;
            readonly int[] rewardAmounts;
            readonly int[] rewardTypes;

            /// <summary>
            /// Enables the fixed rewards for the player's first two videos.
            /// </summary>
            readonly bool isVideoRewardGenerator;

            /// <summary>
            /// Parses each list with int.Parse, so an empty string or a non-numeric entry throws
            /// FormatException here, while spaces around a number are accepted. The weight list
            /// sets how many outcomes exist; the amount and type lists need at least as many
            /// entries, or GenerateReward throws IndexOutOfRangeException when it picks a later
            /// index.
            /// </summary>
            public CurrencyRewardGenerator(string amounts, string probabilities, string types, bool isVideoRewardGenerator)
            {
                this.isVideoRewardGenerator = isVideoRewardGenerator;

                var amounts_split = amounts.Split(',');
                rewardAmounts = new int[amounts_split.Length];
                for (int i = 0; i < amounts_split.Length; i++)
                {
                    rewardAmounts[i] = int.Parse(amounts_split[i]);
                }

                var probabilities_split = probabilities.Split(',');
                probabilityTreholds = new int[probabilities_split.Length];
                for (int i = 0; i < probabilities_split.Length; i++)
                {
                    probabilityTreholds[i] = int.Parse(probabilities_split[i]);
                }

                // Prefix sum in place, starting at index 1 so entry 0 keeps its own weight;
                // default video weights 10,28,25,15,20,2 become 10,38,63,78,98,100.
                for (int i = 1; i < probabilityTreholds.Length; i++)
                {
                    probabilityTreholds[i] += probabilityTreholds[i - 1];
                }

                var types_split = types.Split(',');
                rewardTypes = new int[types_split.Length];
                for (int i = 0; i < types_split.Length; i++)
                {
                    rewardTypes[i] = int.Parse(types_split[i]);
                }
            }

            /// <summary>
            /// Returns the first outcome whose running total is above a roll from 0 to 99, so each
            /// outcome's chance in percent equals its weight.
            /// </summary>
            public CurrencyReward GenerateReward()
            {
                // Video generator only: the first two videos pay fixed rewards regardless of the
                // lists, 1 Secondary for the first and 40 Primary for the second, counted by the
                // player's total of watched videos.
                if (isVideoRewardGenerator)
                {
                    // Read through the player manager singleton, so a current player must exist
                    // when a video reward is drawn.
                    long videosWatchedTotal = Titan.Managers.PlayerManager.Instance.CurrentPlayer.VideosWatchedTotal;
                    if (videosWatchedTotal == 0)
                        return new CurrencyReward(CurrencyType.Secondary, 1);
                    if (videosWatchedTotal == 1)
                        return new CurrencyReward(CurrencyType.Primary, 40);
                }

                // Unity's integer Range excludes its upper bound, so the roll is 0 to 99. With the
                // default video lists, a roll of 40 is not below 10 or 38 but is below 63, so
                // index 2 is chosen: amount 35 with type code 1, Primary.
                int roll = UnityEngine.Random.Range(0, 100);
                for (int i = 0; i < probabilityTreholds.Length; i++)
                {
                    if (roll < probabilityTreholds[i])
                    {
                        // The type code is shifted down by one and cast; a code other than 1 or 2
                        // still casts, giving a CurrencyType value with no name.
                        return new CurrencyReward((CurrencyType)(rewardTypes[i] - 1), rewardAmounts[i]);
                    }
                }
                // Reached when the roll is not below the last running total, that is when the
                // weights add up to less than 100; with weights summing to 90, rolls 90 to 99 end
                // here.
                throw new System.Exception("Something went horribly wrong in CurrencyRewardGenerator.");
            }
        }
        #endregion HELPERS

        /// <summary>
        /// Settings container whose field initializers are the built-in defaults. Its binary layout
        /// is a format id followed by the fields in the order Serialize writes them.
        /// </summary>
        public class Values : IBinarySerializable
        {
            const int CURRENT_FORMAT_ID = 4; // Always increment when modifying this. This allows to maintain BW compatibility

            /// <summary>
            /// Registered and fetched, but not part of the binary layout.
            /// </summary>
            public string test_key = "Default test_key value";
            public int powerup_gun_price = 1600;
            public int powerup_wreckingball_price = 2000;
            public int powerup_fireball_price = 2400;
            public int refill_lives_price = 8;
            public int saveme_price = 8;
            public int init_coins_value = 1000;
            public int init_gems_value = 20;
            public int max_lives = 5;
            public int life_refill_time_seconds = 1200;
            public int currency_primary_1_value = 2000;
            public int currency_primary_2_value = 5500;
            public int currency_primary_3_value = 12000;
            public int currency_primary_4_value = 25000;
            public int currency_primary_5_value = 65000;
            public int currency_primary_6_value = 140000;
            public int currency_secondary_1_value = 10;
            public int currency_secondary_2_value = 55;
            public int currency_secondary_3_value = 120;
            public int currency_secondary_4_value = 250;
            public int currency_secondary_5_value = 650;
            public int currency_secondary_6_value = 1400;
            public int bundle_1_level_treshold = 8;
            public int bundle_1_duration_minutes = 2880;
            public int video_reward_level_treshold = 12;
            public int video_reward_enabled = 1;
            public int video_reward_daily_cap = 6;
            public int video_reward_cooldown_minutes = 240;
            public int video_reward_batch_size = 3;
            /// <summary>
            /// Each group of three lists is parallel: six video entries and five daily entries,
            /// with weights summing to 100 in both groups.
            /// </summary>
            public string video_reward_amounts = "25,30,35,40,1,2";
            public string video_reward_probabilities = "10,28,25,15,20,2";
            public string video_reward_types = "1,1,1,1,2,2";
            public string daily_reward_amounts = "60,80,100,1,2";
            public string daily_reward_probabilities = "30,35,15,15,5";
            public string daily_reward_types = "1,1,1,2,2";
            public int daily_reward_enabled = 0;
            public int interstitial_level_treshold = 13;
            public int interstitial_cooldown_seconds = 180;
            public string experiment_1 = string.Empty;
            public string latest_google_play_version = string.Empty;
            public string latest_ios_version = string.Empty;
            /// <summary>
            /// The upsale and shiny pack fields have no Remote Config key and are neither written
            /// nor read in binary form, so they keep these initializers.
            /// </summary>
            public int upsale_offer_1_secondary_currency_ammount = 40;
            public int upsale_offer_1_unlimited_lives_minutes = 120;
            public int shiny_pack_secondary_currency_amount = 80;
            public int shiny_pack_unlimited_lives_minutes = 120;
            public int shiny_pack_each_booster_amount = 3;
            public int shiny_pack_duration_minutes = 1440;
            /// <summary>
            /// Fetched from Remote Config but not part of the binary layout, as are the two latest
            /// version strings above.
            /// </summary>
            public int saveme_max_videos_per_day = 10;
            public int saveme_watch_video_level_treshold = 2;


            /// <summary>
            /// Writes the current format id first, then the fields in exactly the order
            /// Deserialize_Version_4 reads them. Adding, removing or reordering a write needs a new
            /// format id and a matching reader, and the older readers stay in place for data
            /// already saved.
            /// </summary>
            void IBinarySerializable.Serialize(IBinaryWrite bw)
            {
                bw.Write(CURRENT_FORMAT_ID);
                bw.Write(powerup_gun_price);
                bw.Write(powerup_wreckingball_price);
                bw.Write(powerup_fireball_price);
                bw.Write(refill_lives_price);
                bw.Write(saveme_price);
                bw.Write(init_coins_value);
                bw.Write(init_gems_value);
                bw.Write(max_lives);
                bw.Write(life_refill_time_seconds);
                bw.Write(currency_primary_1_value);
                bw.Write(currency_primary_2_value);
                bw.Write(currency_primary_3_value);
                bw.Write(currency_primary_4_value);
                bw.Write(currency_primary_5_value);
                bw.Write(currency_primary_6_value);
                bw.Write(currency_secondary_1_value);
                bw.Write(currency_secondary_2_value);
                bw.Write(currency_secondary_3_value);
                bw.Write(currency_secondary_4_value);
                bw.Write(currency_secondary_5_value);
                bw.Write(currency_secondary_6_value);
                bw.Write(bundle_1_level_treshold);
                bw.Write(bundle_1_duration_minutes);
                bw.Write(video_reward_level_treshold);
                bw.Write(video_reward_enabled);
                bw.Write(video_reward_daily_cap);
                bw.Write(video_reward_cooldown_minutes);
                bw.Write(video_reward_batch_size);
                bw.Write(video_reward_amounts);
                bw.Write(video_reward_probabilities);
                bw.Write(video_reward_types);
                bw.Write(daily_reward_amounts);
                bw.Write(daily_reward_probabilities);
                bw.Write(daily_reward_types);
                bw.Write(daily_reward_enabled);
                bw.Write(interstitial_level_treshold);
                bw.Write(interstitial_cooldown_seconds);
                bw.Write(experiment_1);
            }

            /// <summary>
            /// Reads the format id that was written first and dispatches to the reader for that
            /// layout; an unknown id reads nothing more and leaves every field unchanged. Fields
            /// missing from an older layout keep whatever this object held before, usually the
            /// initializers.
            /// </summary>
            void IBinarySerializable.Deserialize(IBinaryRead br)
            {
                int formatId = br.ReadInt32(); // FormatID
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

                    default:
                        break;
                }
            }

            /// <summary>
            /// Returns the same constant that Serialize writes as the first value.
            /// </summary>
            int IBinarySerializable.GetCurrentFormatId()
            {
                return CURRENT_FORMAT_ID;
            }

            /// <summary>
            /// Layout 1 skips four integers after the secondary currency values and has no
            /// daily_reward_enabled, video cooldown or batch size, so those three keep their prior
            /// values.
            /// </summary>
            private void Deserialize_Version_1(IBinaryRead br)
            {
                powerup_gun_price = br.ReadInt32();
                powerup_wreckingball_price = br.ReadInt32();
                powerup_fireball_price = br.ReadInt32();
                refill_lives_price = br.ReadInt32();
                saveme_price = br.ReadInt32();
                init_coins_value = br.ReadInt32();
                init_gems_value = br.ReadInt32();
                max_lives = br.ReadInt32();
                life_refill_time_seconds = br.ReadInt32();
                currency_primary_1_value = br.ReadInt32();
                currency_primary_2_value = br.ReadInt32();
                currency_primary_3_value = br.ReadInt32();
                currency_primary_4_value = br.ReadInt32();
                currency_primary_5_value = br.ReadInt32();
                currency_primary_6_value = br.ReadInt32();
                currency_secondary_1_value = br.ReadInt32();
                currency_secondary_2_value = br.ReadInt32();
                currency_secondary_3_value = br.ReadInt32();
                currency_secondary_4_value = br.ReadInt32();
                currency_secondary_5_value = br.ReadInt32();
                currency_secondary_6_value = br.ReadInt32();
                // These four integers are read only to move the stream past them, keeping the
                // fields that follow aligned.
                br.ReadInt32();
                br.ReadInt32();
                br.ReadInt32();
                br.ReadInt32();
                video_reward_level_treshold = br.ReadInt32();
                video_reward_enabled = br.ReadInt32();
                video_reward_daily_cap = br.ReadInt32();
                video_reward_amounts = br.ReadString();
                video_reward_probabilities = br.ReadString();
                video_reward_types = br.ReadString();
                daily_reward_amounts = br.ReadString();
                daily_reward_probabilities = br.ReadString();
                daily_reward_types = br.ReadString();
                interstitial_level_treshold = br.ReadInt32();
                interstitial_cooldown_seconds = br.ReadInt32();
                experiment_1 = br.ReadString();
            }

            /// <summary>
            /// Layout 2 is layout 1 plus daily_reward_enabled after the daily reward lists.
            /// </summary>
            private void Deserialize_Version_2(IBinaryRead br)
            {
                powerup_gun_price = br.ReadInt32();
                powerup_wreckingball_price = br.ReadInt32();
                powerup_fireball_price = br.ReadInt32();
                refill_lives_price = br.ReadInt32();
                saveme_price = br.ReadInt32();
                init_coins_value = br.ReadInt32();
                init_gems_value = br.ReadInt32();
                max_lives = br.ReadInt32();
                life_refill_time_seconds = br.ReadInt32();
                currency_primary_1_value = br.ReadInt32();
                currency_primary_2_value = br.ReadInt32();
                currency_primary_3_value = br.ReadInt32();
                currency_primary_4_value = br.ReadInt32();
                currency_primary_5_value = br.ReadInt32();
                currency_primary_6_value = br.ReadInt32();
                currency_secondary_1_value = br.ReadInt32();
                currency_secondary_2_value = br.ReadInt32();
                currency_secondary_3_value = br.ReadInt32();
                currency_secondary_4_value = br.ReadInt32();
                currency_secondary_5_value = br.ReadInt32();
                currency_secondary_6_value = br.ReadInt32();
                br.ReadInt32();
                br.ReadInt32();
                br.ReadInt32();
                br.ReadInt32();
                video_reward_level_treshold = br.ReadInt32();
                video_reward_enabled = br.ReadInt32();
                video_reward_daily_cap = br.ReadInt32();
                video_reward_amounts = br.ReadString();
                video_reward_probabilities = br.ReadString();
                video_reward_types = br.ReadString();
                daily_reward_amounts = br.ReadString();
                daily_reward_probabilities = br.ReadString();
                daily_reward_types = br.ReadString();
                daily_reward_enabled = br.ReadInt32();
                interstitial_level_treshold = br.ReadInt32();
                interstitial_cooldown_seconds = br.ReadInt32();
                experiment_1 = br.ReadString();
            }

            /// <summary>
            /// Layout 3 adds video cooldown and batch size after the daily cap; it still skips four
            /// integers where layout 4 stores the two bundle fields.
            /// </summary>
            private void Deserialize_Version_3(IBinaryRead br)
            {
                powerup_gun_price = br.ReadInt32();
                powerup_wreckingball_price = br.ReadInt32();
                powerup_fireball_price = br.ReadInt32();
                refill_lives_price = br.ReadInt32();
                saveme_price = br.ReadInt32();
                init_coins_value = br.ReadInt32();
                init_gems_value = br.ReadInt32();
                max_lives = br.ReadInt32();
                life_refill_time_seconds = br.ReadInt32();
                currency_primary_1_value = br.ReadInt32();
                currency_primary_2_value = br.ReadInt32();
                currency_primary_3_value = br.ReadInt32();
                currency_primary_4_value = br.ReadInt32();
                currency_primary_5_value = br.ReadInt32();
                currency_primary_6_value = br.ReadInt32();
                currency_secondary_1_value = br.ReadInt32();
                currency_secondary_2_value = br.ReadInt32();
                currency_secondary_3_value = br.ReadInt32();
                currency_secondary_4_value = br.ReadInt32();
                currency_secondary_5_value = br.ReadInt32();
                currency_secondary_6_value = br.ReadInt32();
                br.ReadInt32();
                br.ReadInt32();
                br.ReadInt32();
                br.ReadInt32();
                video_reward_level_treshold = br.ReadInt32();
                video_reward_enabled = br.ReadInt32();
                video_reward_daily_cap = br.ReadInt32();
                video_reward_cooldown_minutes = br.ReadInt32();
                video_reward_batch_size = br.ReadInt32();
                video_reward_amounts = br.ReadString();
                video_reward_probabilities = br.ReadString();
                video_reward_types = br.ReadString();
                daily_reward_amounts = br.ReadString();
                daily_reward_probabilities = br.ReadString();
                daily_reward_types = br.ReadString();
                daily_reward_enabled = br.ReadInt32();
                interstitial_level_treshold = br.ReadInt32();
                interstitial_cooldown_seconds = br.ReadInt32();
                experiment_1 = br.ReadString();
            }

            /// <summary>
            /// Layout 4, the current one, mirrors Serialize field for field, reading the two bundle
            /// fields where older layouts skipped four integers.
            /// </summary>
            private void Deserialize_Version_4(IBinaryRead br)
            {
                powerup_gun_price = br.ReadInt32();
                powerup_wreckingball_price = br.ReadInt32();
                powerup_fireball_price = br.ReadInt32();
                refill_lives_price = br.ReadInt32();
                saveme_price = br.ReadInt32();
                init_coins_value = br.ReadInt32();
                init_gems_value = br.ReadInt32();
                max_lives = br.ReadInt32();
                life_refill_time_seconds = br.ReadInt32();
                currency_primary_1_value = br.ReadInt32();
                currency_primary_2_value = br.ReadInt32();
                currency_primary_3_value = br.ReadInt32();
                currency_primary_4_value = br.ReadInt32();
                currency_primary_5_value = br.ReadInt32();
                currency_primary_6_value = br.ReadInt32();
                currency_secondary_1_value = br.ReadInt32();
                currency_secondary_2_value = br.ReadInt32();
                currency_secondary_3_value = br.ReadInt32();
                currency_secondary_4_value = br.ReadInt32();
                currency_secondary_5_value = br.ReadInt32();
                currency_secondary_6_value = br.ReadInt32();
                bundle_1_level_treshold = br.ReadInt32();
                bundle_1_duration_minutes = br.ReadInt32();
                video_reward_level_treshold = br.ReadInt32();
                video_reward_enabled = br.ReadInt32();
                video_reward_daily_cap = br.ReadInt32();
                video_reward_cooldown_minutes = br.ReadInt32();
                video_reward_batch_size = br.ReadInt32();
                video_reward_amounts = br.ReadString();
                video_reward_probabilities = br.ReadString();
                video_reward_types = br.ReadString();
                daily_reward_amounts = br.ReadString();
                daily_reward_probabilities = br.ReadString();
                daily_reward_types = br.ReadString();
                daily_reward_enabled = br.ReadInt32();
                interstitial_level_treshold = br.ReadInt32();
                interstitial_cooldown_seconds = br.ReadInt32();
                experiment_1 = br.ReadString();
            }
        }
    }
}
