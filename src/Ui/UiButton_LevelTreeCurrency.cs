/*
 * Shows a pressed-state plus image while the button is held with the pointer over it, and hides it
 * otherwise. Each handler toggles the image before calling the base handler, so buttonPressed and
 * pointerExited still hold the state from before the event. Enabling always starts with the image
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Titan.Ui
{
    public class UiButton_LevelTreeCurrency : UiButton
    {
        [SerializeField] private Image plusButtonPressed = null;


        /////UNITY
        protected override void OnEnable() {
            base.OnEnable();
            plusButtonPressed.gameObject.SetActive(false);
        }



        /////EVENT HANDLERS
        public override void OnPointerDown(PointerEventData eventData) {
            if (interactable && !buttonPressed) {
                plusButtonPressed.gameObject.SetActive(true);
            }
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData) {
            if (interactable && buttonPressed && !pointerExited) {
                // Skipped after an exit, since OnPointerExit has already hidden the image.
                plusButtonPressed.gameObject.SetActive(false);
            }
            base.OnPointerUp(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData) {
            if (interactable && buttonPressed) {
                plusButtonPressed.gameObject.SetActive(false);
            }
            base.OnPointerExit(eventData);
        }

        public override void OnPointerEnter(PointerEventData eventData) {
            if (interactable && buttonPressed) {
                plusButtonPressed.gameObject.SetActive(true);
            }
            base.OnPointerEnter(eventData);
        }
    }
}
