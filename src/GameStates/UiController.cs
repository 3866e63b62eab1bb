/*
 * Base class for per-state UI controllers. It holds the UI camera and an optional currency
 * container, binds the container's buttons in Awake, and then has each subclass register itself
 * with its own game state. The game state calls OnEnterGameState, UpdateGameState and
 * OnExitGameState; the enter hook refreshes the displayed currency values.
 */
using Titan.Ui;
using UnityEngine;

namespace Titan.GameStates
{
    public abstract class UiController : MonoBehaviour
    {
        [SerializeField]
        private Camera uiCamera;

        [SerializeField]
        protected CurrencyContainerController currencyContainerController;

        public Camera UiCamera { get { return uiCamera; } }
        public CurrencyContainerController CurrencyContainerController { get { return currencyContainerController; } }

        // Use this for initialization
        protected virtual void Awake()
        {
            // Forces the UI camera's local x to 10 on every Awake, keeping its y and z.
            Vector3 localPosition = uiCamera.transform.localPosition;
            localPosition.x = 10f;
            uiCamera.transform.localPosition = localPosition;

            // The container may be unassigned here and in RefreshCurrencyValues; HandleUiEvent
            // calls it without this check.
            if (currencyContainerController != null)
            {
                currencyContainerController.BindButtonsToActions();
            }

            // Runs after the container's buttons are bound, and is implemented by each subclass
            // against its own game state singleton.
            RegisterToGameState();
        }

        protected abstract void RegisterToGameState();

        public virtual void HandleUiEvent(object data)
        {
            currencyContainerController.HandleUiAction(data);
        }

        public virtual void OnEnterGameState()
        {
            RefreshCurrencyValues();
        }

        public virtual void UpdateGameState()
        {
        }

        public virtual void OnExitGameState()
        {
        }

        public void RefreshCurrencyValues()
        {
            if (currencyContainerController != null)
            {
                currencyContainerController.RefreshValues();
            }
        }
    }
}
