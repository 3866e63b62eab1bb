/*
 * Singleton MonoBehaviour that runs the game. It owns the active game state and a stack of dialog
 * states, passes Unity's Update and LateUpdate calls to them, and sends UI events to whichever one
 * is in front. Progress is saved through one BinarySerializer that writes global settings, player,
 * stats and remote-config values in a fixed order, to a local file and then to the cloud. A
 * downloaded cloud save is compared with the local player to decide whether a restore dialog
 * opens. Awake sets up the singleton and SDKs, Start runs Initialize, and OnApplicationPause saves
 * on pause and refreshes cloud, social and notification state on resume.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Titan.Ui; 
using Titan.DialogStates; 
using Titan.GameStates; 
using Titan.Audio;
using Titan.Serialization;
using Titan.Retention;
using Titan.Localization;

using Facebook.Unity;

namespace Titan.Managers
{
    // this fat-ass class manages games state (it's the core of everything).
    public class GameManager : MonoBehaviour 
    {
        // CONSTANTS
        // Constants - DialogStates //////////////////////////
        private const int DIALOG_CAMERA_BASE_DEPTH          = 50;    
        /// <summary>
        /// Prefix for Resources.Load; SwitchGameState appends the enum name, so GameStateEnum.Home
        /// loads "GameStateObjects/Home".
        /// </summary>
        public const  string GAME_STATE_OBJECTS_FOLDER      = "GameStateObjects/";
    	/// <summary>
    	/// OpenDialog uses this prefix the same way, appending the DialogStateEnum name.
    	/// </summary>
    	private const string DIALOG_STATE_OBJECTS_FOLDER    = "DialogStateObjects/";
        /// <summary>
        /// Joined to Application.persistentDataPath in Initialize; whether this file exists decides
        /// IsFirstSession.
        /// </summary>
        private const string LOCAL_SAVED_GAME_FILENAME      = "player.bin";
        
    	// GAME STATE MANAGER VALUES 
    	private GameStateEnum currentGameStateEnum          = GameStateEnum.Count;      // Used to determine which GameState to load.
        /// <summary>
        /// Stays null until the first SwitchGameState. Update and LateUpdate test
        /// currentGameStateEnum against the Count sentinel, not this reference, before calling into
        /// it.
        /// </summary>
        GameState currentGameState                          = null;                     // Actual reference to the GameState we're using! 
        /// <summary>
        /// Written in SwitchGameState from the old current value, so right after the first switch
        /// it holds Count.
        /// </summary>
        private GameStateEnum previousGameStateEnum;
        private BinarySerializer binarySerializer;
        /// <summary>
        /// shouldSaveGame is set by SaveGame and consumed once in LateUpdate. shouldSaveGameOnCloud
        /// asks for a second save on a later frame, on Android only, while a Google Play cloud
        /// operation is running.
        /// </summary>
        private bool  shouldSaveGame = false;
        private bool  shouldSaveGameOnCloud = false;
        /// <summary>
        /// Starts at DateTime's default (its minimum), so the first cloud load passes the 10-second
        /// throttle.
        /// </summary>
        DateTime    lastTimeOfLoadingCloudGame = new DateTime();
    	// END GAME STATE MANAGER VALUES 

    	// DIALOG VARIABLES
    	private bool      isDialogActive = false;
    	// Our current ACTIVE dialog 
    	private DialogState currentDialogState = null;
    	/// <summary>
    	/// Null when no dialog is shown; CloseCurrentDialog restores the top of the stack into it.
    	/// </summary>
    	public DialogState CurrentDialogState{ get{ return currentDialogState; } }

    	// If multiples dialogs it opens up, we track them with this stack. 
    	private Stack<DialogState> dialogStateStack;
    	/// <summary>
    	/// Holds only the dialogs hidden underneath the current one; the current dialog itself is
    	/// not on the stack.
    	/// </summary>
    	public Stack<DialogState> DialogStateStack{ get{ return dialogStateStack; } }

    	/// <summary>
    	/// gameStateObjects is indexed by (int)GameStateEnum. It caches each instantiated state
    	/// object so later switches reactivate it instead of loading it again.
    	/// </summary>
    	private GameObject currentGameStateGameObject      = null;
        private GameObject[] gameStateObjects              = null;

        /// <summary>
        /// gameStates is filled once in InitializeGameStates, for Home and Match only. dialogStates
        /// starts empty and is filled lazily by OpenDialog.
        /// </summary>
        private GameState[] gameStates                     = null;
        private DialogState[] dialogStates                 = null;

    	[SerializeField]
    	RetentionController retentionController; 
        public RetentionController RetentionController{ get{ return retentionController; } }

        [SerializeField] 
        LoadingScreenController loadingScreenController; 
        public LoadingScreenController LoadingScreenController{ get{ return loadingScreenController; } }
        
        /// <summary>
        /// Set on resume. The next Update and LateUpdate skip all state updates, and LateUpdate
        /// clears it, so exactly one frame is skipped.
        /// </summary>
        private bool waitOneFrameAfterApplicationUnpaused;
        private bool isGameManagerInitialized = false;
        /// <summary>
        /// Refreshed every Update and cleared by the first IsEscapeButtonPressed call that reads
        /// it.
        /// </summary>
        private static bool isEscapeButtonPressed = false;

        // FIREBASE
        public bool isFirebaseAvailable = false;
        /// <summary>
        /// OnApplicationPause does nothing until this is true.
        /// </summary>
        public bool isLoadingFinished = false;
        
        // SINGLETON VALUES
        private static GameManager instance = null;
    	/// <summary>
    	/// Assigned in Awake; null before that.
    	/// </summary>
    	public static GameManager Instance {get { return instance; } }

        // GETTERS AND SETTERS
        public GameState CurrentGameState { get { return currentGameState; } }
        public GameStateEnum CurrentGameStateEnum { get{ return currentGameStateEnum; } }
        public GameStateEnum PreviousGameStateEnum { get{ return previousGameStateEnum; } }
        public bool IsDialogActive { get{ return isDialogActive; } }

        /// <summary>
        /// Latest payload passed to OnCloudGameDownloaded. LoadDownloadedCloudGame later applies it
        /// if it is non-empty.
        /// </summary>
        private byte[] cloudSavedGameData;

        void Awake ()
        {
            // Firebase availability is checked before the singleton guard. Facebook is initialised
            // only on Android or iOS, and its callback does work only when a Facebook session is
            // already logged in.
            Application.targetFrameRate = 60;

            // HandleLogMessageReceived quits the application on exceptions and asserts, so the
            // handler is registered before any SDK setup can throw.
            Application.logMessageReceived += HandleLogMessageReceived;

            string uniqueDeviceId =  Utility.GetAndroidUniqueDeviceId();

            Fabric.Crashlytics.Crashlytics.Log("Unique device id: " + uniqueDeviceId);
            Fabric.Crashlytics.Crashlytics.Log("Installer name: " + Application.installerName);

            // CheckDependencies is a synchronous check. Only when it reports Available does
            // analytics get the device id as user id, and isFirebaseAvailable then gates every
            // Firebase call in this class.
            var dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
            if (dependencyStatus == Firebase.DependencyStatus.Available) 
            {
                isFirebaseAvailable = true;
                Firebase.Analytics.FirebaseAnalytics.SetUserId(uniqueDeviceId);
            }

            // A second GameManager throws here, so only the first instance survives scene reloads
            // through DontDestroyOnLoad.
            if (instance != null)
            {
                throw new InvalidOperationException("There can only be one instance of the GameManager class!");
            }
            else
            {
                instance = this;
                
                // Keep Manager when reloading levels
                DontDestroyOnLoad(this); 
            }
            
            if (BuildInfo.IsAndroid() || BuildInfo.IsIos())
            {
                // FACEBOOK -  Initialize FB SDK
                FB.Init(delegate()
                {
                    FB.ActivateApp();
                    if(FB.IsLoggedIn)
                    {     
                        FacebookManager.Instance.InitializeCurrentUser();
                        FacebookManager.Instance.GetFriendsPlayingThisGame();
                        
                        if (isFirebaseAvailable)
                        { 
                            // Authenticates with the Facebook token only when Firebase has no
                            // signed-in user, then pushes stats either way.
                            if (Firebase.Auth.FirebaseAuth.DefaultInstance.CurrentUser == null)
                            {
                                FirebaseRealtimeDatabaseManager.Instance.AuthenticateWithFacebook(AccessToken.CurrentAccessToken.TokenString);
                            }
                            
                            FirebaseRealtimeDatabaseManager.Instance.SetAllUserStats();
                        }
                    }
                });
            }
        }

        void Start()
        {
            // The connection test runs as a coroutine in parallel with the synchronous Initialize.
            StartCoroutine(GlobalSettings.Instance.TestInternetConnection(false));
            
            Initialize();
        }

        /// <summary>
        /// Read-and-clear: if two callers ask in the same frame after Escape went down, the first
        /// gets true and the second gets false.
        /// </summary>
        public static bool IsEscapeButtonPressed()
        {
            var escapeValue = isEscapeButtonPressed;
            isEscapeButtonPressed = false;
            return escapeValue;
        }

        void Update () 
        {
            // Per-frame order is native callbacks, audio reset, escape capture, the dialog, then
            // the game state. isDialogActive is checked again after UpdateDialogState because the
            // dialog may close itself during its update. A dialog with pausesGameState stops the
            // game state from updating.
            if (waitOneFrameAfterApplicationUnpaused == false)
            {
                NativeCallbackManager.Instance.UpdateNativeCallbackManager();
                
                AudioObject.ResetAudioObject();

                isEscapeButtonPressed = Input.GetKeyDown(KeyCode.Escape);

                if (isDialogActive == true)
                {
                    currentDialogState.UpdateDialogState();
                    if ((isDialogActive == true) && (currentDialogState.pausesGameState == true))
                        return;
                }

                // Count means no game state has been entered yet.
                if (CurrentGameStateEnum != GameStateEnum.Count)
                    currentGameState.UpdateGameState();
            }
        }

        /// <summary>
        /// Mirrors Update's gating. The early return for a pausing dialog also skips the save
        /// handling below, so save requests stay queued while such a dialog is open.
        /// </summary>
        void LateUpdate ()
        {
            if (waitOneFrameAfterApplicationUnpaused == false)
            {
                if (isDialogActive == true)
                {
                    currentDialogState.LateUpdateDialogState();
                    if ((isDialogActive == true) && (currentDialogState.pausesGameState == true))
                    {
                        waitOneFrameAfterApplicationUnpaused = false;
                        return;
                    }
                }

                if (currentGameStateEnum != GameStateEnum.Count)
                    currentGameState.LateUpdateGameState();
            }

            // Cleared here even on the skipped frame, which is what limits the skip to a single
            // frame.
            waitOneFrameAfterApplicationUnpaused = false;

            var isOperationInProgress = false;
            isOperationInProgress = GooglePlayManager.Instance.IsCloudOperationInProgress;
            
            // this updates after save to have a delay 
            if (shouldSaveGameOnCloud)
            {
                // Off Android this condition is always true. On Android it waits for a frame in
                // which no cloud operation is running.
                if ((BuildInfo.IsAndroid() && isOperationInProgress == false) || BuildInfo.IsAndroid() == false)
                {
                    SaveGameImmediate();
                    shouldSaveGameOnCloud = false;
                    shouldSaveGame = false;
                }
            }  
            
            // Trace on Android with an operation running: the save happens now, both to file and
            // through SavePlayerToCloud, and shouldSaveGameOnCloud is set. On a later frame with
            // no operation running, the block above saves again and clears both flags.
            if (shouldSaveGame)
            {
                shouldSaveGame = false;

                //process will be saved on cloud and locally in next update
                if (BuildInfo.IsAndroid() && isOperationInProgress)
                {   
                    shouldSaveGameOnCloud = true;
                }

                SaveGameImmediate();
            }
        }

        /// <summary>
        /// Reads from the serializer's current buffer in the same order SaveGameImmediate writes:
        /// settings, player, stats, remote config. Any change to one order must be made to the
        /// other. The language is loaded right after the player because it comes from the player
        /// data.
        /// </summary>
        private void LoadLocalGame()
        {
            binarySerializer.Deserialize(GlobalSettings.Instance);
            PlayerManager.Instance.LoadPlayerLocally(binarySerializer);
            LocalizationManager.LoadLanguage(PlayerManager.Instance.CurrentPlayer.Language);

            binarySerializer.Deserialize(StatsManager.Instance);
            binarySerializer.Deserialize(RemoteConfig.Instance.values);
        }

        public bool TryToDisplayDailyReward()
        {
            return retentionController.TryToDisplayDailyRewardDialog();
        }

        /// <summary>
        /// Returns unless cloud saving is blocked or forceLoad is set. Loads are also throttled to
        /// one per 10 seconds: calls at 0 s and 5 s start one load, and a call at 12 s starts
        /// another.
        /// </summary>
        public void TryToLoadCloudGameAndShowRestoreDialog(bool forceLoad = false)
        {
            if (GlobalSettings.Instance.ShouldBlockCloudSaveGame == false && forceLoad == false)
            {
                return;
            }
            
            if((DateTime.Now - lastTimeOfLoadingCloudGame).TotalSeconds < 10 )
            {
                return;
            }

            lastTimeOfLoadingCloudGame = DateTime.Now;            
            PlayerManager.Instance.LoadPlayerFromCloud();
        }

        /// <summary>
        /// Replaces the live state with the stored cloud bytes by filling the serializer buffer and
        /// reusing LoadLocalGame. It then lifts the cloud-save block and saves, so file and cloud
        /// hold the restored game. A null or empty payload does nothing.
        /// </summary>
        public void LoadDownloadedCloudGame()
        {
            if (cloudSavedGameData != null && cloudSavedGameData.Length > 0)
            {
                binarySerializer.FillBuffer(cloudSavedGameData);
                
                LoadLocalGame();

                GlobalSettings.Instance.ShouldBlockCloudSaveGame = false;
                
                // Only on the Home screen is the restored game given full energy and the currency,
                // level tree and audio UI refreshed.
                if (currentGameStateEnum == GameStateEnum.Home)
                {
                    // GIVE ENERGY BOOST FOR DELETED GAME!!! 
                    currentGameState.UiController.CurrencyContainerController.EnergyController.AddEnergy(EnergyController.MaxEnergy);
                    
                    currentGameState.UiController.RefreshCurrencyValues();
                    (HomeGameState.Instance.UiController as HomeUiController).LevelTreeController.FocusCurrentLevel(-1);
                    (HomeGameState.Instance.UiController as HomeUiController).LevelTreeController.RefreshActiveLevelTreeCapsules();
                    (HomeGameState.Instance.UiController as HomeUiController).SetupMusicAndSFXOnStart();
                }
                
                SaveGameImmediate();
            }
        }

        /// <summary>
        /// A null payload leaves the block flag untouched. An empty one lifts it, since there is
        /// nothing to compare.
        /// </summary>
        public void OnCloudGameDownloaded(byte[] data)
        {
            cloudSavedGameData = data;

            if (data == null)
            {
                return;
            }
                
            if (data.Length == 0)
            {
                GlobalSettings.Instance.ShouldBlockCloudSaveGame = false;
                return;
            }          

            // save game locally 
            SaveGameImmediate();
            
            if (cloudSavedGameData != null && cloudSavedGameData.Length > 0)
            {
                binarySerializer.FillBuffer(cloudSavedGameData);
            }

            // Deserialising into fresh objects lets the cloud save be inspected without touching
            // GlobalSettings.Instance or the current player. Any parse failure lifts the block and
            // gives up.
            var globalSettings = new GlobalSettings();
            var player = new Player();

            try
            {
                binarySerializer.Deserialize(globalSettings);
                binarySerializer.Deserialize(player);
            }
            catch (System.Exception)
            {
                GlobalSettings.Instance.ShouldBlockCloudSaveGame = false;
                return;
            }
            
            var cloudLevel = player.MaxLevelCompleted;
            var cloudPayingUser = player.IsPayingUser;
            var cloudPrimaryCurrency = player.PrimaryCurrency;
            var cloudSecondaryCurrency = player.SecondaryCurrency;
            var cloudVersion = globalSettings.SavedGameVersion;
            var cloudLastPlayedDate = globalSettings.LastPlayedDate;
            
            // A save from a newer app version is left alone, and the block flag stays set.
            if (IsCloudVersionHigher(cloudVersion))
            {
                return;
            }

            // A paying cloud user with a non-paying local player always gets the restore offer.
            // Otherwise the offer appears only when the cloud level is higher: cloud 40 against
            // local 35 opens the dialog, cloud 30 against local 35 lifts the block. While the
            // dialog is offered, the block stays set.
            if (cloudPayingUser)
            {
                if (PlayerManager.Instance.CurrentPlayer.IsPayingUser)
                {
                    if (cloudLevel > PlayerManager.Instance.CurrentPlayer.MaxLevelCompleted)
                    {
                        Titan.DialogStates.DialogState_RestoreGame.OpenDialogAsap(cloudLevel, cloudPrimaryCurrency, cloudSecondaryCurrency, cloudLastPlayedDate);
                    }
                    else
                    {
                        GlobalSettings.Instance.ShouldBlockCloudSaveGame = false;
                    }
                }
                else
                {
                    Titan.DialogStates.DialogState_RestoreGame.OpenDialogAsap(cloudLevel, cloudPrimaryCurrency, cloudSecondaryCurrency, cloudLastPlayedDate);
                }
            }
            else
            {
                if (cloudLevel > PlayerManager.Instance.CurrentPlayer.MaxLevelCompleted)
                {
                    Titan.DialogStates.DialogState_RestoreGame.OpenDialogAsap(cloudLevel, cloudPrimaryCurrency, cloudSecondaryCurrency, cloudLastPlayedDate);
                }
                else
                {
                    GlobalSettings.Instance.ShouldBlockCloudSaveGame = false;
                }
            }
        }

        /// <summary>
        /// Compares dotted versions part by part as integers, so "1.10.0" against an app at "1.9.3"
        /// returns true at the second part (10 &gt; 9). Empty input, differing part counts, or
        /// equal versions give false.
        /// </summary>
        private bool IsCloudVersionHigher(string cloudVersion)
        {
            string gameVersion = Application.version;

            if (String.IsNullOrEmpty(cloudVersion))
            {
                return false;
            }
            
            string[] splittedGameVersion = gameVersion.Split('.');
            string[] splittedCloudVersion = cloudVersion.Split('.');
            
            if (splittedGameVersion.Length != splittedCloudVersion.Length)
            {
                return false;                
            }
            
            for (int subVersionIndex = 0; subVersionIndex < splittedGameVersion.Length; subVersionIndex++)
            {
                int currentGameSubVersion = int.Parse( splittedGameVersion[subVersionIndex]);
                int currentCloudSubVersion = int.Parse( splittedCloudVersion[subVersionIndex]);

                if (currentCloudSubVersion > currentGameSubVersion)
                {
                    return true;
                } 
                else if (currentCloudSubVersion < currentGameSubVersion)
                {
                    return false;
                }
            }
            return false;
        }

        
        /// <summary>
        /// Only sets a flag; LateUpdate does the actual save, so several calls in one frame produce
        /// one save.
        /// </summary>
        public void SaveGame()
        {
            shouldSaveGame = true;
        }

        /// <summary>
        /// Ignored until Initialize has finished, which keeps an empty or half-loaded state from
        /// overwriting the save file. The same serializer buffer is written to file and then handed
        /// to the cloud upload.
        /// </summary>
        private void SaveGameImmediate()
        {
            if (isGameManagerInitialized == false)
            {
                return;
            }
           
            binarySerializer.ClearBuffer();
            
            binarySerializer.Serialize(GlobalSettings.Instance);
            PlayerManager.Instance.SavePlayer(binarySerializer);
            binarySerializer.Serialize(StatsManager.Instance);
            binarySerializer.Serialize(RemoteConfig.Instance.values);

            binarySerializer.WriteBufferToFile();

            PlayerManager.Instance.SavePlayerToCloud(binarySerializer);
        }

    	// Used to switch between gamestates in a clean manner. 
    	public void SwitchGameState(GameStateEnum newGameStateType)
    	{
            // The old state exits and its object is hidden before the new one is shown. A cached
            // or preloaded object is reactivated; otherwise the prefab is loaded from Resources,
            // instantiated and cached.
            if (currentGameState != null)
    			currentGameState.OnExitGameState ();

            if (currentGameStateGameObject != null)
            {
                currentGameStateGameObject.SetActive(false);
            }

            if (gameStateObjects[(int)newGameStateType] != null)
            {
                currentGameStateGameObject = gameStateObjects[(int)newGameStateType];
                currentGameStateGameObject.SetActive(true);
            }
            else
            {
                currentGameStateGameObject = Resources.Load<GameObject>(GAME_STATE_OBJECTS_FOLDER + newGameStateType);
                currentGameStateGameObject = Instantiate(currentGameStateGameObject);
                gameStateObjects[(int)newGameStateType] = currentGameStateGameObject;
            }

            // The previous enum is recorded before the current one changes, so
            // PreviousGameStateEnum always refers to the state just left.
            this.previousGameStateEnum = this.currentGameStateEnum;
            
            currentGameStateEnum = newGameStateType;    
    		currentGameState = gameStates[(int)newGameStateType];

    		// OnEnterGameState runs after the state's object is in place and currentGameState
    		// points at it.
    		currentGameState.OnEnterGameState();
            
            DebugManager.Instance.OnGameStateSwitch(newGameStateType);
    	}

        /// <summary>
        /// Pre-filling the cache here makes SwitchGameState reactivate this object instead of
        /// loading the prefab.
        /// </summary>
        public void SetPreloadedGameStateObject(GameObject gameObject, GameStateEnum gameStateType)
        {
            gameStateObjects[(int)gameStateType] = gameObject;
        }
        
    	public void OpenDialog(DialogStateEnum newDialogStateType)
    	{
            // The watch-video dialog opens only while its static OpenWatchVideoDialog flag is
            // true; the other dialogs always open.
            if (newDialogStateType != DialogStateEnum.DialogState_WatchVideo || Titan.DialogStates.DialogState_WatchVideo.OpenWatchVideoDialog == true)
            {
        		if (currentDialogState != null)
        		{
        			// Set Dialog Depth based only on how many dialog states there are + the base depth.
        			// Used for the Camera stuff (so we can have multiple dialogs next to each other). 
        			currentDialogState.SetDialogCameraDepth (DIALOG_CAMERA_BASE_DEPTH + dialogStateStack.Count);

        			dialogStateStack.Push (currentDialogState);

        			currentDialogState.gameObject.SetActive (false);
        		}
                
        		if (dialogStates[(int)newDialogStateType] == null)
        		{
        			// Loaded and instantiated on first use, then cached in dialogStates for reuse.
        			currentDialogState = Resources.Load<DialogState>(DIALOG_STATE_OBJECTS_FOLDER + newDialogStateType);
        			currentDialogState = Instantiate(currentDialogState);
        			
                    // SpecificDialogOpened matches the current dialog by this value.
                    currentDialogState.thisDialogStateEnum = newDialogStateType;

                    dialogStates[(int)newDialogStateType] = currentDialogState;
        		}
        		else
        		{
        			currentDialogState = dialogStates[(int)newDialogStateType];
        			currentDialogState.gameObject.SetActive(true);
        		}
                
        		// Set new dialogstate's camera depth. 
        		currentDialogState.SetDialogCameraDepth (DIALOG_CAMERA_BASE_DEPTH + dialogStateStack.Count);

                // OnEnterDialogState runs on every open, whether the instance is new or reused.
                currentDialogState.OnEnterDialogState();
        		isDialogActive = true;
            }
    	}

    	// Call back from the dialog states themselves. 
    	public void CloseCurrentDialog()
    	{
    		// The previous dialog is popped and shown again without another OnEnterDialogState
    		// call, and it keeps the camera depth it was given when it was pushed.
    		if (currentDialogState == null)
    			return;

            currentDialogState.OnExitDialogState();
            
        	currentDialogState.gameObject.SetActive(false);

    		currentDialogState = null;

    		isDialogActive = false;
            
    		// If any dialogstates left on the stack open up old one. 
    		if (dialogStateStack.Count > 0)
    		{
    			currentDialogState = dialogStateStack.Pop();

    			isDialogActive = true;

    			currentDialogState.gameObject.SetActive(true);
    		}
    	}

        /// <summary>
        /// False for a dialog that was never instantiated. Otherwise it checks whether that dialog
        /// is the current one or is waiting on the stack.
        /// </summary>
        public bool SpecificDialogOpened(DialogStateEnum dialogEnum)
        {
            if (dialogStates[(int)dialogEnum] != null)
            {
                return (currentDialogState != null && currentDialogState.thisDialogStateEnum == dialogEnum) || dialogStateStack.Contains(dialogStates[(int)dialogEnum]);
            }
            return false;
        }
    	
    	public void OpenTransactionFailedDialog()
    	{
    		OpenDialog(DialogStateEnum.DialogState_TransactionFailed);
    	}

    	/// <summary>
    	/// A visible dialog takes UI events first; otherwise they go to the current game state's UI
    	/// controller.
    	/// </summary>
    	public void FireUiEvent(object data)
    	{
    		if( isDialogActive )
    			currentDialogState.HandleUiEvent( data );
            else
    			currentGameState.UiController.HandleUiEvent( data );
    	}
    	
    	private void Initialize()
    	{
    		// The state arrays must exist before anything can switch states or open dialogs.
    		InitializeGameStates();
    		InitializeDialogStates();
            
            string path = Application.persistentDataPath + "/" + LOCAL_SAVED_GAME_FILENAME;

            if (File.Exists(path) == false)
            {
                GlobalSettings.Instance.IsFirstSession = true;
            }

            // The serializer is built on the save path before LoadLocalGame reads from it.
            // isGameManagerInitialized is set last, which keeps saves and pause handling off until
            // loading is complete.
            binarySerializer = new BinarySerializer(path);
            
            LoadLocalGame();
            AdsManager.Instance.Initialize();
            IabManager.Instance.Initialize();
            PlayerManager.Instance.GooglePlaySignIn(silent: true);
            TryToFetchRemoteConfigValues();

            NotificationManager.Instance.CancelAllNotifications();

            QuestManager.Instance.RefreshQuests_Daily();

            loadingScreenController.OnGameManagerInitialized(GlobalSettings.Instance.IsFirstSession);
            
            isGameManagerInitialized = true;
    	}

        // Update remote config
        private bool isRemoteConfigInitializing = false;
        /// <summary>
        /// Stops a second remote-config coroutine from starting while one is running.
        /// OnRemoteConfigValuesFetched clears the flag.
        /// </summary>
        private void TryToFetchRemoteConfigValues()
        {
            if (isRemoteConfigInitializing)
            {
                return;
            }

            isRemoteConfigInitializing = true;
            StartCoroutine(RemoteConfig.Instance.RemoteConfigSetup());
        }

        public void OnRemoteConfigValuesFetched()
        {
            isRemoteConfigInitializing = false;
        }
        
        void InitializeDialogStates()
        {
            // Both are sized by the Count sentinel, one slot per dialog type.
            dialogStates = new DialogState[(int)DialogStateEnum.Count];
        	dialogStateStack = new Stack<DialogState>( (int)DialogStateEnum.Count );     
        }

        void InitializeGameStates()
    	{
            gameStateObjects = new GameObject[(int)GameStateEnum.Count];
            
            gameStates = new GameState[(int)GameStateEnum.Count];
            // Only Home and Match get state objects; SwitchGameState indexes this array directly.
            gameStates[(int)GameStateEnum.Home] = new HomeGameState();
			gameStates[(int)GameStateEnum.Match] = new MatchGameState();
        }

        public void TestInternetConnection()
        {
            // Unlike the call in Start, this one asks the connection test to notify the
            // rate-this-app dialog.
            StartCoroutine(GlobalSettings.Instance.TestInternetConnection(notifyRateThisAppDialog:true));
        }

        void HandleLogMessageReceived(string logString, string stackTrace, LogType type)
        {
            // Only Exception and Assert reach the inner block, because the inner check excludes
            // Error and Warning. When logging is enabled, it uploads the saved log file, or a
            // single line with type, message and trace if there is none. Then it quits.
            if (type == LogType.Exception || type == LogType.Error || type == LogType.Warning || type == LogType.Assert)
            {
                if ( type != LogType.Error && type != LogType.Warning )
                {
                    if (BuildInfo.IsLoggingEnabled())
                    {
                        string debugLogFile = Application.persistentDataPath + "/log.txt";
                        if (File.Exists(debugLogFile))
                        {
                            string logContent = File.ReadAllText(debugLogFile);
                            BravivexWebLogger.LogOnWeb(System.Environment.UserName, logContent);
                        }
                        else
                        {
                            BravivexWebLogger.LogOnWeb(System.Environment.UserName, "NOTE: log file did not exist!   " + type + ":      " + logString + "     " + stackTrace);
                        }
                    }

                    Application.Quit(); // quit always so crashlytics can report on it. (as the errors will be the same and we will never see it on editor, dev, release.....
                }
            }
        }
        
        void OnApplicationQuit()
        {
        }

        // OnApplicationPause(bool paused) instead of OnApplicationFocus(bool focus)
        // because on iOS focus returns true whenever there's any touch on the
        // screen (regardless whether focus was lost).
        // For more information about this please see:
        // http://answers.unity3d.com/questions/294821/ios-onapplicationfocus-true-when-pressing-screen.html
        // Note that when both events occur, sequence is onPause(true), onFocus(false), onPause(false) & onFocus(true)
        void OnApplicationPause(bool isPaused)
        {
            // Ignored until initialisation and loading have finished.
            if (isGameManagerInitialized == false || dialogStates == null || isLoadingFinished == false)
                return;
            
            if (isPaused)
            {
                // The pause path records the activity time and force-collects an open daily
                // reward. In a match with no dialog and no tutorial holding time at zero, it shows
                // the pause dialog. It also schedules notifications and saves.
                PlayerManager.Instance.CurrentPlayer.TimeOfLastActivity = DateTime.Now.ToBinary();
                if (SpecificDialogOpened(DialogStateEnum.DialogState_DailyReward))
                    ((DialogState_DailyReward)dialogStates[(int)DialogStateEnum.DialogState_DailyReward]).ForceCollectReward();

                if (this.currentGameStateEnum == GameStateEnum.Match)
                {
                    if (this.dialogStates[(int)DialogStateEnum.DialogGameplayFail] == null || this.currentDialogState != this.dialogStates[(int)DialogStateEnum.DialogGameplayFail])
                    {
                        if (LevelManager.Instance.IsBreakoutMode == false)
                        {
                            int currentLevelIndex = LevelManager.Instance.CurrentLevelId;
                            var levelData = PlayerManager.Instance.CurrentPlayer.GetLevelData(currentLevelIndex); 
                            var replaysUntilFirstVictory = levelData.levelCompleted? 0 : levelData.Analytics_replaysUntilFirstVictory;
                        }
                    }
                }
                
                if (this.currentGameStateEnum == GameStateEnum.Match && TutorialTip.NeedsTimeScaleZero == false && currentDialogState == null)
                {
                    ((MatchLogicController)Titan.GameStates.MatchGameState.Instance.LogicController).ShowGamePausedDialog();
                }
                
                if (PlayerManager.Instance.CurrentPlayer.NotificationsEnabled && isGameManagerInitialized)
                {
                    EnergyController.SetLivesFullNotification();
                    RetentionController.SetReEngagementNotifications();
                }
                
                // Cloud upload is suppressed for this save before it is written locally.
                Player.PreventNextSaveToCloud();
                SaveGameImmediate();
            }
            else
            {
                // Prevent game save immediately on resume when cloud saved game might be better than one from local save 
                GlobalSettings.Instance.ShouldBlockCloudSaveGame = true;
                // The resume path cancels pending notifications, refetches remote config and skips
                // one frame of updates.
                Player.EnableSaveToCloud();
                NotificationManager.Instance.CancelAllNotifications();
                
                TryToFetchRemoteConfigValues();

                waitOneFrameAfterApplicationUnpaused = true;
        		
                // The save-me video flag is reset on resume.
                if (Titan.GameStates.MatchGameState.Instance.LogicController != null)
                {
                    ((MatchLogicController)Titan.GameStates.MatchGameState.Instance.LogicController).IsSaveMeVideoActive = false;
                }

                // On mobile, a direct cloud load is followed by Facebook work: a ready SDK is
                // reused, otherwise it is initialised with the same callback as in Awake. A forced
                // TryToLoadCloudGameAndShowRestoreDialog is then still subject to its 10-second
                // throttle.
                if (BuildInfo.IsAndroid() || BuildInfo.IsIos())
                {
                    PlayerManager.Instance.LoadPlayerFromCloud();
                    
                    if (FB.IsInitialized)
                    {  
                        FB.ActivateApp();
                        if(FB.IsLoggedIn)
                        {   
                            FacebookManager.Instance.GetFriendsPlayingThisGame();

                            if (isFirebaseAvailable)
                            { 
                                if (Firebase.Auth.FirebaseAuth.DefaultInstance.CurrentUser == null)
                                {
                                    FirebaseRealtimeDatabaseManager.Instance.AuthenticateWithFacebook(AccessToken.CurrentAccessToken.TokenString);
                                }
                                
                                FirebaseRealtimeDatabaseManager.Instance.SetAllUserStats();
                            }
                        }
                    }
                    else
                    {
                        FB.Init(delegate()
                        {
                            FB.ActivateApp();
                            if(FB.IsLoggedIn)
                            {     
                                FacebookManager.Instance.InitializeCurrentUser();
                                FacebookManager.Instance.GetFriendsPlayingThisGame();
                                
                                if (isFirebaseAvailable)
                                { 
                                    if (Firebase.Auth.FirebaseAuth.DefaultInstance.CurrentUser == null)
                                    {
                                        FirebaseRealtimeDatabaseManager.Instance.AuthenticateWithFacebook(AccessToken.CurrentAccessToken.TokenString);
                                    }
                                    
                                    FirebaseRealtimeDatabaseManager.Instance.SetAllUserStats();
                                }
                            }
                        });
                    }

                    TryToLoadCloudGameAndShowRestoreDialog( forceLoad:true );
                }
                

                if (currentGameStateEnum == GameStateEnum.Home)
                {
                    HomeUiController homeUiController = (HomeUiController)HomeGameState.Instance.UiController;
                    // Daily reward and update prompts are skipped while the breakout-unlocked
                    // tutorial is showing. The update dialog is allowed only if no reward was
                    // shown and at least one whole day has passed since it was last shown.
                    if (homeUiController.IsTutorialBreakoutUnlockedShowing() == false)
                    {
                        if (TryToDisplayDailyReward() == false)
                        {                        
                            if ( Mathf.Abs((DateTime.Now - DialogState_UpdateAvailable.lastShownDateTime).Days) >= 1)
                            {
                                DialogState_UpdateAvailable.allowedToShow = true;
                            }
                        }

                        // Breakout quests are refreshed only once the trigger level is unlocked.
                        if(PlayerManager.Instance.CurrentPlayer.GetLevelData(TutorialTip_BreakoutModeUnlocked.LEVEL_ID_TRIGGER).locked == false)
                        {
                            (HomeGameState.Instance.UiController as HomeUiController).RefreshBreakoutQuestsAndQuestBadge();
                        }


                        // The || short-circuits, so the paying-user offer is tried only when the
                        // starter pack did not show. Either one makes the special-offer button
                        // visible.
                        homeUiController.SetSpecialOfferVisibility( DialogState_StarterPack.TryShow() || DialogState_PayingUserSpecialOffer.TryShow() );
                        DialogState_FacebookConnect.TryShow();
                        DialogState_FacebookSendLife.TryShow();
                    }
                }
            }
        }
    }
}
