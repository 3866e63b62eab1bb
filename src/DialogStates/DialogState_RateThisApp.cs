/*
 * Decides when to ask the player for a store rating and handles the answer. A level win records
 * its level through SetVariables, and TryShow later opens the dialog only if no other dialog is
 * open and the saved rating settings allow it, then updates and saves those settings. Entering the
 * dialog clears the win flag and builds the description text. Both Rate and close close the dialog
 * and refresh the home level tree.
 */
using UnityEngine;
using static Titan.Utility;
using Titan.Ui;
using Titan.Managers;
using Titan.Localization;
using Titan.GameStates;
using Titan.Levels;
using UnityEngine.UI;

namespace Titan.DialogStates
{
    public class DialogState_RateThisApp : DialogState
    {
        [SerializeField]
        private UiButton btn_rate;
        [SerializeField]
        private UiButton btn_closeDialog;
        [SerializeField]
        private Text rateThisAppDescription;
        [SerializeField]
        private Color fiveStarTextColor = Color.white;

        /// <summary>
        /// Set by SetVariables and cleared only when the dialog is entered, so a win stays pending
        /// across TryShow calls that don't open the dialog.
        /// </summary>
        public static bool levelWon;

        const int START_LEVEL_CONDITION = 10;
        const int REPEAT_CONDITION = 10;
        const int MAX_SHOWN_CONDITION = 3;
        const int MAX_WAIT_CONDITION = 20;

        const string RATE_THIS_APP_DESCRIPTION = "RATE_APP_DESCRIPTION";

        /// <summary>
        /// Colours the text after each line break in the localized description with
        /// fiveStarTextColor: "A", a line break, then "B" becomes "A", the break,
        /// "&lt;color=#RRGGBBAA&gt;B&lt;/color&gt;". The StringBuilder is shared, so its Length is
        /// reset before use.
        /// </summary>
        string LocalizationParser_RateThisAppDescription()
        {
            string s = LocalizationManager.Get(RATE_THIS_APP_DESCRIPTION);
            StringBuilder.Length = 0;
            StringBuilder.Append(s);
            StringBuilder.Replace("\n", "\n<color=#" + ColorUtility.ToHtmlStringRGBA(fiveStarTextColor) + ">");
            StringBuilder.Append("</color>");
            return StringBuilder.ToString();
        }

        protected override void Awake()
        {
            base.Awake();
            btn_rate.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_RateThisApp.Rate);
            btn_closeDialog.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_RateThisApp.CloseDialog);
        }

        public override void OnEnterDialogState()
        {
            base.OnEnterDialogState();
            levelWon = false;
            rateThisAppDescription.text = LocalizationParser_RateThisAppDescription();
        }

        enum DialogAction_RateThisApp
        {
            Rate,
            CloseDialog
        }

        public override void HandleUiEvent(object data)
        {
            if (data is DialogAction_RateThisApp)
            {
                DialogAction_RateThisApp action = (DialogAction_RateThisApp)data;
                switch (action)
                {
                    case (DialogAction_RateThisApp.Rate):
                        {
                            AnalyticsManager.Instance.Log_pressed_rate_this_app();
                            // Marking the app as rated and saving before the store page opens
                            // stops TryShow from prompting again, even if the player never comes
                            // back to this screen.
                            GlobalSettings.Instance.AppWasRated = true;
                            GameManager.Instance.SaveGame();
                            Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.brickgame");
                            GameManager.Instance.CloseCurrentDialog();
                            ((HomeUiController)GameManager.Instance.CurrentGameState.UiController).LevelTreeController.RefreshActiveLevelTreeCapsules();
                            break;
                        }
                    case (DialogAction_RateThisApp.CloseDialog):
                        {
                            OnCloseDialog();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The refresh casts the current UI controller to HomeUiController, so this path expects
        /// the home screen to be active; on any other screen the cast throws.
        /// </summary>
        void OnCloseDialog()
        {
            GameManager.Instance.CloseCurrentDialog();
            ((HomeUiController)GameManager.Instance.CurrentGameState.UiController).LevelTreeController.RefreshActiveLevelTreeCapsules();
        }

        protected override void OnEscape()
        {
            OnCloseDialog();
        }

        static int levelId = 0;

        /// <summary>
        /// Takes the id of the won level; TryShow reads both statics.
        /// </summary>
        public static void SetVariables(int levelID)
        {
            levelWon = true;
            levelId = levelID;
        }

        public static void TryShow()
        {
            if (GameManager.Instance.CurrentDialogState == null)
            {
                // Levels below START_LEVEL_CONDITION (10) never trigger the prompt.
                if (levelWon && levelId >= START_LEVEL_CONDITION)
                {
                    GlobalSettings settings = GlobalSettings.Instance;

                    if (settings.AppWasRated == false)
                    {
                        // Needs at least 10 levels since the last prompt: if it last showed at
                        // level 12, level 22 is the first to pass, since 22 - 10 >= 12.
                        if ((levelId - START_LEVEL_CONDITION) >= settings.LastLevelIdWhenRateThisAppWasShown)
                        {
                            LevelData ld = PlayerManager.Instance.CurrentPlayer.GetLevelData(levelId);

                            // Shows after a level won with no replays before its first victory, or
                            // on any level from 20 up if the prompt has never been shown.
                            if (ld.Analytics_replaysUntilFirstVictory == 0 || (settings.NumberOfTimesRateThisAppWasShown == 0 && levelId >= MAX_WAIT_CONDITION))
                            {
                                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_RateThisApp);
                                settings.LastLevelIdWhenRateThisAppWasShown = levelId;
                                settings.NumberOfTimesRateThisAppWasShown++;

                                // After the third showing AppWasRated is set, which blocks every
                                // later prompt just as a real rating does.
                                if (settings.NumberOfTimesRateThisAppWasShown == MAX_SHOWN_CONDITION)
                                {
                                    settings.AppWasRated = true;
                                }
                                GameManager.Instance.SaveGame();
                            }
                        }
                    }
                }
            }
        }
    }
}
