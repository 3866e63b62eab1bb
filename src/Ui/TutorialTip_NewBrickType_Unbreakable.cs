/*
 * Shows a paused callout about unbreakable bricks, next to a UI-layer copy of the brick pool that
 * keeps only the Unbreakable bricks. Show freezes time, sets the localized callout text and font,
 * plays the character's tutorial animation and builds the copy. Hide destroys the copy and asks
 * the match logic to speed up and play the character outro. Once level LEVEL_ID_TRIGGER has been
 * visited, the tip is marked as fully seen and saved.
 */
using UnityEngine;
using Titan.Managers;
using Titan.GameStates;
using Titan.Match;
using Titan.Localization;
using UnityEngine.UI;
using Titan.Misc;

namespace Titan.Ui
{
    public class TutorialTip_NewBrickType_Unbreakable : TutorialTip
    {
        [SerializeField] Text txt_callout = null;
        [SerializeField] LocalizationFontType calloutFontType = LocalizationFontType.Type1;

        const string LOCALIZATION_KEY_BRICKS_UNBREAKABLE = "TUTORIAL_UNBREAKABLE_BRICKS";

        public const int LEVEL_ID_TRIGGER = 107;

        GameObject brickPoolForTutorial;


        bool adjustToNarrowerAspectRatio;

        /// <summary>
        /// Raises the seen count to maxSeenCount and saves the game once the trigger level has been
        /// visited.
        /// </summary>
        protected override void CheckTutorialConditions ()
        {
            var tmp_leveldata = PlayerManager.Instance.CurrentPlayer.GetLevelData(LEVEL_ID_TRIGGER);
            if (tmp_leveldata.analytics_levelVisited)
            {
                seenCount = maxSeenCount;

                SetSerializedData();
                GameManager.Instance.SaveGame();
            }
        }


        protected override void Show ()
        {
            gameObject.SetActive(true);

            Time.timeScale = 0;
            TutorialTip.needsTimeScaleZero = true;
            txt_callout.text = LocalizationManager.Get(LOCALIZATION_KEY_BRICKS_UNBREAKABLE);
            txt_callout.font = LocalizationManager.Get(calloutFontType);

            MatchLogicController tmp_logicController = (MatchLogicController)MatchGameState.Instance.LogicController;
            tmp_logicController.PlayCharacterAnimation(MatchLogicController.CharacterControllerMatchAction.Tutorial_NewBrickType);
            CreateBrickPoolForTutorial();
        }


        public override void Hide ()
        {
            DestroyBrickPoolForTutorial();
            gameObject.SetActive(false);
            TutorialTip.needsTimeScaleZero = false;

            MatchLogicController tmp_logicController = (MatchLogicController)MatchGameState.Instance.LogicController;
            tmp_logicController.SpeedUp();
            tmp_logicController.TriggerCharacterAnimationOutro();
        }

        /// <summary>
        /// Sets the flag read by CreateBrickPoolForTutorial, so it has to be called before Show.
        /// </summary>
        new public void AdjustToNarrowerAspectRatios ()
        {
            adjustToNarrowerAspectRatio = true;
        }

        /// <summary>
        /// Copies the BrickPool singleton's object under the UI camera and zeroes its local x.
        /// Bricks of type Unbreakable are moved to the UI layer and the SidePanels sorting layer at
        /// order 0; every other brick is destroyed.
        /// </summary>
        private void CreateBrickPoolForTutorial ()
        {
            Camera tmp_cam = MatchGameState.Instance.UiController.UiCamera;
            brickPoolForTutorial = Instantiate(BrickPool.Instance.gameObject, tmp_cam.transform);
            brickPoolForTutorial.SetActive(true);

            Transform tmp_t = brickPoolForTutorial.transform;

            Vector3 tmp_pos = tmp_t.localPosition;
            tmp_pos.x = 0.0f;
            tmp_t.localPosition = tmp_pos;

            int tmp_layer = LayerMask.NameToLayer("UI");
            int tmp_sortingLayerID = SortingLayer.NameToID("SidePanels");
            int count = tmp_t.childCount;


            Transform bp = BrickPool.Instance.transform;
            for (int i = 0; i < count; i++)
            {
                // The test reads the Brick on the source pool's child at the same index. This
                // relies on Instantiate having copied the children in the same order, and each
                // source child needs a Brick.
                Brick tmp_brick = bp.GetChild(i).GetComponent<Brick>();
                Transform tmp_child = tmp_t.GetChild(i);
                if (tmp_brick.Type == BrickType.Unbreakable)
                {
                    SpriteRenderer tmp_spriteRenderer = tmp_child.GetComponent<SpriteRenderer>();
                    tmp_spriteRenderer.gameObject.layer = tmp_layer;
                    tmp_spriteRenderer.sortingLayerID = tmp_sortingLayerID;
                    tmp_spriteRenderer.sortingOrder = 0;

                }
                else
                {
                    // Destroy only takes effect at the end of the frame, so the loop's indices
                    // into the copy still line up with the source.
                    Destroy(tmp_child.gameObject);
                }
            }

            // On narrow screens the copy is scaled to 0.855 and moved to local y 0.725.
            if (adjustToNarrowerAspectRatio)
            {
                tmp_t.localScale = Vector3.one * 0.855f;

                tmp_pos = tmp_t.localPosition;
                tmp_pos.y = 0.725f;
                tmp_t.localPosition = tmp_pos;
            }
        }

        private void DestroyBrickPoolForTutorial ()
        {
            Destroy(brickPoolForTutorial);
        }
    }
}
