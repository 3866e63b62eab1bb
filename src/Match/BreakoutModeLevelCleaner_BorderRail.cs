/*
 * Slides the cleaner's brick copies sideways toward one screen edge, row by row, while shifting
 * them vertically by BrickPool's move vector. The side for each wrapper is chosen only on a call
 * whose progress is exactly 0 and is kept in closestBorderSign for later calls, so the animation
 * has to start with AnimationStep(0).
 */
using System;

using UnityEngine;



using Titan.GameStates;

using Titan.Misc;



namespace Titan.Match

{

    // Breaks the level apart, by moving all the bricks to appropriate border (left-right)

    public class BreakoutModeLevelCleaner_BorderRail : BreakoutModeLevelCleaner

    {

        // FIELDS



        [SerializeField][Range(0.1f, 1f)]

        protected float animationDuration = 0.2f;

        protected float scaledAnimationDuration;



        protected Vector3 moveVector;

        protected Vector2 sideBorders;

        private float halfScreenMinusHalfBrick;



        // METHODS



        public override void Initialize ()

        {

            base.Initialize();



            sideBorders = (Vector2) ((MatchLogicController) MatchGameState.Instance.LogicController).ScreenBorders;

        }



        protected override void OnBeforeAnimationStep ()

        {

            moveVector = BrickPool.Instance.MoveVector;

            scaledAnimationDuration = animationDuration * (1f - breakoutTransitionNormalizedTime);

        }



        protected override void OnAnimationStep (BrickTypeAndSpriteRendererWrapper brickWrapper)

        {

            // Half the border span minus half the sprite's width, which is the full length of the
            // slide.
            halfScreenMinusHalfBrick = (sideBorders.y - sideBorders.x) / 2f - brickWrapper.spriteRenderer.bounds.extents.x;



            // Rows nearer 13 start first: row 13 has no delay, while row 0 at progress 0 waits
            // 13/3 × 0.2 ≈ 0.87.
            float controlOffset = 13f - brickWrapper.row;

            controlOffset /= 3f;

            controlOffset *= scaledAnimationDuration;



            Vector3 pos = brickWrapper.transform.position;

            float distanceToBorder0 = pos.x - sideBorders.x;

            float distanceToBorder1 = sideBorders.y - pos.x;



            float dist;



            if (breakoutTransitionNormalizedTime == 0f)

            {

                float randomEvenness = Mathf.Abs(brickWrapper.column - 3.5f);



                if (randomEvenness == 0f)

                {

                    dist = brickWrapper.row % 2 == 0 ? -distanceToBorder0 : distanceToBorder1;

                }

                else

                {

                    dist = distanceToBorder0 < distanceToBorder1 ? -distanceToBorder0 : distanceToBorder1;

                }



                // Math.Sign gives 0 when the brick sits exactly on a border, and such a wrapper
                // does not slide.
                brickWrapper.closestBorderSign = Math.Sign(dist);

            }

            else

            {

                dist = brickWrapper.closestBorderSign < 0 ? -distanceToBorder0 : distanceToBorder1;

            }



            // Slides from the x captured at transfer by the full slide length and finishes 0.25 of
            // progress after its delay; e.g. a delay of 0.1 at progress 0.2 gives a factor of 0.4.
            pos.x = Mathf.Lerp(brickWrapper.startingPosX, brickWrapper.startingPosX + (brickWrapper.closestBorderSign * halfScreenMinusHalfBrick), Mathf.Clamp01((breakoutTransitionNormalizedTime - controlOffset) * 4f));

            pos.y += moveVector.y;



            brickWrapper.transform.position = pos;

        }

    }

}
