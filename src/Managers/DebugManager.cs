/*
 * Builds and drives an in-game tester menu. On Start it clones one template button per debug
 * action and wires each one to a handler. The handlers change the current player's progress or
 * currency, open a dialog, or change breakout level settings on shared managers. Other systems
 * call in through the static Instance to show a message line or the current level name, or to
 * toggle the level-tree shortcut buttons when the game state changes. A half-second accumulator in
 * Update refreshes the FPS label while the build enables the menu.
 */
using Facebook.Unity;
using System;
using Titan.DialogStates;
using Titan.GameStates;
using Titan.Levels;
using Titan.Localization;
using Titan.Match;
using Titan.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace Titan.Managers
{
    public class DebugManager : MonoBehaviour
    {
        private static DebugManager instance;
        [SerializeField] private UnityEngine.UI.Text fpsText;
        [SerializeField] private UnityEngine.UI.Text messageText;
        /// <summary>
        /// Seconds until the next FPS refresh. It starts at the full interval, so the first reading
        /// appears about half a second after Update starts running.
        /// </summary>
        private float cooldown = UPDATE_COOLDOWN;
        private const float UPDATE_COOLDOWN = 0.5f;
        [Header("Debug menu")]
        [SerializeField] private GameObject debugMenuButton;
        [SerializeField] private GameObject debugMenuPanel;
        [SerializeField] private GameObject debugMessageFPSPanel;
        [SerializeField] private GameObject levelTreeLevelCycleButton;
        [SerializeField] private GameObject jumpToLastLevelButton;
        [SerializeField] private UiButton debugMenuTemplateActionButton;
        [SerializeField] private GameObject debugMessageLevel;
        [SerializeField] private UnityEngine.UI.Text levelMessageText;
        /// <summary>
        /// Level id that the cycle button last focused. It stays 0 until the first press, when the
        /// player's focused level is added to it.
        /// </summary>
        private int customLevelFocus;
        /// <summary>
        /// Set on the first cycle press, so the player's focused level is added only once.
        /// </summary>
        private bool focusInitialized;
        /// <summary>
        /// Name of the level shown by the previous DisplayLevelName call, or null before the first
        /// call; used to print a from ---&gt; to transition.
        /// </summary>
        private string currentLevelNameString;

        public static DebugManager Instance
        {
            get { return instance; }
        }

        private void Awake()
        {
            // Assigned before the build check, so Instance stays non-null even when the menu
            // object is switched off right after.
            instance = this;

            // Deactivating in Awake keeps Start and Update from running while the object stays
            // inactive, so no buttons are created in builds without the menu.
            if(!BuildInfo.IsDebugMenuEnabled())
            {
                this.gameObject.SetActive(false);
            }
        }

        // Use this for initialization
        private void Start()
        {
            InitializeEvents();
        }

        private void InitializeEvents()
        {
            // Each call adds one cloned button, and the buttons appear in the order they are
            // created here, under the template's parent.
            CreateDebugButton("Unlock all levels", UnlockAllLevels);
            CreateDebugButton("Refill all lives", OnButtonRefillAllLives);
            CreateDebugButton("Consume all lives", OnButtonConsumeAllLives);
            CreateDebugButton("+1000 coins", OnButtonAddCoins);
            CreateDebugButton("+1000 gems", OnButtonAddGems);
            CreateDebugButton("Show FPS", OnButtonToggleMessageFPSPanel);
            // A method group is bound to the manager instance that exists at Start, not looked up
            // again on each press; the same holds for the quests button below.
            CreateDebugButton("Show saved games UI", GooglePlayManager.Instance.ShowSavedGameSelectUI);
            
            CreateDebugButton("Rate this app", () =>
            {
                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_RateThisApp);
            });

            CreateDebugButton("Purchase failed", () =>
            {
                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_TransactionFailed);
            });

            CreateDebugButton("Welcome back", () =>
            {
                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_ReEngagementReward);
            });

            CreateDebugButton("Update available", () =>
            {
                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_UpdateAvailable);
            });

            CreateDebugButton("Restore game", () =>
            {
                // Opens the restore dialog with fixed sample values and also raises the global
                // flag that blocks cloud save games; nothing in this menu clears that flag.
                DialogState_RestoreGame.OpenDialogAsap(55,10000,20000,"1.1.2000");
                GlobalSettings.Instance.ShouldBlockCloudSaveGame = true;
            });

            CreateDebugButton("Daily reward", () =>
            {
                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_DailyReward);
            });

            CreateDebugButton("Breakout Level Flip ON", () =>
            {
                // The flip setting has three values: 1 forces flipping on, -1 forces it off and 0
                // leaves it random, matching the button labels.
                BreakoutLevelCollection.Instance.SetDebugFlip(1);
            });

            CreateDebugButton("Breakout Level Flip OFF", () =>
            {
                BreakoutLevelCollection.Instance.SetDebugFlip(-1);
            });

            CreateDebugButton("Breakout Level Flip RANDOM", () =>
            {
                BreakoutLevelCollection.Instance.SetDebugFlip(0);
            });

            // Buckets are numbered 1 to Count for the buttons below, with 0 kept for the normal
            // bucket; for example, 3 buckets yield buttons for 0, 1, 2 and 3.
            int numberOfBuckets = BreakoutLevelCollection.Instance.NumberOfLevelsInBucket.Count;

            CreateDebugButton("Breakout Bucket: Normal", () =>
            {
                BreakoutLevelCollection.Instance.SetDebugBucket(0);
            });

            for (int i = 1; i <= numberOfBuckets; i++)
            {
                // Copy of the loop variable. A C# for loop shares one variable across all
                // iterations, so capturing i directly would make every button pass numberOfBuckets
                // + 1.
                int bucketNumber = i;
                CreateDebugButton("Breakout Bucket: " + bucketNumber, () =>
                { 
                    // Because of the byte cast, bucket numbers above 255 would wrap around.
                    BreakoutLevelCollection.Instance.SetDebugBucket((byte)bucketNumber);
                });
            }

            CreateDebugButton("Test ios loc_notif", () =>
            {
                NotificationManager.Instance.SendTestNotification();
            });

            CreateDebugButton("Test ios loc_notif clear", () =>
            {
                NotificationManager.Instance.TestCancelBadge();
            });

            CreateDebugButton("NEW Quests", QuestManager.Instance.ForceRefreshQuests);
        }

        private void CreateDebugButton(string text, UnityEngine.Events.UnityAction action)
        {
            // Clones the template under its own parent, so every action button lands in the same
            // layout container; the clone copies the template's active state, hence the explicit
            // SetActive(true).
            var button = UnityEngine.Object.Instantiate(debugMenuTemplateActionButton, debugMenuTemplateActionButton.transform.parent);
            button.gameObject.SetActive(true);
            button.Text.text = text;
            button.onClick.AddListener(action);
        }

        // Update is called once per frame
        void Update()
        {
            // Update can run again if the object is reactivated later, so the build check is
            // repeated every frame.
            if (!BuildInfo.IsDebugMenuEnabled())
            {
                return;
            }

            // Adding the interval, instead of resetting to it, keeps the average at two refreshes
            // per second even when a frame overshoots; for example, a cooldown of -0.03 becomes
            // 0.47.
            if (cooldown <= 0)
            {
                cooldown += UPDATE_COOLDOWN;
                UpdateFps();
            }

            cooldown -= Time.deltaTime;
        }

        private void UpdateFps()
        {
            // smoothDeltaTime is a smoothed frame time, so the label shows a steadied rate; 0.016
            // seconds gives 1 / 0.016 = 62.5, which is truncated to 62.
            fpsText.text = "FPS: " + (int)(1f / Time.smoothDeltaTime);
        }

        public void DisplayMessage(string message)
        {
            messageText.text = message;
        }

        public void HideLevelMessagePanel()
        {
            debugMessageLevel.SetActive(false);
        }

        public void DisplayLevelName(Level level)
        {
            debugMessageLevel.SetActive(true);

            // After the first call the label shows the previous and the new level as A ---> B; the
            // ball speed is read at call time.
            if (currentLevelNameString != null)
            {
                levelMessageText.text = currentLevelNameString + " ---> " + level.name + " /// ball speed: " + Ball.GlobalBallVelocity;
            }
            else
            {
                levelMessageText.text = level.name + " /// ball speed: " + Ball.GlobalBallVelocity;
            }

            currentLevelNameString = level.name;

        }

        public void OpenDebugMenu()
        {
            debugMenuPanel.SetActive(true);
        }

        public void CloseDebugMenu()
        {
            debugMenuPanel.SetActive(false);
        }

        /// <summary>
        /// Level ids are 1-based: index i maps to player level data i + 1 and to the asset
        /// Levels/LevelTree/Level-(i + 1). The colour scheme index is copied only when that asset
        /// loads; otherwise the stored value is kept. The game is saved once after the loop, and an
        /// open level tree is left for Home.
        /// </summary>
        public void UnlockAllLevels()
        {
            Player player = PlayerManager.Instance.CurrentPlayer;
            int numberOfLevels = LevelManager.Instance.NumberOfLevels;

            for (int i = 0; i < numberOfLevels; ++i)
            {
                LevelData levelData = player.GetLevelData(i + 1);
                levelData.locked = false;

                Level levelAsset = Resources.Load<Level>("Levels/LevelTree/Level-" + (i + 1));
                if (levelAsset != null)
                {
                    levelData.brickColorSchemeIndex = levelAsset.BrickColorSchemeIndex;
                }
            }

            GameManager.Instance.SaveGame();

            if (GameManager.Instance.CurrentGameStateEnum == GameStateEnum.LevelTree)
            {
                GameManager.Instance.SwitchGameState(GameStateEnum.Home);
            }
        }

        public void EnableDebugButton(bool enable)
        {
            debugMenuButton.SetActive(enable);
        }

        public void OnButtonRefillAllLives()
        {
            // Adds the full maximum energy in one call; the consume button below passes the same
            // amount negated.
            GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.EnergyController.AddEnergy(EnergyController.MaxEnergy);
        }

        public void OnButtonConsumeAllLives()
        {
            GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.EnergyController.AddEnergy(-EnergyController.MaxEnergy);
        }

        public void OnButtonAddCoins()
        {
            PlayerManager.Instance.CurrentPlayer.AddPrimaryCurrency(1000);
            GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.RefreshValues();

            // Also prints the Facebook logged-in and initialized flags to the message line, for
            // example True True.
            DisplayMessage(FB.IsLoggedIn + " " + FB.IsInitialized);
      
        }
        public void OnButtonAddGems()
        {
            PlayerManager.Instance.CurrentPlayer.AddSecondaryCurrency(1000);
            GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.RefreshValues();
        }

        public void OnButtonToggleMessageFPSPanel()
        {
            if(debugMessageFPSPanel.activeSelf)
            {
                debugMessageFPSPanel.SetActive(false);
            }
            else
            {
                debugMessageFPSPanel.SetActive(true);
            }

        }

        public void OnGameStateSwitch(GameStateEnum gameStateEnum)
        {
            // Both shortcut buttons drive the home level tree, so they are shown only in the Home
            // state.
            levelTreeLevelCycleButton.SetActive(gameStateEnum == GameStateEnum.Home);
            jumpToLastLevelButton.SetActive(gameStateEnum == GameStateEnum.Home);
        }

        public void OnButtonLevelTreeCycle()
        {
            if (!focusInitialized)
            {
                focusInitialized = true;
                // First press only: starts from the player's focused level id. customLevelFocus is
                // still 0 here, so the sum equals that id.
                customLevelFocus = PlayerManager.Instance.CurrentPlayer.FocusedLevelId + customLevelFocus;
            }

            // Steps 20 levels per press and wraps to 0 past the last level; for example, with 60
            // levels and focused level 37, the presses give 57, then 0, then 20.
            customLevelFocus += 20;

            if (customLevelFocus > LevelManager.Instance.NumberOfLevels)
            {
                customLevelFocus = 0;
            }

            ((HomeUiController)HomeGameState.Instance.UiController).LevelTreeController.FocusCurrentLevel(customLevelFocus);
        }

        public void JumpToLastLevel()
        {
            ((HomeUiController)HomeGameState.Instance.UiController).LevelTreeController.FocusCurrentLevel(LevelManager.Instance.NumberOfLevels - 1);
        }
    }   
}
