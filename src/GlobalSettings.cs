/*
 * Holds app-wide settings in one lazily created shared instance. Some are connectivity flags that
 * live only in memory. The rest are rating-prompt counters, notification ids, a cloud-save block
 * flag, the last played date and the app version, and these are written to the save. Serialize
 * writes a format id followed by those fields, stamping the current date and Application.version
 * just before writing them. Deserialize reads the id and hands the rest of the stream to the
 * matching version reader. TestInternetConnection is a coroutine that refreshes the connectivity
 * flags and, when asked, records that the app was rated and saves.
 */
using Titan.Managers;
using Titan.Serialization;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Titan
{
    //One instance of this class is saved with the main saved game file.
    public class GlobalSettings : IBinarySerializable
    {
        /// <summary>
        /// Width divided by height of a 9:16 portrait screen: 9 / 16 = 0.5625.
        /// </summary>
        public const float GAME_ASPECT_RATIO = 0.5625f; //iphone5 ratio (9:16)
        private static GlobalSettings instance = null;

        /// <summary>
        /// Created on the first read and returned unchanged afterwards, so every caller of Instance
        /// shares the object that loading and saving fill.
        /// </summary>
        public static GlobalSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GlobalSettings();
                }

                return instance;
            }
        }

        /// <summary>
        /// The notification id list is created here so the version readers can add to it and
        /// Serialize can read its Count without a null check.
        /// </summary>
        public GlobalSettings()
        {
            localNotificationIds = new List<int>();
        }

        #region Accessors

        /// <summary>
        /// The connectivity flags and isFirstSession are not written by Serialize, so they start
        /// false on every launch until TestInternetConnection or other code sets them.
        /// </summary>
        private bool hasInternetConnection;
        private bool hasWifiConnection;
        private bool hasMobileDataEnabled;
        private bool isFirstSession;
        public bool WasFirstSessionInitialized { get { return wasFirstSessionInitialized; } set { wasFirstSessionInitialized = value; } }
        public bool HasWifiConnection { get { return hasWifiConnection; } set { hasWifiConnection = value; } }
        public bool HasMobileDataEnabled { get { return hasMobileDataEnabled; } set { hasMobileDataEnabled = value; } }
        public bool HasConnectedToGooglePlay { get { return hasConnectedToGooglePlay; } set { hasConnectedToGooglePlay = value; } }
        public bool HasInternetConnection { get { return hasInternetConnection; } set { hasInternetConnection = value; } }
        public bool IsFirstSession { get { return isFirstSession; } set { isFirstSession = value; } }

        public bool AppWasRated { get { return appWasRated; } set { appWasRated = value; } }
        public int LastLevelIdWhenRateThisAppWasShown { get { return lastLevelIdWhenRateThisAppWasShown; } set { lastLevelIdWhenRateThisAppWasShown = value; } }
        public byte NumberOfTimesRateThisAppWasShown { get { return numberOfTimesRateThisAppWasShown; } set { numberOfTimesRateThisAppWasShown = value; } }

        public List<int> LocalNotificationIds { get { return localNotificationIds; } set { localNotificationIds = value; } }
        public bool ShouldBlockCloudSaveGame { get { return shouldBlockCloudSaveGame; } set { shouldBlockCloudSaveGame = value; } }
        public string LastPlayedDate { get { return lastPlayedDate; } set { lastPlayedDate = value; } }
        public string SavedGameVersion { get { return savedGameVersion; } set { savedGameVersion = value; } }
        #endregion

        #region Binary Serialization

        //Bump this number up whenever a change is made to this class
        private const int CURRENT_FORMAT_ID = 3;

        /// <summary>
        /// Fields from here down are persisted. Their write order in Serialize is the stored
        /// layout, which Deserialize_Version_3 must read back in the same order.
        /// </summary>
        private bool hasConnectedToGooglePlay;
        private bool appWasRated = false;
        private int lastLevelIdWhenRateThisAppWasShown = 0;
        private byte numberOfTimesRateThisAppWasShown = 0;
        private bool wasFirstSessionInitialized = false;
        private List<int> localNotificationIds;
        /// <summary>
        /// Starts true, so a fresh instance never uploads until something sets it false;
        /// Player.SaveOnCloud checks it before every upload.
        /// </summary>
        private bool shouldBlockCloudSaveGame = true; //When false it will allow the game data to be synced to google play
        private string lastPlayedDate = string.Empty;
        private string savedGameVersion = string.Empty;

        void IBinarySerializable.Serialize(IBinaryWrite bw)
        {
            // Layout: int format id, two bools, int level id, byte show count, bool, int count
            // followed by that many ints, then two strings.
            bw.Write(CURRENT_FORMAT_ID);

            bw.Write(hasConnectedToGooglePlay);
            bw.Write(appWasRated);
            bw.Write(lastLevelIdWhenRateThisAppWasShown);
            bw.Write(numberOfTimesRateThisAppWasShown);
            bw.Write(wasFirstSessionInitialized);
            bw.Write(localNotificationIds.Count);
            for (int i = 0; i < localNotificationIds.Count; i++)
            {
                bw.Write(localNotificationIds[i]);
            }
            // Overwritten on every save with the local date as year/month/day without zero
            // padding, so the stored value is the date of the latest save.
            lastPlayedDate = string.Format("{0}/{1}/{2}", System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);
            bw.Write(lastPlayedDate);
            // Likewise refreshed to the running app's version, so a loaded save reports the build
            // that last wrote it.
            savedGameVersion = Application.version;
            bw.Write(savedGameVersion);
        }

        void IBinarySerializable.Deserialize(IBinaryRead br)
        {
            int formatId = br.ReadInt32();
            // Any other format id matches no case, so nothing more is read and the fields keep
            // their current values.
            switch (formatId)
            {
                case 1: Deserialize_Version_1(br); break;
                case 2: Deserialize_Version_2(br); break;
                case 3: Deserialize_Version_3(br); break;
            }
        }

        int IBinarySerializable.GetCurrentFormatId()
        {
            return CURRENT_FORMAT_ID;
        }
        /// <summary>
        /// Format 1 stores the level id as a single byte and has no show counter or strings, so
        /// those fields keep their current values.
        /// </summary>
        private void Deserialize_Version_1(IBinaryRead br)
        {
            hasConnectedToGooglePlay = br.ReadBoolean();
            appWasRated = br.ReadBoolean();
            lastLevelIdWhenRateThisAppWasShown = br.ReadByte();
            wasFirstSessionInitialized = br.ReadBoolean();
            int numLocalNotificationIds = br.ReadInt32();
            localNotificationIds.Clear();
            for (int i = 0; i < numLocalNotificationIds; i++)
            {
                localNotificationIds.Add(br.ReadInt32());
            }
        }

        /// <summary>
        /// Identical to format 3 except that the two trailing strings are absent; lastPlayedDate
        /// and savedGameVersion keep their current values.
        /// </summary>
        private void Deserialize_Version_2(IBinaryRead br)
        {
            hasConnectedToGooglePlay = br.ReadBoolean();
            appWasRated = br.ReadBoolean();
            lastLevelIdWhenRateThisAppWasShown = br.ReadInt32();
            numberOfTimesRateThisAppWasShown = br.ReadByte();
            wasFirstSessionInitialized = br.ReadBoolean();
            int numLocalNotificationIds = br.ReadInt32();
            localNotificationIds.Clear();
            for (int i = 0; i < numLocalNotificationIds; i++)
            {
                localNotificationIds.Add(br.ReadInt32());
            }
        }

        /// <summary>
        /// Must mirror Serialize field for field; changing one without the other shifts every later
        /// read.
        /// </summary>
        private void Deserialize_Version_3(IBinaryRead br)
        {
            hasConnectedToGooglePlay = br.ReadBoolean();
            appWasRated = br.ReadBoolean();
            lastLevelIdWhenRateThisAppWasShown = br.ReadInt32();
            numberOfTimesRateThisAppWasShown = br.ReadByte();
            wasFirstSessionInitialized = br.ReadBoolean();
            int numLocalNotificationIds = br.ReadInt32();
            localNotificationIds.Clear();
            for (int i = 0; i < numLocalNotificationIds; i++)
            {
                localNotificationIds.Add(br.ReadInt32());
            }
            lastPlayedDate = br.ReadString();
            savedGameVersion = br.ReadString();
        }

        #endregion

        public IEnumerator TestInternetConnection(bool notifyRateThisAppDialog = false)
        {
            // The loop yields one frame at a time and gives up after 3 seconds of Time.time,
            // whether or not the ping answered.
            float startTime = UnityEngine.Time.time;
            Ping ping = new Ping("8.8.8.8");
            while (!ping.isDone && UnityEngine.Time.time - startTime < 3.0f) //Check if ping is successful during 3 seconds
            {
                yield return null;
            }

            // Wi-Fi and mobile data come from Unity's reachability report, which does not prove
            // the internet can be reached; only the ping result sets HasInternetConnection.
            HasWifiConnection = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
            HasMobileDataEnabled = Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork;
            // Unity reports Ping.time as -1 until a reply arrives, so a timed-out or failed ping
            // leaves this false.
            HasInternetConnection = ping.time > 0;

            // The rating is recorded only when the check found a connection; offline, AppWasRated
            // stays unchanged and nothing is saved.
            if (notifyRateThisAppDialog && hasInternetConnection)
            {
                AnalyticsManager.Instance.Log_pressed_rate_this_app();
                GlobalSettings.Instance.AppWasRated = true;
                GameManager.Instance.SaveGame();
            }
        }
    }
}
