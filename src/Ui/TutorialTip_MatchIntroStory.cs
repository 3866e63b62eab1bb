/*
 * Runs the first-match story intro as a paused, multi-step overlay and then hands over to the
 * pad-controls tip. TryShow prepares the state, hides the pad-controls tip and builds an inactive
 * copy of the brick pool under the UI camera. OnUpdate waits five updates, reveals part one and
 * starts its typewriter after an unscaled delay. Each OnEscape call moves one step along
 * tutorialPartId: 1 to 2, 2 to 3, then the outro. When the outro timer runs out,
 * ContinueToPadControls calls Hide, which restores time scale and shows the pad-controls tip.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Managers;
using Titan.Localization;
using Titan.Misc;
using Titan.Audio;
using Titan.Match;
using Titan.GameStates;

namespace Titan.Ui
{
    public class TutorialTip_MatchIntroStory : TutorialTip
    {
        /// <summary>
        /// Shared by every instance: set to true in TryShow when it succeeds and to false in Hide,
        /// and read from outside through IsTutorialInProgress.
        /// </summary>
        static bool isTutorialInProgress = false;
        public static bool IsTutorialInProgress { get { return isTutorialInProgress; } }

        [SerializeField] Animator characterAnimator;
        [SerializeField] GameObject loadingScreenImage;

        [Header("A: Initial Text")]
        [SerializeField] GameObject part1;
        [SerializeField] float part1_typewriter_delay = 0.5f;

        [Header("B: Center Text")]
        [SerializeField] GameObject part2;
        [SerializeField] float part3_outroDuration = 0.5f;

        [Header("C: Bottom Text")]
        [SerializeField] GameObject part3;

        [Header("Text Related Additions")]
        [SerializeField] Text part1_text;
        [SerializeField] Text part2_text;
        [SerializeField] Text part3_text;
        [SerializeField] RectTransform part3_textField;
        [SerializeField] TextTypewriterEffect typewriter1;
        [SerializeField] TextTypewriterEffect typewriter2;
        [SerializeField] TextTypewriterEffect typewriter3;


        TutorialTip_PadControls tutorialTip_padControls;
        GameObject brickPoolForTutorial;


        /// <summary>
        /// Current step: 1 after TryShow, 2 and 3 after the Continue methods, and 4 once the intro
        /// has finished. OnEscape only acts on 1 to 3.
        /// </summary>
        int tutorialPartId;
        /// <summary>
        /// Counts down in unscaled seconds, because Show sets Time.timeScale to 0 and scaled time
        /// would never advance.
        /// </summary>
        float part1_typewriter_delay_timer;
        /// <summary>
        /// True from TryShow until OnUpdate has run five times. While it is set, neither timer
        /// advances.
        /// </summary>
        bool startingFrameDelay;
        int startingFrameCounter;
        /// <summary>
        /// Keeps RunOutro from restarting the outro animation or destroying the pool copy a second
        /// time.
        /// </summary>
        bool isOutroInProgress;
        float outroTimer;

        bool adjustToNarrowerAspectRatio;
        /// <summary>
        /// Grows the loading image to 2220 by 2220 and sets the flag that
        /// CreateBrickPoolForTutorial reads. The pool is only resized if this is called before
        /// TryShow, because the pool is built there.
        /// </summary>
        public void AdjustToNarrowerAspectRatios ()
        {
            loadingScreenImage.GetComponent<RectTransform>().sizeDelta = Vector2.one * 2220;
            adjustToNarrowerAspectRatio = true;
        }

        /// <summary>
        /// Undoes the zero scale set in TryShow so part one's text becomes visible just as the
        /// typewriter starts on its current text.
        /// </summary>
        public void TypeText_Part1 ()
        {
            var tmp_rect = part1_text.rectTransform;
            tmp_rect.localScale = Vector3.one;
            string tmp_text = part1_text.text;
            typewriter1.StartAnimating(tmp_text);
        }

        public void TypeText_Part2 ()
        {
            string tmp_text = part2_text.text;
            typewriter2.StartAnimating(tmp_text);
        }

        public void TypeText_Part3 ()
        {
            string tmp_text = part3_text.text;
            typewriter3.StartAnimating(tmp_text);
        }


        /// <summary>
        /// Arms the intro only if the base TryShow succeeds; on failure nothing here changes and
        /// false is returned. The passed tip is stored because Hide later reactivates it and calls
        /// its TryShow.
        /// </summary>
        public bool TryShow (TutorialTip_PadControls tutorialTip_padControls)
        {
            bool isSuccess = base.TryShow();

            if (isSuccess)
            {
                startingFrameCounter = 0;
                startingFrameDelay = true;

                this.tutorialTip_padControls = tutorialTip_padControls;
                tutorialTip_padControls.gameObject.SetActive(false);

                loadingScreenImage.gameObject.SetActive(true);

                tutorialPartId = 1;


                isTutorialInProgress = true;

                var tmp_rect = part1_text.rectTransform;
                // Part one's text is shrunk to zero until TypeText_Part1 restores its scale, so it
                // stays hidden through the starting delay.
                tmp_rect.localScale = Vector3.zero;


                part1_typewriter_delay_timer = part1_typewriter_delay;


                // The pool copy is built now but left inactive until ContinueToPart3 reveals it.
                CreateBrickPoolForTutorial();


                MatchLogicController.isTouchInteractingWithUi = true;
            }

            return isSuccess;
        }

        /// <summary>
        /// Once level 1 is completed, the seen count is raised to maxSeenCount and the game is
        /// saved so the change persists.
        /// </summary>
        protected override void CheckTutorialConditions ()
        {
            if (PlayerManager.Instance.CurrentPlayer.GetLevelData(1).levelCompleted)
            {
                seenCount = maxSeenCount;

                SetSerializedData();
                GameManager.Instance.SaveGame();
            }
        }

        protected override void Show ()
        {
            gameObject.SetActive(true);

            // Freezes scaled time, which is why the intro's timers use unscaled delta time.
            Time.timeScale = 0;
            TutorialTip.needsTimeScaleZero = true;
        }


        public override void Hide ()
        {
            // Returns the animator to the start of Idle before the overlay is deactivated. Hide
            // then clears the UI-touch and pause flags, sets Time.timeScale to 1, and reactivates
            // and shows the pad-controls tip. That tip is only stored by a successful TryShow, so
            // calling Hide before one leaves the reference null.
            characterAnimator.Play("Idle", 0, 0);
            MatchLogicController.isTouchInteractingWithUi = false;

            gameObject.SetActive(false);

            TutorialTip.needsTimeScaleZero = false;

            isTutorialInProgress = false;

            MatchLogicController tmp_logicController = (MatchLogicController)MatchGameState.Instance.LogicController;

            Time.timeScale = 1;


            tutorialTip_padControls.gameObject.SetActive(true);
            tutorialTip_padControls.TryShow();
        }


        public void ContinueToPart2 ()
        {
            part1.SetActive(false);
            part2.SetActive(true);

            tutorialPartId = 2;

            TypeText_Part2();
        }

        public void ContinueToPart3 ()
        {
            part2.SetActive(false);
            part3.SetActive(true);

            // Resets the text field's vertical anchored position to 0 before part three types,
            // leaving x unchanged.
            Vector2 tmp_anchoredPos = part3_textField.anchoredPosition;
            tmp_anchoredPos.y = 0;
            part3_textField.anchoredPosition = tmp_anchoredPos;



            tutorialPartId = 3;

            // Reveals the UI-layer brick pool copy that TryShow built.
            brickPoolForTutorial.SetActive(true);

            TypeText_Part3();
        }


        /// <summary>
        /// Only the first call acts: it destroys the pool copy and starts the outro animation.
        /// OnUpdate then counts part3_outroDuration down and calls ContinueToPadControls.
        /// </summary>
        public void RunOutro ()
        {
            if (!isOutroInProgress)
            {
                DestroyBrickPoolForTutorial();

                isOutroInProgress = true;
                outroTimer = part3_outroDuration;


                characterAnimator.Play("Part3_Outro", 0, 0);
            }
        }


        public void ContinueToPadControls ()
        {
            part3.SetActive(false);

            loadingScreenImage.gameObject.SetActive(false);

            tutorialPartId = 4;

            Hide();
        }

        /// <summary>
        /// Clones the BrickPool singleton's object under the UI camera, keeps it inactive and
        /// zeroes its local x. Each direct child must carry a SpriteRenderer, which is moved to the
        /// UI layer and the SidePanels sorting layer at order 0 so it draws with the overlay. On
        /// narrow screens the copy is scaled to 0.855 and placed at local y 0.725.
        /// </summary>
        void CreateBrickPoolForTutorial ()
        {
            Camera tmp_cam = MatchGameState.Instance.UiController.UiCamera;
            brickPoolForTutorial = Instantiate(BrickPool.Instance.gameObject, tmp_cam.transform);
            brickPoolForTutorial.SetActive(false);

            Transform tmp_t = brickPoolForTutorial.transform;

            Vector3 tmp_pos = tmp_t.localPosition;
            tmp_pos.x = 0.0f;
            tmp_t.localPosition = tmp_pos;

            int tmp_layer = LayerMask.NameToLayer("UI");
            int tmp_sortingLayer = SortingLayer.NameToID("SidePanels");
            int count = tmp_t.childCount;
            for (int i = 0; i < count; i++)
            {
                SpriteRenderer tmp_spriteRenderer = tmp_t.GetChild(i).GetComponent<SpriteRenderer>();
                tmp_spriteRenderer.gameObject.layer = tmp_layer;
                tmp_spriteRenderer.sortingLayerID = tmp_sortingLayer;
                tmp_spriteRenderer.sortingOrder = 0;
            }

            if (adjustToNarrowerAspectRatio)
            {
                tmp_t.localScale = Vector3.one * 0.855f;

                tmp_pos = tmp_t.localPosition;
                tmp_pos.y = 0.725f;
                tmp_t.localPosition = tmp_pos;
            }
        }

        void DestroyBrickPoolForTutorial ()
        {
            Destroy(brickPoolForTutorial);
        }


        protected override void OnUpdate ()
        {
            // The timers only run once the starting delay has ended.
            if (!startingFrameDelay)
            {
                if (part1_typewriter_delay_timer > 0)
                {
                    part1_typewriter_delay_timer -= Time.unscaledDeltaTime;

                    // Fires only once: after it, the timer is at or below zero, so the outer check
                    // fails from then on. If the delay is set to 0 or less, this call is never
                    // reached.
                    if (part1_typewriter_delay_timer <= 0)
                    {
                        TypeText_Part1();
                    }
                }

                if (isOutroInProgress)
                {
                    if (outroTimer > 0)
                    {
                        outroTimer -= Time.unscaledDeltaTime;

                        if (outroTimer <= 0)
                        {
                            ContinueToPadControls();
                        }
                    }
                }
            }
            else
            {
                startingFrameCounter++;

                // Example: the counter goes 1, 2, 3, 4 with the delay still on. On the fifth call
                // it reaches 5, the delay ends and part one appears, and the timers start on the
                // next call.
                startingFrameDelay = startingFrameCounter < 5;
                if (!startingFrameDelay)
                {
                    part1.SetActive(true);


                    characterAnimator.Play("Part1", 0, 0);
                }
            }
        }


        protected override void OnEscape ()
        {
            // Escape advances the intro one step. At step 4, or any other value, it does nothing.
            switch (tutorialPartId)
            {
                case 1:
                    ContinueToPart2();
                break;

                case 2:
                    ContinueToPart3();
                break;

                case 3:
                   RunOutro();
                break;
            }
        }
    }
}
