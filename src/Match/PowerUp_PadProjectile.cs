/*
 * Pad projectile: turns a ball into a projectile with the pad's projectile material and sprite, a
 * narrowed shape and a fixed speed. The original material and sprite are saved in fields, so each
 * instance can restore only one ball. Hitting a brick or a border returns the first affected ball
 * to BallPool. PowerUp_OnDeactivate restores the saved look and the shadow and removes the
 * power-up from the ball.
 */
using UnityEngine;


namespace Titan.Match
{
	public class PowerUp_PadProjectile : PowerUp
	{
		[SerializeField]
		private float projectileVelocity = 10;

		private Material ballMaterial;
		private Sprite ballSprite;

		/// <summary>
		/// Only the first affected ball is returned; an empty list does nothing.
		/// </summary>
		protected override void OnHit_Brick(Vector4 collisionPointAndNormal, Brick brick, PowerUp.PowerUpType powerUpTypeOnBall = PowerUpType.Undefined)
		{
			if (effectedBalls.Count > 0)
			{
				BallPool.Instance.Put(effectedBalls[0]);
			}
		}

		protected override void OnHit_Border(Ball ball, Vector4 collisionPointAndNormal)
		{
			if (effectedBalls.Count > 0)
			{
				BallPool.Instance.Put(effectedBalls[0]);
			}
		}

		protected override void PowerUp_OnDeactivate(Ball ball)
		{
			SpriteRenderer ballSpriteRenderer = ball.SpriteRenderer;
			ballSpriteRenderer.sharedMaterial = ballMaterial;
			ballSpriteRenderer.sprite = ballSprite;
			ball.ShadowSpriteRenderer.gameObject.SetActive(true);
			ball.RemovePowerUp(this);
		}

		/// <summary>
		/// The original material and sprite are saved before they are replaced, so
		/// PowerUp_OnDeactivate can put them back.
		/// </summary>
		public override void PowerUp_OnActivate(Ball ball)
		{
			SpriteRenderer ballSpriteRenderer = ball.SpriteRenderer;
			Pad padInstance = Pad.Instance;

			ball.ShadowSpriteRenderer.gameObject.SetActive(false);

			ballMaterial = ballSpriteRenderer.sharedMaterial;
			ballSpriteRenderer.sharedMaterial = padInstance.ProjectileMaterial;

			ball.ApplyPowerUp(this, false);
			effectedBalls.Add(ball);

			ballSprite = ballSpriteRenderer.sprite;
			ballSpriteRenderer.sprite = padInstance.ProjectileSprite;

			// Narrowing the x scale changes the ball's size, so UpdateRadius must follow before
			// the ball moves.
			ball.transform.localScale = new Vector3(0.75f, 1, 1);
			ball.UpdateRadius();
			ball.Velocity = projectileVelocity;

			PowerUp_OnActivateFinish();
		}
	}
}
