/*
 * A multi-hit brick that shows a sprite for each remaining hp and plays up to two staged hit
 * effects as hp falls: the first when hp drops below 3, the second when it drops below 2.
 * visualEffectStage starts at the hp set on reset and steps down only when an effect actually
 * plays, so each stage fires at most once per life.
 */
using UnityEngine;
using Titan.Audio;
using Titan.Match.VisualEffects;

namespace Titan.Match
{
    public class Brick_Stronger : Brick
    {
        #region Polymorphic variables
        [SerializeField]
        private bool changeSpriteShadowOnHpLoss = true;
        [SerializeField]
        private VisualEffect brickHitVisualEffectStage2 = default;
        [SerializeField]
        private Sprite[] strongerSprites = default;
        #endregion

        #region Private variables
        private bool destroyedBrick;

        private int visualEffectStage;
        #endregion

        #region Override methods
        public override bool TakeDamage(int damage, Level level)
        {
            destroyedBrick = base.TakeDamage(damage, level);
            ChangeSpriteAndMaterialOnHpChange();
            return destroyedBrick;
        } // TakeDamage

        private void ChangeSpriteAndMaterialOnHpChange()
        {
            // The bounds check leaves the sprite unchanged for hp 0 or for hp above the array
            // length.
            if (hp > 0 && hp <= strongerSprites.Length)
            {
                Sprite nextSprite = strongerSprites[hp - 1];
                spriteRenderer.sprite = nextSprite;
                if (changeSpriteShadowOnHpLoss)
                    shadowSpriteRenderer.sprite = nextSprite;
            }
        } // ChangeSpriteAndMaterialOnHpChange

        /// <summary>
        /// Public so other bricks can trigger the staged effects after damaging this one outside
        /// OnHitEffect, as Brick_Unstable does.
        /// </summary>
        public void PlayVisualEffects()
        {
            if (hp < 3 && visualEffectStage == 3)
            {
                if (brickHitVisualEffect != null)
                {
                    visualEffectStage--;
                    brickHitVisualEffect.Play(transform.position);
                }
            }

            // Both checks run in one call. If hp falls from 3 to 1 at once, the stage drops from 3
            // to 2 in the first block and the second effect plays as well. If the first effect is
            // unassigned, the stage stays at 3 and this block never matches.
            if (hp < 2 && visualEffectStage == 2)
            {
                if (brickHitVisualEffectStage2 != null)
                {
                    visualEffectStage--;
                    brickHitVisualEffectStage2.Play(transform.position);
                }
            }
        }

        public override void OnHitEffect(Vector4 collisionPointAndNormal, bool playSound = true)
        {
            OnHitEffectInitialize();
            if (hp > 0 && OnHitAudioObject != null && playSound)
                OnHitAudioObject.Play();
            PlayVisualEffects();
        } // OnHitEffect

        public override void ResetBrick(int brickIndex)
        {
            base.ResetBrick(brickIndex);
            ChangeSpriteAndMaterialOnHpChange();
            visualEffectStage = hp;
        } // ResetBrick
        #endregion
    } // Stronger
}
