/*
 * A brick that ignores every hit except CRITICAL_DAMAGE, which it passes to the base damage logic.
 * It also has no hit effect, and it overrides both the start of the hit animation and its
 * propagation to neighbours with empty bodies.
 */
using System.Collections.Generic;
using UnityEngine;
using Titan.Managers;

namespace Titan.Match
{
    public class Brick_Unbreakable : Brick
    {
        #region Override methods
        public override bool TakeDamage(int damage, Level level)
        {
            if (damage == CRITICAL_DAMAGE)
                return base.TakeDamage(damage, level);
            else
                return false;
        } // TakeDamage

        public override void OnHitEffectInitialize()
        {
            // Do nothing
        } // OnHitEffectInitialize
        #endregion

        protected override void OnHitAnimatorInitialize(float propagationStrength, float normalizedTimeOffset, List<OnHitPropagationData> queueList)
        {
        } // OnHitAnimatorInitialize

        protected override void OnHitAnimatorPropagateToNeighbours_BFS(float propagationNormalizedTimeOffset, List<OnHitPropagationData> queueList)
        {
        } // OnHitAnimatorPropagateToNeighbours_BFS
    } // Unbreakable
}
