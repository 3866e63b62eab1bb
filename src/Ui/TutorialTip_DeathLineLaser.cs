/*
 * Pauses the match to point out the death line. Show freezes time and the time-attack goal, hides
 * the real line, places a highlighted copy at the line's screen spot in UI space, and sets
 * isTouchInteractingWithUi. RunOutro starts the character's exit animation and a timer that
 * OnUpdate counts down in unscaled time. When the timer runs out, Hide undoes these changes and
 * resumes the match through SpeedUp.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Match;
using Titan.Ui;
using Titan.Managers;
using Titan.GameStates;

namespace Titan.Ui
{
    public class TutorialTip_DeathLineLaser : TutorialTip
    {
        [SerializeField]
        GameObject deathLine;
        [SerializeField]
        GameObject deathLineHighlighted;
        [SerializeField]
        RectTransform infoPosition;
        [SerializeField]
        float outroDuration = 1f;

        const float INFO_POSITION_OFFSET = -320f;

        bool isShown;
        bool isOutroRunning;
        float outroDurationTimer;

        public bool IsShown
        {
            get
            {
                return isShown;
            }
        }

        protected override void Show()
        {
            LevelGoal_TimeAttack.SuspendUpdate = true;

            gameObject.SetActive(true);

            Vector2 vector = infoPosition.anchoredPosition;
            // The info panel is placed at a fixed anchored y of INFO_POSITION_OFFSET.
            vector.y = INFO_POSITION_OFFSET;
            infoPosition.anchoredPosition = vector;

            deathLineHighlighted.SetActive(true);
            vector = deathLineHighlighted.transform.position;

            MatchGameState matchGameState = MatchGameState.Instance;
            MatchLogicController matchLogicController = (MatchLogicController)MatchGameState.Instance.LogicController;

            // x carries the line's horizontal offset from the game camera over onto the UI camera.
            // y maps the highlighted copy's position to the screen through the game camera and
            // back through the UI camera, so the copy lines up with the game view.
            vector.x = deathLine.transform.localPosition.x - matchLogicController.GameCamera.transform.localPosition.x + matchGameState.UiController.UiCamera.transform.localPosition.x;
            vector.y = matchGameState.UiController.UiCamera.ScreenToWorldPoint(matchLogicController.GameCamera.WorldToScreenPoint(deathLineHighlighted.transform.position)).y;

            deathLineHighlighted.transform.position = vector;

            deathLine.SetActive(false);

            Time.timeScale = 0f;
            needsTimeScaleZero = true;

            matchLogicController.CameraShakeController.AllowCameraShake = false;

            isShown = true;

            MatchLogicController.isTouchInteractingWithUi = true;

            matchLogicController.PlayCharacterAnimation(MatchLogicController.CharacterControllerMatchAction.Tutorial_DeathLine);
        }

        public void RunOutro()
        {
            // Repeated calls while the outro is running are ignored, so the timer is not
            // restarted.
            if (!isOutroRunning)
            {
                ((MatchLogicController)MatchGameState.Instance.LogicController).TriggerCharacterAnimationOutro();

                outroDurationTimer = outroDuration;

                isOutroRunning = true;
            }
        }

        public override void Hide()
        {
            LevelGoal_TimeAttack.SuspendUpdate = false;

            gameObject.SetActive(false);

            deathLineHighlighted.SetActive(false);
            deathLine.SetActive(true);

            needsTimeScaleZero = false;

            MatchLogicController matchLogicController = (MatchLogicController)MatchGameState.Instance.LogicController;
            matchLogicController.SpeedUp();
            matchLogicController.CameraShakeController.AllowCameraShake = true;

            isShown = false;

            MatchLogicController.isTouchInteractingWithUi = false;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (isOutroRunning && outroDurationTimer > 0f)
            {
                // Unscaled time is needed because Time.timeScale stays 0 while the tip is shown.
                // isOutroRunning is cleared before Hide, so a later RunOutro can start again.
                outroDurationTimer -= Time.unscaledDeltaTime;
                if (outroDurationTimer <= 0f)
                {
                    isOutroRunning = false;
                    Hide();
                }
            }
        }
    }
}
