/*
 * A gem brick that treats every hit as 2 damage, whatever the caller passes. After each hit and on
 * reset, its sprite is swapped for the one matching its remaining hp, and so is its shadow sprite
 * if that option is on. A single hit effect plays the first time hp drops below 2, tracked by
 * visualEffectStage.
 */
using UnityEngine;
using Titan.Audio;

namespace Titan.Match
{
    public class Brick_Gem : Brick
    {
        #region Constants
        public const int GEM_REWARD_VALUE = 1;
        #endregion

        #region Polymorphic variables
        [SerializeField]
        private bool changeSpriteShadowOnHpLoss = true;
        [SerializeField]
        private Sprite[] gemBrickSprites = default;
        #endregion

        #region Private variables
        private bool destroyedBrick;
        private int visualEffectStage;
        #endregion

        #region Override methods
        public override bool TakeDamage(int damage, Level level)
        {
            // The damage passed in is discarded, so callers cannot scale damage on gems.
            damage = 2; // All damage is 2 for gem bricks no matter
            destroyedBrick = base.TakeDamage(damage, level);
            ChangeSpriteAndMaterialOnHpChange();
            return destroyedBrick;
        } // TakeDamage

        private void ChangeSpriteAndMaterialOnHpChange()
        {
            if (hp > 0)
            {
                // gemBrickSprites is indexed by hp - 1, so it needs at least as many entries as
                // the highest hp a gem can have; hp 0 leaves the sprites unchanged.
                Sprite nextSprite = gemBrickSprites[hp - 1];
                spriteRenderer.sprite = nextSprite;
                if (changeSpriteShadowOnHpLoss)
                    shadowSpriteRenderer.sprite = nextSprite;
            }
        } // ChangeSpriteAndMaterialOnHpChange

        public override void OnHitEffect(Vector4 collisionPointAndNormal, bool playSound = true)
        {
            OnHitEffectInitialize();
            if (hp > 0 && OnHitAudioObject != null && playSound)
                OnHitAudioObject.Play();
            if (hp < 2 && visualEffectStage == 2)
            {
                if (brickHitVisualEffect != null)
                {
                    visualEffectStage--;
                    brickHitVisualEffect.Play(collisionPointAndNormal);
                }
            }
        } // OnHitEffect

        public override void ResetBrick(int brickIndex)
        {
            // Assigned before base.ResetBrick runs, so anything that reset reads from type already
            // sees Gem.
            type = BrickType.Gem;
            base.ResetBrick(brickIndex);
            ChangeSpriteAndMaterialOnHpChange();
            // Recording the starting hp as the stage means the hit effect only fires for gems that
            // begin at exactly hp 2, because the check needs the stage to equal 2.
            visualEffectStage = hp;
        } // ResetBrick
        #endregion
    } // Brick_Gem
}
