/*
 * Drives the in-match HUD: a row of life icons tied to the current player's life count, a pause
 * button that opens the match-exit confirmation dialog, and the currency container. The base
 * class's Awake registers this controller with the match state. The state then calls
 * OnEnterGameState, which hides the match currency view, resets match currency, shows the
 * breakout-round panel only in breakout mode and sets the round to 1. OnExitGameState makes the
 * view visible again, credits the coins and gems earned through the current state's currency
 * container, and zeros the tracker's counts. ResetLifeBar sets the life count that
 * ReduceLifeCounter later decrements.
 */
using Titan.Managers;
using Titan.Match;
using Titan.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace Titan.GameStates
{
    public class MatchUiController : UiController
    {
        /// <summary>
        /// Value bound to the pause button in Start; HandleUiEvent receives it back as the event
        /// data.
        /// </summary>
        public enum MatchUiAction
        {
            Pause
        }

        [SerializeField]
        private Canvas canvas;

        [SerializeField]
        private Sprite lifeOnSprite;

        [SerializeField]
        private Image[] lifeArray;

        [SerializeField]
        private UiButton pauseButton;

        [SerializeField]
        private RectTransform breakoutRoundPanel;

        public Canvas Canvas { get { return canvas; } }
        public Image[] LifeArray { get { return lifeArray; } }

        /// <summary>
        /// Starting lives equal the number of life icons. With 3 images the player gets 3 lives,
        /// and every icon is reset to the lit sprite in white.
        /// </summary>
        public void ResetLifeBar()
        {
            // calculate starting lives
            PlayerManager.Instance.CurrentPlayer.CurrentLife = lifeArray.Length;
            for (int i = 0; i < lifeArray.Length; i++)
            {
                lifeArray[i].sprite = lifeOnSprite;
                lifeArray[i].color = Color.white;
            }
        }

        /// <summary>
        /// Decrements the player's life and grays the icon at the new count. With 3 lives, the
        /// first loss grays index 2 and the second grays index 1. Returns true while lives remain;
        /// when the count reaches 0 it returns false and grays nothing.
        /// </summary>
        public bool ReduceLifeCounter()
        {
            PlayerManager.Instance.CurrentPlayer.CurrentLife--;
            int currentLife = PlayerManager.Instance.CurrentPlayer.CurrentLife;
            if (currentLife > 0)
            {
                lifeArray[currentLife].color = Color.gray;
                return true;
            }
            return false;
        }

        void Start()
        {
            pauseButton.BindEvent(UiButtonEventType.OnPointerClick, MatchUiAction.Pause);
        }

        public override void HandleUiEvent(object data)
        {
            // The base handler passes every event to the currency container first; only
            // MatchUiAction values are then handled here.
            base.HandleUiEvent(data);

            if (data is MatchUiAction)
            {
                MatchUiAction uiAction = (MatchUiAction)data;

                switch (uiAction)
                {
                    case MatchUiAction.Pause:
                        GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_ConfirmMatchExit);
                        break;
                }
            }
        }

        protected override void RegisterToGameState()
        {
            MatchGameState.Instance.RegisterUiController(this);
        }

        /// <summary>
        /// Converts the secondary currency icon's position from world to screen through the UI
        /// camera, then from screen to world through the gameplay camera. The result is a world
        /// point in the gameplay camera's space at the icon's on-screen spot.
        /// </summary>
        public Vector3 GetSecondaryCurrencyImagePosition()
        {
            Transform imageTransform = currencyContainerController.GetSecondaryCurrencyImageTransform();
            Vector3 screenPos = UiCamera.WorldToScreenPoint(imageTransform.position);
            screenPos = MatchGameState.Instance.LogicController.GameCamera.ScreenToWorldPoint(screenPos);

            return screenPos;
        }

        public override void OnEnterGameState()
        {
            base.OnEnterGameState();
            currencyContainerController.SetVisibility_Match(false);
            currencyContainerController.ResetCurrencyForMatch();
            // The breakout-round panel is shown only in breakout mode, but the round counter is
            // reset to 1 on every entry either way.
            breakoutRoundPanel.gameObject.SetActive(LevelManager.Instance.IsBreakoutMode);
            ((MatchLogicController)MatchGameState.Instance.LogicController).SetBreakoutRound(1);
        }

        public override void OnExitGameState()
        {
            base.OnExitGameState();
            currencyContainerController.SetVisibility_Match(true);
            // Currency is credited through whichever UI controller belongs to GameManager's
            // current state. The tracker's coin and gem counts are zeroed afterwards, so the next
            // match counts from zero.
            GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.AddUnsavedPrimaryCurrencyOnMatchEnd();
            GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.AddUnsavedSecondaryCurrencyOnMatchEnd();
            LevelManager.Instance.MatchStatTracker.coinsCollected = 0;
            LevelManager.Instance.MatchStatTracker.gemsCollected = 0;
        }
    }
}
