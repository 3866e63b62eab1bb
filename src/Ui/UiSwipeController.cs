/*
 * Turns the first touch into drag and swipe measurements and fires the assigned UnityEvents. Each
 * UpdateInput call samples the touch, records start and end positions, and hands off to
 * HandleEvents. HandleEvents converts screen positions to world space through uiCamera, stores the
 * results behind SwipeDistance, DragVector and SwipeHorizontalDistanceModuloCount, and then
 * invokes the matching events.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Titan.Ui
{
    public class UiSwipeController : MonoBehaviour
    {
        [SerializeField] private Camera uiCamera;
        [SerializeField] private RectTransform swipeDetectionArea;
        [SerializeField] private UnityEvent onSwipeEnd;
        [SerializeField] private UnityEvent onSwipeEndHorizontal;
        [SerializeField] private UnityEvent onSwipeEndVertical;
        [SerializeField] private UnityEvent onSwipeHorizontalDistanceModulo;
        [SerializeField] private UnityEvent onDrag;
        [SerializeField] private UnityEvent onDragEnd;
        [SerializeField] private float swipeMinDistance = 0.05f;


        bool isInputPosStarted;
        bool isInputPosEnded;
        bool isInputActive;
        Vector2 inputPos;
        Vector2 inputPosStart;
        Vector2 inputPosEnd;
        Vector2 swipeDistance;

        /// <summary>
        /// Start point for the stepped horizontal swipe. Its x moves up to the current touch each
        /// time a step fires, while its y keeps the touch-start value.
        /// </summary>
        Vector2 inputPosStartModulo;
        Vector2 dragVector;
        bool hasEndEvents;

        int swipeHorizontalDistanceModuloCount;



        public Vector2 SwipeDistance => swipeDistance;

        public Vector2 DragVector => dragVector;

        public int SwipeHorizontalDistanceModuloCount => swipeHorizontalDistanceModuloCount;





        private void Awake() {
            // Checked once here, so HandleEvents can skip the end-of-swipe block when no end event
            // is assigned.
            hasEndEvents = onSwipeEnd != null || onSwipeEndHorizontal != null || onSwipeEndVertical != null;
        }

        public void UpdateInput() {
            //RESET VALUES
            isInputPosStarted = false;
            isInputPosEnded = false;

            // While inactive in the hierarchy, only the swipe distance is cleared and the other
            // stored positions remain.
            if(!gameObject.activeInHierarchy) {
                swipeDistance = Vector2.zero;
                return;
            }

            //RETRIEVE POS IF TOUCHES
            isInputActive = Input.touchCount > 0;
            if (isInputActive) {

                //GET POS ONLY IF POS INSIDE GIVEN RECT
                Touch touch = Input.GetTouch(0);
                // After the touch begins, a position outside swipeDetectionArea leaves inputPos at
                // its last value, so dragging beyond the area freezes the measured point instead
                // of ending the gesture.
                bool isPosInside = RectTransformUtility.RectangleContainsScreenPoint(swipeDetectionArea, touch.position, uiCamera);
                if (isPosInside || touch.phase == TouchPhase.Began) {
                    inputPos = touch.position;
                }

                //CHECK IF CURRENT TOUCH STARTED AND ENDED
                isInputPosStarted = touch.phase == TouchPhase.Began;
                isInputPosEnded = touch.phase == TouchPhase.Ended;
            }

            // A new touch puts start, end and modulo start on the same point, so every distance
            // begins at zero.
            if (isInputPosStarted) {
                inputPosStart = inputPos;
                inputPosEnd = inputPos;
                inputPosStartModulo = inputPos;
            }
            if (isInputPosEnded) {
                inputPosEnd = inputPos;
            }

            HandleEvents();
        }




        void HandleEvents () {
            if (isInputActive) {
                dragVector = uiCamera.ScreenToWorldPoint(inputPos) - uiCamera.ScreenToWorldPoint(inputPosStart);
                if (onDrag != null) {
                    onDrag.Invoke();
                }
            }

            if (isInputActive && onSwipeHorizontalDistanceModulo != null) {
                swipeDistance = uiCamera.ScreenToWorldPoint(inputPos) - uiCamera.ScreenToWorldPoint(inputPosStartModulo);
                // Example: with swipeMinDistance 0.05 and swipeDistance.x of -0.17, the count is
                // 3, the modulo start jumps to the current x, and the event fires. Below 0.05
                // either way, nothing fires and the distance keeps growing.
                if (swipeDistance.x >= swipeMinDistance || swipeDistance.x <= -swipeMinDistance) {
                    swipeHorizontalDistanceModuloCount = (int)Mathf.Abs(swipeDistance.x / swipeMinDistance);
                    inputPosStartModulo.x = inputPos.x;
                    onSwipeHorizontalDistanceModulo.Invoke();
                }
            }

            if (isInputPosEnded && onDragEnd != null) {
                onDragEnd.Invoke();
            }

            //HANDLE END EVENTS
            if (hasEndEvents && isInputPosEnded) {
                // Measured from touch start to the last recorded point. onSwipeEnd tests its
                // length, while the other two test x and y separately, so one swipe can fire
                // several of them.
                swipeDistance = uiCamera.ScreenToWorldPoint(inputPosEnd) - uiCamera.ScreenToWorldPoint(inputPosStart);

                if (onSwipeEnd != null) {
                    float dist = swipeDistance.magnitude;
                    if (dist >= swipeMinDistance || dist <= -swipeMinDistance) {
                        onSwipeEnd.Invoke();
                    }
                }

                if (onSwipeEndHorizontal != null) {
                    if (swipeDistance.x >= swipeMinDistance || swipeDistance.x <= -swipeMinDistance) {
                        onSwipeEndHorizontal.Invoke();
                    }
                }

                if (onSwipeEndVertical != null) {
                    if (swipeDistance.y >= swipeMinDistance || swipeDistance.y <= -swipeMinDistance) {
                        onSwipeEndVertical.Invoke();
                    }
                }
            }
        }
    }
}
