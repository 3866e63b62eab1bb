/*
 * Sums several scale pulses on one brick into a single scale offset and sorting order. Each pulse
 * is a Vector2 of normalized time (x) and strength (y). A negative time first waits in a delayed
 * list, counting up each frame, and becomes active once it reaches zero. When both lists are
 * empty, the brick leaves the pool's animator list and returns to its original scale.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Titan.Match
{
    public class OnHitScalePropagationAnimation
    {
        private List<Vector2> animations;
        private List<Vector2> delayedAnimations;

        private AnimationCurve scaleAnimationCurve;
        private float animationDuration;

        public OnHitScalePropagationAnimation(AnimationCurve scaleAnimationCurve, float animationDuration)
        {
            animations = new List<Vector2>(10);
            delayedAnimations = new List<Vector2>(10);

            this.scaleAnimationCurve = scaleAnimationCurve;
            this.animationDuration = animationDuration;
        }

        /// <summary>
        /// Pulses with zero strength, or any pulse when the duration is zero, are ignored. Each
        /// accepted pulse, including one moved out of the delayed list, calls the brick's
        /// AddOnHitAnimatorNode.
        /// </summary>
        public void AddAnimationValues(float normalizedTime, float strength, Brick brick)
        {
            if (strength > 0.0f && animationDuration > 0.0f)
            {
                brick.AddOnHitAnimatorNode();

                if (normalizedTime < 0.0f)
                {
                    delayedAnimations.Add(new Vector2(normalizedTime, strength));
                }
                else
                {
                    Vector2 newAnimation = new Vector2(normalizedTime, 0.0f);

                    if (animations.Count > 0)
                    {
                        // A new pulse is weakened by how fresh the last pulse is. For example, a
                        // last pulse at x 0.2 gives a factor of 0.6, while one at x 1 gives full
                        // strength.
                        newAnimation.y = strength * (1.0f - 0.5f * (1.0f - animations[animations.Count - 1].x));
                    }
                    else
                    {
                        newAnimation.y = strength;
                    }

                    animations.Add(newAnimation);
                }
            }
        }

        /// <summary>
        /// Restores scale and sorting and drops every pending pulse without calling
        /// RemoveOnHitAnimatorNode.
        /// </summary>
        public void ResetAnimation(Brick brick)
        {
            brick.transform.localScale = brick.BrickOriginalScale;
            brick.SpriteRenderer.sortingOrder = 1;

            delayedAnimations.Clear();
            animations.Clear();
        }

        public void UpdateAnimation(Brick brick)
        {
            for (int i = 0; i < delayedAnimations.Count; i++)
            {
                // A delayed pulse that reached zero on an earlier frame is activated here.
                // Removing it and stepping i back keeps the next entry from being skipped.
                if (delayedAnimations[i].x >= 0.0f)
                {
                    AddAnimationValues(delayedAnimations[i].x, delayedAnimations[i].y, brick);

                    delayedAnimations.RemoveAt(i);
                    i--;
                }
                else
                {
                    Vector2 delayed = delayedAnimations[i];
                    delayed.x += Time.deltaTime / animationDuration;
                    delayedAnimations[i] = delayed;
                }
            }


            float scaleOffset = 0.0f;
            for (int i = 0; i < animations.Count; i++)
            {
                // The curve is sampled before time advances, so a pulse at exactly 1 contributes
                // its final sample once before it is removed.
                scaleOffset += scaleAnimationCurve.Evaluate(animations[i].x) * animations[i].y;

                if (animations[i].x >= 1.0f)
                {
                    animations.RemoveAt(i);
                    i--;
                }
                else
                {
                    Vector2 current = animations[i];
                    current.x += Time.deltaTime / animationDuration;
                    current.x = Mathf.Min(current.x, 1.0f);
                    animations[i] = current;
                }
            }

            if (animations.Count == 0 && delayedAnimations.Count == 0)
            {
                brick.RemoveOnHitAnimatorNode();
                brick.transform.localScale = brick.BrickOriginalScale;
                brick.SpriteRenderer.sortingOrder = 1;
            }
            else
            {
                brick.transform.localScale = brick.BrickOriginalScale + Vector3.one * scaleOffset;
                // The offset is scaled by 100 into the sorting order. For example, 0.05 gives 1 +
                // 5 = 6, so bricks that grow more are drawn above their neighbours.
                brick.SpriteRenderer.sortingOrder = 1 + (int)(scaleOffset * 100);
            }
        }
    }
}
