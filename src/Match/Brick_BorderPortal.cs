/*
 * Brick that ignores collisions and damage and instead bends a nearby ball's direction toward the
 * portal sprite on its own border side. Column 0 uses the left portal and any other column uses
 * the right one. ResetBrick picks the visible portal and registers the pull as an external ball
 * force. The pull is applied only inside a rectangle centred on the brick, only to balls that have
 * not used a portal, and only while the ball is heading toward the portal's side.
 */
using UnityEngine;
using Titan.Managers;

namespace Titan.Match
{
    public class Brick_BorderPortal : Brick
    {
        public const float PORTAL_HALF_HEIGHT = 1.25f; // Half of portal brick's height in brick height units
        public const float PORTAL_AREA_WIDTH_FACTOR = 0.5f;

        public Brick_BorderPortal OutputPortal {
            get
            {
                return outputPortal;
            }
            set
            {
                outputPortal = value;
            }
        }


        public SpriteRenderer LeftPortal => leftPortal;
        [SerializeField]
        private SpriteRenderer leftPortal = null;

        public SpriteRenderer RightPortal => rightPortal;
        [SerializeField]
        private SpriteRenderer rightPortal = null;


        public MeshRenderer LeftPortalWave => leftPortalWave;
        [SerializeField]
        private MeshRenderer leftPortalWave = null;

        public MeshRenderer RightPortalWave => rightPortalWave;
        [SerializeField]
        private MeshRenderer rightPortalWave = null;

        [SerializeField]
        private float pullForceCurveMultiplier = 1f;

        [SerializeField]
        private AnimationCurve pullForceCurve = null;


        private Brick_BorderPortal outputPortal;


        private Rect portalAreaRect;

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The pull area is 2.5 units high and one brick width wide, because the 0.5 factor is
            // doubled. The rectangle is re-centred on the brick for each ball.
            ignoreCollision = true;
            portalAreaRect = new Rect();
            portalAreaRect.height = 2.5f;

            portalAreaRect.width = LevelManager.Instance.CurrentLevel.BrickSizeAndOffset.x * PORTAL_AREA_WIDTH_FACTOR * 2;
        }

        public override void ResetBrick(int brickIndex)
        {
            base.ResetBrick(brickIndex);

            bool isOnLeftColumn = (brickColumn == 0);
            leftPortal.gameObject.SetActive(isOnLeftColumn);
            rightPortal.gameObject.SetActive(!isOnLeftColumn);

            // Registers the pull with Ball on every reset, so the force callback sees balls while
            // this brick is in use.
            Ball.AddExternalBallForce(ExternalBallForce_Pull);
        }

        public override bool IsSolidState()
        {
            return false;
        }

        public override bool TakeDamage(int damage, Level level)
        {
            return false;
        }

        public void RefreshPortalSide()
        {
            bool isOnLeftColumn = (brickColumn == 0);
            leftPortal.gameObject.SetActive(isOnLeftColumn);
            rightPortal.gameObject.SetActive(!isOnLeftColumn);
        }

        /// <summary>
        /// Accepts a ball whose vertical distance from the brick is under 1.25 brick heights. For
        /// example, a height of 0.4 allows up to 0.5.
        /// </summary>
        public bool CanTeleportTheBall(Ball ball)
        {
            Vector3 pos = ball.transform.position;
            float brickHeight = LevelManager.Instance.CurrentLevel.BrickSizeAndOffset.y;

            return Mathf.Abs(transform.position.y - pos.y) < brickHeight * PORTAL_HALF_HEIGHT;
        }

        /// <summary>
        /// The force comes from the curve sampled at the ball's height within the area, where 0 is
        /// the bottom and 1 is the top, times the multiplier. The direction points from the ball to
        /// the portal sprite's x and the brick's y.
        /// </summary>
        private void ExternalBallForce_Pull(Ball ball)
        {
            if (!ball.HasUsedPortal)
            {
                Vector3 ballPosition = ball.transform.position;
                portalAreaRect.center = transform.position;
                if (portalAreaRect.Contains(ballPosition))
                {
                    float normalizedRectHeight = (ballPosition.y - portalAreaRect.yMin) / portalAreaRect.height;
                    float forceStrength = pullForceCurve.Evaluate(normalizedRectHeight) * pullForceCurveMultiplier;

                    // dirX works as a switch: it stays 0 unless the ball moves toward the portal
                    // side, so the sum below leaves the direction unchanged.
                    float dirX = 0f;

                    float sidePortalPositionX = 0f;
                    if (brickColumn == 0)
                    {
                        sidePortalPositionX = leftPortal.transform.position.x;
                        if (ball.Direction.x < 0)
                        {
                            dirX = 1f;
                        }
                    }
                    else
                    {
                        sidePortalPositionX = rightPortal.transform.position.x;
                        if (ball.Direction.x > 0)
                        {
                            dirX = 1f;
                        }
                    }

                    float pullDirX = sidePortalPositionX - ball.transform.position.x;
                    float pullDirY = transform.position.y - ball.transform.position.y;


                    Vector2 pullDir = new Vector2(pullDirX, pullDirY);
                    pullDir.Normalize();

                    pullDir *= forceStrength * dirX;

                    // For example, a direction of (-0.6, 0.8) plus a pull of (-0.5, 0) gives
                    // (-1.1, 0.8), which is then normalized.
                    ball.Direction = (ball.Direction + pullDir).normalized;
                }
            }
        }
    }
}
