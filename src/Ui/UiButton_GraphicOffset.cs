/*
 * Moves a set of child graphics by a fixed offset while the button is held, and can pin them in
 * that pressed position from code. Each handler applies or restores the offset before calling the
 * base handler, so buttonPressed and pointerExited still describe the state from before the event.
 * The holdPressedState flag blocks both offset methods while the graphics are pinned.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Titan.Audio;
using Titan.GameStates;
using Titan.Tweeners;

namespace Titan.Ui
{
    public class UiButton_GraphicOffset : UiButton
    {
        [SerializeField] private RectTransform[] buttonUiGraphics;
        [SerializeField] private Vector3 offsetOnPointerDown = new Vector3(0, -5, 0);

        /// <summary>
        /// Local positions captured at the moment of pressing, one per graphic, used to put each
        /// one back exactly.
        /// </summary>
        Vector3[] offsets;
        bool holdPressedState = false;


        /////METHODS
        public void HoldPressedState() {
            // Offsets only if not already shown pressed by a touch. The flag is set afterwards
            // because the offset methods refuse to run while it is set.
            if(!buttonPressed && !holdPressedState) {
                OffsetGraphicsOnPointerDown();
            }
            holdPressedState = true;
        }

        public void ReleasePressedState() {
            if (holdPressedState) {
                holdPressedState = false;
                OffsetGraphicsOnPointerUp();
            }
        }


        /////UNITY
        protected override void OnEnable() {
            base.OnEnable();

            // Allocated once, on the first enable with graphics assigned. With no graphics array,
            // the offset methods do nothing.
            if (offsets == null && buttonUiGraphics != null) {
                offsets = new Vector3[buttonUiGraphics.Length];
            }
        }

        protected override void OnDisable() {
            base.OnDisable();

            // Restores the graphics if the button is disabled mid-press with the pointer inside,
            // and clears buttonPressed so the next enable starts unpressed.
            if (buttonPressed && !pointerExited) {
                OffsetGraphicsOnPointerUp();
                buttonPressed = false;
            }
        }



        /// <summary>
        /// Example: a graphic at (10, 20, 0) with the default offset (0, -5, 0) is saved as (10,
        /// 20, 0) and moved to (10, 15, 0). Null entries are skipped.
        /// </summary>
        private void OffsetGraphicsOnPointerDown () {
            if (offsets != null && !holdPressedState) {
                for (int i = 0; i < buttonUiGraphics.Length; i++) {
                    RectTransform rectTransform = buttonUiGraphics[i];

                    if (rectTransform != null) {
                        offsets[i] = rectTransform.localPosition;
                        rectTransform.localPosition += offsetOnPointerDown;
                    }
                }
            }
        }


        private void OffsetGraphicsOnPointerUp () {
            if (offsets != null && !holdPressedState) {
                for (int i = 0; i < buttonUiGraphics.Length; i++) {
                    RectTransform rectTransform = buttonUiGraphics[i];

                    if (rectTransform != null) {
                        rectTransform.localPosition = offsets[i];
                    }
                }
            }
        }



        /////EVENT HANDLERS
        public override void OnPointerDown(PointerEventData eventData) {
            if (interactable && !buttonPressed) {
                OffsetGraphicsOnPointerDown();
            }
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData) {
            if (interactable && buttonPressed && !pointerExited) {
                OffsetGraphicsOnPointerUp();
            }
            base.OnPointerUp(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData) {
            if (interactable && buttonPressed) {
                OffsetGraphicsOnPointerUp();
            }
            base.OnPointerExit(eventData);
        }

        public override void OnPointerEnter(PointerEventData eventData) {
            if (interactable && buttonPressed) {
                OffsetGraphicsOnPointerDown();
            }
            base.OnPointerEnter(eventData);
        }
    }
}
