/*
 * Slides a UI element horizontally along positionCurve from a base position, then deactivates the
 * element's GameObject when the curve reaches its end. Play only restarts the timer. The
 * RectTransform, base position and match logic controller are set up by Initialize, which only
 * Stop calls, so Stop has to run before Play and Update.
 */
using UnityEngine;
using Titan.Managers;
using Titan.GameStates;

namespace Titan.Ui
{
    public class GemCurrencyPositionAnimator : MonoBehaviour
    {
        [SerializeField]
        private float animationDuration = 1f;
        [SerializeField]
        private AnimationCurve positionCurve;
        [SerializeField]
        private float positionCurveMultiplier = 1f;

        private float normalizedTime;
        private bool isPlaying;
        private Vector3 basePosition;
        private RectTransform rectTransform;
        private bool isInitialized;
        private MatchLogicController matchLogicController;

        private void Initialize()
        {
            if (!isInitialized)
            {
                rectTransform = GetComponent<RectTransform>();
                // World position at first initialization. Stop returns the element here, and each
                // frame offsets x from it.
                basePosition = rectTransform.position;
                isInitialized = true;

                matchLogicController = (MatchLogicController)MatchGameState.Instance.LogicController;
            }
        }

        public void Stop()
        {
            Initialize();

            isPlaying = false;

            rectTransform.position = basePosition;
            normalizedTime = 0;
        }

        public void Play()
        {
            isPlaying = true;

            normalizedTime = 0f;
        }

        private void Update()
        {
            // Movement pauses while the match logic waits for the win currency-collect animation.
            // Time only advances on frames that move the element.
            if (isPlaying && !matchLogicController.WaitingForCurrencyCollectAnimationOnWin)
            {
                Vector3 position = rectTransform.position;
                position.x = basePosition.x + positionCurve.Evaluate(normalizedTime) * positionCurveMultiplier;
                rectTransform.position = position;

                // The object is hidden on the frame that draws the end value at time 1. After
                // that, time is clamped back to 1.
                if (normalizedTime == 1f)
                {
                    isPlaying = false;
                    gameObject.SetActive(false);
                }

                normalizedTime += Time.unscaledDeltaTime / animationDuration;
                if (normalizedTime > 1f)
                {
                    normalizedTime = 1f;
                }
            }
        }
    }
}
