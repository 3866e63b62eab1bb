/*
 * Animates the cleaner's brick copies toward the nearer side of the screen while shifting them
 * vertically by BrickPool's move vector. OnTransferRemainingBricksToCleaner sets a sorting order
 * and picks the side once per wrapper. Each AnimationStep then calls OnBeforeAnimationStep to
 * shrink the per-brick delay and OnAnimationStep to move, tilt and rescale every wrapper.
 * Initialize must run first because it takes the side borders from the game camera.
 */
using UnityEngine;



using Titan.GameStates;

using Titan.Misc;



namespace Titan.Match

{

    // Removes all bricks from breakout mode, by Magneticaly attracting them towards correct side borders

    public class BreakoutModeLevelCleaner_BorderMagnet : BreakoutModeLevelCleaner

    {

        // FIELDS



        [SerializeField][Range(0.1f, 1f)]

        protected float animationDuration = 0.2f;

        protected float scaledAnimationDuration;



        protected Vector3 moveVector;

        protected Vector2 sideBorders;

        protected float levelColumnsHalf;

        protected int levelColumnsHalfInt;

        protected float movingMultiplier;



        protected bool adjustedForNarrowAspectRatios;



        // METHODS



        public override void Initialize ()

        {

            base.Initialize();



            var camera = MatchGameState.Instance.LogicController.GameCamera;

            // Orthographic size is half the visible height, so multiplied by width over height it
            // gives half the visible width; e.g. size 5 on a 1080×1920 screen gives 2.8125 and
            // borders of ±2.8125.
            float halfOrtho = camera.orthographicSize * ((float) Screen.width / (float) Screen.height);



            sideBorders = new Vector2(-halfOrtho, halfOrtho);



            levelColumnsHalf = 3.5f;

            levelColumnsHalfInt = (int) levelColumnsHalf;



            // Reset on every Initialize; the flag below reapplies the faster downward speed if
            // AdjustToNarrowerAspectRatios already ran.
            movingMultiplier = 1f;



            // "played when narrow" dilemma

            if (adjustedForNarrowAspectRatios)

            {

                AdjustToNarrowerAspectRatios();

            }

        }



        public override void AdjustToNarrowerAspectRatios ()

        {

            // adjust the Y-axis movement, so that all bricks are going to move faster downwards

            movingMultiplier = 1.15625f;



            adjustedForNarrowAspectRatios = true;

        }



        protected override void OnTransferRemainingBricksToCleaner (BrickTypeAndSpriteRendererWrapper brickWrapper)

        {

            // regular sorting for all bricks, except BorderPortal(s) and Dummies

            if (brickWrapper.brickType == BrickType.BorderPortal)

            {

                // nothing to do in here

            }

            else if (brickWrapper.brickType != BrickType.Dummy)

            {

                // Lower row numbers and columns near the middle draw on top: row 0, column 3 gives
                // 130 + 3 - 0 = 133, and row 13, column 0 gives 0 + 3 - 3 = 0.
                brickWrapper.spriteRenderer.sortingOrder = (13 - brickWrapper.row) * 10 + levelColumnsHalfInt - Mathf.Abs(brickWrapper.column - levelColumnsHalfInt);

            }



            Vector3 pos = brickWrapper.transform.position;

            float distanceToBorder0 = pos.x - sideBorders.x;

            float distanceToBorder1 = sideBorders.y - pos.x;



            // -1 means the left border and 1 the right; a tie goes right.
            brickWrapper.closestBorderSign = distanceToBorder0 < distanceToBorder1 ? -1 : 1;

        }



        protected override void OnBeforeAnimationStep ()

        {

            moveVector = BrickPool.Instance.MoveVector;

            // The stagger shrinks as progress grows, from animationDuration at 0 down to 0 at 1,
            // so every wrapper reaches full t by the end.
            scaledAnimationDuration = animationDuration * (1f - breakoutTransitionNormalizedTime);

        }



        protected override void OnAnimationStep (BrickTypeAndSpriteRendererWrapper brickWrapper)

        {

            // The delay comes from randomColumn's distance to the middle, truncated and divided by
            // 3; e.g. randomColumn 0 gives 3.5, then 3, then 1, and at progress 0.5 with duration
            // 0.2 that is 1 × 0.1 = 0.1, so t = 0.4.
            var controlOffset = Mathf.Abs(brickWrapper.randomColumn - levelColumnsHalf);

            controlOffset = (int) controlOffset;

            controlOffset /= levelColumnsHalfInt;

            controlOffset *= scaledAnimationDuration;



            Vector3 pos = brickWrapper.transform.position;



            float dist = -pos.x;

            if (brickWrapper.closestBorderSign < 0)

            {

                dist += sideBorders.x;

            }

            else

            {

                dist += sideBorders.y;

            }



            var t = Mathf.Clamp01(breakoutTransitionNormalizedTime - controlOffset);



            if (brickWrapper.brickType != BrickType.BorderPortal && brickWrapper.brickType != BrickType.Dummy)

            {

                // Each call covers the fraction t of the remaining gap to the chosen border, so
                // the brick closes in on it; e.g. x 1 heading for 2.8125 with t 0.4 lands at
                // 1.725.
                pos.x = Mathf.Lerp(pos.x, pos.x + dist, t);

            }



            // Added on every call regardless of progress, so the vertical distance moved depends
            // on how often AnimationStep is called.
            pos.y += moveVector.y * movingMultiplier;



            brickWrapper.transform.position = pos;



            // rotation applied to brick

            if (brickWrapper.brickType != BrickType.BorderPortal && brickWrapper.brickType != BrickType.Dummy)

            {

                // Tilts 45° toward the chosen side and reaches full tilt once progress exceeds the
                // delay by 1/16.
                brickWrapper.transform.localRotation = Quaternion.Euler((Mathf.Clamp01((breakoutTransitionNormalizedTime - controlOffset) * 16f)) * new Vector3(0, 0, -45 * brickWrapper.closestBorderSign));

            }



            // scale applied to brick

            var actualScale = brickWrapper.transform.localScale;

            var finalScale = Vector3.one;

            if (brickWrapper.brickType == BrickType.Unstable)

            {

                finalScale.x = 1.12f;

                finalScale.y = 1.2f;

            }



            // Moves the scale toward 1, or toward 1.12 by 1.2 for Unstable, and stops writing once
            // the scale matches exactly.
            if (actualScale.x != finalScale.x || actualScale.y != finalScale.y || actualScale.z != finalScale.z)

            {

                brickWrapper.transform.localScale = Vector3.Lerp(actualScale, finalScale, t);

            }

        }

    }

}
