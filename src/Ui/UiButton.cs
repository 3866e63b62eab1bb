/*
 * Extends the standard button with press sounds, an optional scale animation and per-event
 * payloads forwarded to GameManager.FireUiEvent. Each pointer handler calls the base handler, then
 * ExecuteEvent, and then updates the buttonPressed, pointerEntered and pointerExited flags. The
 * scale logic here and the subclasses read those flags to tell whether a press is starting,
 * resuming or ending. BindEvent stores payloads in an array indexed by UiButtonEventType.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Titan.Audio;
using Titan.GameStates;
using Titan.Managers;
using Titan.Tweeners;

namespace Titan.Ui
{
    public class UiButton : Button
    {
        [SerializeField] protected Text text;

        [SerializeField] protected bool ignoreButtonDownAO;
        [SerializeField] protected AudioObject buttonDownAO;
        [SerializeField] protected AudioObject buttonClickAO;


        [Header("Scale on Press")]
        [SerializeField] private ButtonPressScaleAnimator buttonPressAnimator;


        private bool canScaleOnPress = false;


        /////VARIABLES
        private bool scaleAnimatorEnabled;

        protected bool buttonPressed = false;
        protected bool pointerExited = false;
        protected bool pointerEntered = false;

        /// <summary>
        /// One slot per UiButtonEventType, created lazily by BindEvent. While it is null,
        /// ExecuteEvent does nothing at all, not even play sounds.
        /// </summary>
        object[] eventTypeData;


        /////PROPERTIES
        public Text Text { get => text; set => text = value; }

        public bool IgnoreButtonDownAO { get => ignoreButtonDownAO; set => ignoreButtonDownAO = value; }
        public AudioObject ButtonDownAO { get => buttonDownAO; set => buttonDownAO = value; }
        public AudioObject ButtonClickAO { get => buttonClickAO; set => buttonClickAO = value; }

        public bool ScaleAnimatorEnabled { get => scaleAnimatorEnabled; set => scaleAnimatorEnabled = value; }

        public ButtonPressScaleAnimator ButtonPressAnimator => buttonPressAnimator;




        /////UNITY
        protected override void OnEnable() {
            // canScaleOnPress is refreshed on every enable, and scaling is switched on whenever an
            // animator is assigned, overriding any earlier ScaleAnimatorEnabled = false.
            base.OnEnable();

            //CHECK IF SCALE ON PRESS CAN HAPPEN
            canScaleOnPress = buttonPressAnimator != null;

            //ENABLE BY DEFAULT
            scaleAnimatorEnabled = canScaleOnPress;
        }






        /////METHODS
        void ExecuteEvent(UiButtonEventType uiButtonEventType) {
            // Skipped when nothing is bound or the button is not interactable. Pointer down plays
            // buttonDownAO, or the global low sound when none is set, unless ignoreButtonDownAO is
            // on. A click plays buttonClickAO or the global high sound, and other event types are
            // silent.
            if (eventTypeData != null && interactable) {

                //PLAY AUDIO
                if (uiButtonEventType == UiButtonEventType.OnPointerDown) {
                    if (!ignoreButtonDownAO) {
                        if (buttonDownAO != null) {
                            buttonDownAO.Play();
                        }
                        else {
                            AudioManager.Instance.globalAudioObjects.buttonSound_Low.Play();
                        }
                    }
                }else if (uiButtonEventType == UiButtonEventType.OnPointerClick) {
                    if (buttonClickAO != null) {
                        buttonClickAO.Play();
                    }
                    else {
                        AudioManager.Instance.globalAudioObjects.buttonSound_High.Play();
                    }
                }

                //FIRE UiEvent IF THERE IS ANY DATA
                object uiEvent = eventTypeData[(int)uiButtonEventType];
                if (uiEvent != null) {
                    GameManager.Instance.FireUiEvent(uiEvent);
                }
            }
        }

        public void BindEvent(UiButtonEventType uiButtonEventType, object data) {
            if (eventTypeData == null) {
                // Sized to the number of enum names and indexed by the enum's integer value, so
                // every UiButtonEventType must map to 0..count-1. Rebinding a type overwrites its
                // payload, and binding null clears it.
                eventTypeData = new object[Enum.GetNames(typeof(UiButtonEventType)).Length];
            }

            eventTypeData[(int)uiButtonEventType] = data;
        }
        /// <summary>
        /// Shorthand that binds the payload to OnPointerClick.
        /// </summary>
        public void BindEvent (object data) {
            UiButtonEventType uiButtonEventType = UiButtonEventType.OnPointerClick;

            if (eventTypeData == null) {
                eventTypeData = new object[Enum.GetNames(typeof(UiButtonEventType)).Length];
            }

            eventTypeData[(int)uiButtonEventType] = data;
        }



        /////EVENT HANDLERS
        public override void OnPointerClick(PointerEventData eventData) {
            base.OnPointerClick(eventData);
            MatchLogicController.isTouchInteractingWithUi = true;
            ExecuteEvent(UiButtonEventType.OnPointerClick);
        }

        public override void OnPointerEnter(PointerEventData eventData) {
            base.OnPointerEnter(eventData);
            ExecuteEvent(UiButtonEventType.OnPointerEnter);

            // Re-entering while still held shrinks the button again, undoing the scale-up done on
            // exit.
            if (interactable && buttonPressed && canScaleOnPress && scaleAnimatorEnabled) {
                buttonPressAnimator.ScaleOnPointerDown();
            }

            pointerExited = false;
            pointerEntered = true;
        }

        public override void OnPointerExit(PointerEventData eventData) {
            base.OnPointerExit(eventData);
            ExecuteEvent(UiButtonEventType.OnPointerExit);

            // Dragging out while held restores the scale, and pointerExited tells OnPointerUp that
            // the release needs no second scale-up.
            if (interactable && buttonPressed && canScaleOnPress && scaleAnimatorEnabled) {
                buttonPressAnimator.ScaleOnPointerUp();
            }

            pointerExited = true;
            pointerEntered = false;
        }

        public override void OnPointerDown(PointerEventData eventData) {
            base.OnPointerDown(eventData);
            MatchLogicController.isTouchInteractingWithUi = true;
            ExecuteEvent(UiButtonEventType.OnPointerDown);

            // The !buttonPressed check stops a repeated down event from scaling twice.
            if (interactable && !buttonPressed && canScaleOnPress && scaleAnimatorEnabled) {
                buttonPressAnimator.ScaleOnPointerDown();
            }

            buttonPressed = true;
        }

        public override void OnPointerUp(PointerEventData eventData) {
            base.OnPointerUp(eventData);
            MatchLogicController.isTouchInteractingWithUi = true;
            ExecuteEvent(UiButtonEventType.OnPointerUp);

            // Skipped after an exit, since OnPointerExit already scaled back up. Both flags are
            // then cleared so the next press starts fresh. Example: down, exit, up gives one
            // scale-down and one scale-up.
            if (interactable && buttonPressed && !pointerExited && canScaleOnPress && scaleAnimatorEnabled) {
                buttonPressAnimator.ScaleOnPointerUp();
            }

            pointerExited = false;
            buttonPressed = false;
        }
    }
}
