/*
 * Splits a ball into three. On activation for a ball, it spawns two new balls at that ball's
 * position, with directions turned by plus and minus splitAngle around the original and forced to
 * point upward. The original ball keeps moving, and the power-up deactivates as soon as activation
 * finishes.
 */
namespace Titan.Match
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Titan.Managers;
    using System;
    using Firebase.Analytics;
    using Titan.Misc;
    using Titan.GameStates;

    public class PowerUp_TripleBall : PowerUp_Collectible
    {
        [Range(10, 90)]
        [SerializeField]
        private float splitAngle = 30;
        private Quaternion splitQuaternion;

        public override void InitializePowerUp()
        {
            base.InitializePowerUp();
            // Cached once at initialisation, so changing splitAngle afterwards does not affect
            // this instance.
            splitQuaternion = Quaternion.Euler(0f, 0f, splitAngle);
        }


        public override void PowerUp_OnActivate(Ball ball)
        {
            Vector2 dir1 = (Vector2)(splitQuaternion * (Vector3)ball.Direction);
            float projectionAmount = dir1.x * ball.Direction.x + dir1.y * ball.Direction.y;
            // Mirrors dir1 across the ball's direction d: with p = dot(dir1, d) * d, dir2 = 2p -
            // dir1. For a unit-length d, this is the rotation by -splitAngle.
            Vector2 dir2 = dir1 + (2 * (ball.Direction * projectionAmount - dir1));

            dir1 = CircleCollisionSolver.ResolveReflectionWithClamp(new Vector2(dir1.x, -dir1.y), dir1);
            dir2 = CircleCollisionSolver.ResolveReflectionWithClamp(new Vector2(dir2.x, -dir2.y), dir2);
            // Taking the absolute value makes both new balls move upward, whatever the clamped
            // reflection gave.
            dir1.y = Mathf.Abs(dir1.y);
            dir2.y = Mathf.Abs(dir2.y);

            BallPool.Instance.Pull(ball.transform.position, dir1, true, false, false);
            BallPool.Instance.Pull(ball.transform.position, dir2, true, false, false);
        }

        protected override void PowerUp_OnActivate(LinkedList<Ball> balls)
        {
            base.PowerUp_OnActivate(balls);

            if (LevelManager.Instance.IsBreakoutMode)
            {
                QuestManager.Instance.IncrementAndCheckForCompletedQuest(Quest.QuestType_ENUM.CollectMultiball, 1);
            }
        }

        public override void PowerUp_OnActivateFinish()
        {
            PowerUp_Deactivate();
        }
    }
}
