/*
 * Electric ball: a collected power-up that lets the first affected ball strike nearby bricks with
 * lightning. It keeps a charge count set from a base value plus the player's upgrade level, and
 * each strike costs one charge. The static upgrade tables feed the upgrade text, cost and
 * level-count helpers. Activation on a ball caches the level, its bricks and the stat tracker.
 * PowerUpUpdateLogic_Active then searches for the closest eligible brick whenever the cooldown
 * timer has run out. In breakout mode it ends when charges are spent. Otherwise it also ends on
 * timeout or when the level's breakable bricks are gone, but only after the lightning has
 * finished.
 */
using UnityEngine;

using System.Collections.Generic;

using Titan.Match.VisualEffects;

using Titan.Managers;

using Titan.Audio;

namespace Titan.Match
{
	public class PowerUp_ElectricBall : PowerUp_Collectible
	{
		[SerializeField]
		private int baseCharges;
		[SerializeField]
		private float cooldown;
		[SerializeField]
		private float radiusMultiplier;
		const string UPGRADE_LEVEL_VALUE_DESCRIPTION_UNIT = " charge";

		/// <summary>
		/// Extra charges per upgrade level, indexed by the level stored for the player; index 0
		/// adds none.
		/// </summary>
		private static readonly int[] upgradeLevelValues	= { 0, 1, 2, 3, 4, 5					 };
		private static readonly int[] upgradeLevelCosts		= { 0, 10, 20, 30, 40, 50					 };

		[SerializeField]
		private AudioObject electricStrikeAudioObject;

		[SerializeField]
		private LightningController lightningController;

		private int chargesLeft;
		private float electricRadius;
		private int   timeMultiplier = 2;
		private float timer;
		private float timeRemaining;

		private Brick[] bricks;

		private float bottomOfLowestBrick;

		/// <summary>
		/// Shared by every electric ball instance, so the tinted material is created only once.
		/// </summary>
		private static Material powerUpBallMaterial_ElectricBall = null;

		private Level currentLevel;
		private MatchStatTracker matchStatTracker;


		/// <summary>
		/// Needs upgradeLevel of at least 1, because it reads the previous level. Each step in the
		/// table adds 1, which yields "+ 1 charge"; a step larger than 1 would add the plural "s".
		/// </summary>
		public static void GetUpgradeLevelValue(int upgradeLevel, ref string stringValue)
		{
			int valueDifferenceByLevels = upgradeLevelValues[upgradeLevel] - upgradeLevelValues[upgradeLevel - 1];
			stringValue = "+ " + valueDifferenceByLevels + UPGRADE_LEVEL_VALUE_DESCRIPTION_UNIT + (valueDifferenceByLevels > 1 ? "s" : string.Empty);
		}

		public static int GetUpgradeLevelCost(int level)
		{
			return upgradeLevelCosts[level];
		}

		/// <summary>
		/// Counts levels excluding the base entry, so with six table entries it returns 5.
		/// </summary>
		public static int GetUpgradeLevelValuesCount()
		{
			return upgradeLevelValues.Length - 1;
		}

		protected override void OnCreatePowerUpBallMaterial()
		{
			if (powerUpBallMaterial_ElectricBall == null)
			{
				powerUpBallMaterial_ElectricBall = Instantiate(Ball.DefaultBallMaterialInstance);
				powerUpBallMaterial_ElectricBall.SetColor(powerUpColorPropertyID, representativeColor);
			}
			powerUpBallMaterial = powerUpBallMaterial_ElectricBall;
		}

		/// <summary>
		/// Caches the current level's bricks so that strikes can search them; the ball activation
		/// refreshes this cache as well.
		/// </summary>
		public override void InitializeOnBrakeout()
		{
			currentLevel = LevelManager.Instance.CurrentLevel;
			bricks = currentLevel.Bricks;
		}

		/// <summary>
		/// Stops the lightning before the shared deactivation runs.
		/// </summary>
		protected override void PowerUp_OnDeactivate(Ball ball)
		{
			lightningController.OnReset();
			base.PowerUp_OnDeactivate(ball);
		}

		/// <summary>
		/// The charges also set the time limit used outside breakout mode. For example, with 3 base
		/// charges and upgrade level 2, the ball gets 5 charges and 5 * 2 = 10 seconds.
		/// </summary>
		public override void PowerUp_OnActivate(Ball ball)
		{
			byte upgradeLevelIndex = PlayerManager.Instance.CurrentPlayer.GetPowerUpUpgradeLevel(type);

			chargesLeft = baseCharges + upgradeLevelValues[upgradeLevelIndex];

			electricRadius = ball.DefaultRadius * radiusMultiplier;
			timer = 0;
			timeRemaining = chargesLeft * timeMultiplier;

			effectedBalls.Add(ball);
			ball.ApplyPowerUp(this, true);

			currentLevel = LevelManager.Instance.CurrentLevel;
			matchStatTracker = LevelManager.Instance.MatchStatTracker;
			bricks = currentLevel.Bricks;
		}

		/// <summary>
		/// Runs the collectible activation first, then counts a quest step only in breakout mode.
		/// </summary>
		protected override void PowerUp_OnActivate(LinkedList<Ball> balls)
		{
			base.PowerUp_OnActivate(balls);

			if (LevelManager.Instance.IsBreakoutMode)
			{
				QuestManager.Instance.IncrementAndCheckForCompletedQuest(Quest.QuestType_ENUM.CollectElectricBall, 1);
			}
		}

		protected override void PowerUpUpdateLogic_Active()
		{
			// Only the first affected ball casts strikes, and only while the cooldown timer has
			// run out. If no brick is in range, the timer stays at or below zero and the search
			// repeats next frame.
			if (timer <= 0)
			{
				Ball ball = effectedBalls[0];
				if (!ball.HasUsedPortal)
				{
					Vector3 ballPosition = ball.transform.position;

					Brick closestBrick = null;
					float minDistance = float.MaxValue;

					// The lowest brick edge in world space: the pool's local value plus the pool's
					// y position. Searching starts only once the ball's reach extends above it.
					bottomOfLowestBrick = BrickPool.Instance.LowestBrickBottom + BrickPool.Instance.transform.position.y;
					if (ballPosition.y + electricRadius > bottomOfLowestBrick)
					{
						// In breakout mode, strikes pause while a level change is in progress; in
						// other modes this check never blocks.
						if (!mlc.BreakoutLevelChangeInProgress || !LevelManager.Instance.IsBreakoutMode)
						{

							float distance = 0;
							Brick currentBrick = null;
							for (int i = 0; i < bricks.Length; i++)
							{
								currentBrick = bricks[i];
								// Empty slots, non-solid bricks, unbreakable bricks and unstable
								// bricks are never targets.
								if (currentBrick != null && currentBrick.IsSolidState() && currentBrick.Type != BrickType.Unbreakable && currentBrick.Type != BrickType.Unstable)
								{
									distance = (currentBrick.transform.position - ballPosition).magnitude;
									if (distance < electricRadius && distance < minDistance)
									{
										minDistance = distance;
										closestBrick = currentBrick;
									}
								}
							}

							if (closestBrick != null)
							{
								electricStrikeAudioObject.Play();

								lightningController.Play(ball.transform, closestBrick.transform.position);
								// A strike deals critical damage and restarts the cooldown.
								closestBrick.TakeDamage(Brick.CRITICAL_DAMAGE, currentLevel);
								chargesLeft--;
								timer = cooldown;
							}
						}
					}
				}
			}
			else
			{
				timer -= Time.deltaTime;
			}

			if (LevelManager.Instance.IsBreakoutMode)
			{
				
				if (!lightningController.IsPlaying && chargesLeft == 0)
				{
					PowerUp_Deactivate();
				}
			}
			else
			{
				// True when the count of destroyed non-unstable bricks equals the level's count of
				// destroyable non-unstable bricks.
				var destroyableBricksLeft = (matchStatTracker.destroyableBricksDestroyed - matchStatTracker.unstableBricksDestroyed) == (currentLevel.NumberOfDestroyableBricks - currentLevel.NumberOfUnstableBricks);

				// Deactivation waits until the lightning has stopped playing, so a strike in
				// progress finishes first.
				if (!lightningController.IsPlaying)
				{
					if (chargesLeft == 0 || timeRemaining < 0 || destroyableBricksLeft)
					{
						PowerUp_Deactivate();
					}
				}
				// The time is reduced after the check, so the timeout ends the power-up on the
				// first idle frame after timeRemaining goes negative.
				timeRemaining -= Time.deltaTime;

			}


			// The lightning is updated every frame, including during cooldown.
			lightningController.UpdateLightningController();
		}
	}
}
