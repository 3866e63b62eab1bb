/*
 * Fire ball: a collected power-up that, on a ball, adds one BreakThrough and 3 Damage and attaches
 * a fire particle effect to it. Its duration comes from the base duration plus the player's
 * upgrade bonus and is read when the power-up is initialized. PowerUp_OnDeactivate reverses
 * exactly those stat changes and returns the particles to the power-up. The static helpers report
 * the upgrade text, costs and level count from the two tables.
 */
using UnityEngine;

using System.Collections.Generic;


using Titan.Managers;
using Titan.Audio;

namespace Titan.Match
{
	public class PowerUp_FireBall : PowerUp_Collectible
	{
		[SerializeField]
		private float baseDuration	= 5f;

		private const string UPGRADE_LEVEL_VALUE_DESCRIPTION_UNIT = "s duration";
		
		private float timeRemaining;

		private static readonly float[] upgradeLevelValues		= { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
		private static readonly int[]  upgradeLevelCosts		= { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };

		[SerializeField]
		private AudioObject activateFireBallAudioObject;

		[SerializeField]
		private ParticleSystem fireBallPS;

		private static Material powerUpBallMaterial_FireBall;

		/// <summary>
		/// Needs upgradeLevel of at least 1; each step in the table adds 1 second, which gives "+
		/// 1s duration".
		/// </summary>
		public static void GetUpgradeLevelValue(int upgradeLevel, ref string stringValue)
		{
			var valueDifferenceByLevels = upgradeLevelValues[upgradeLevel] - upgradeLevelValues[upgradeLevel - 1];
			stringValue = "+ " + valueDifferenceByLevels + UPGRADE_LEVEL_VALUE_DESCRIPTION_UNIT;
		}

		public static int GetUpgradeLevelValuesCount()
		{
			return upgradeLevelValues.Length - 1;
		}

		public static int GetUpgradeLevelCost(int level)
		{
			return upgradeLevelCosts[level];
		}

		/// <summary>
		/// The tinted material is created once and shared by every fire ball instance.
		/// </summary>
		protected override void OnCreatePowerUpBallMaterial()
		{
			if (powerUpBallMaterial_FireBall == null)
			{
				powerUpBallMaterial_FireBall = Instantiate(Ball.DefaultBallMaterialInstance);
				powerUpBallMaterial_FireBall.SetColor(powerUpColorPropertyID, representativeColor);
			}
			powerUpBallMaterial = powerUpBallMaterial_FireBall;
		}

		public override void InitializePowerUp()
		{
			base.InitializePowerUp();
			byte upgradeLevelIndex = PlayerManager.Instance.CurrentPlayer.GetPowerUpUpgradeLevel(type);
			// For example, at upgrade level 3 the duration is 5 + 3 = 8 seconds.
			timeRemaining = baseDuration + upgradeLevelValues[upgradeLevelIndex];

			// If the effect is not yet a child of this power-up, a copy is made so the power-up
			// owns its own particle system, and the copy is then parented here.
			if (fireBallPS.transform.parent != transform) fireBallPS = Instantiate(fireBallPS);
			fireBallPS.transform.SetParent(transform, false);
		}

		public override void InitializeOnBrakeout()
		{
			
		}

		/// <summary>
		/// The ball's stat changes must stay equal to those in PowerUp_OnDeactivate, or the ball
		/// keeps the extra damage or break-through.
		/// </summary>
		public override void PowerUp_OnActivate(Ball ball)
		{
			effectedBalls.Add(ball);
			ball.BreakThrough++;
			ball.Damage += 3;
			ball.ApplyPowerUp(this, true);
			
			fireBallPS.transform.SetParent(ball.transform, false);
			fireBallPS.Play(true);

			activateFireBallAudioObject.Play();
		}

		protected override void PowerUp_OnActivate(LinkedList<Ball> balls)
		{
			base.PowerUp_OnActivate(balls);
			if (LevelManager.Instance.IsBreakoutMode)
			{
				QuestManager.Instance.IncrementAndCheckForCompletedQuest(Quest.QuestType_ENUM.CollectFireBall, 1);
			}
			
		}

		protected override void PowerUp_OnDeactivate(Ball ball)
		{
			base.PowerUp_OnDeactivate(ball);
			ball.BreakThrough--;
			ball.Damage -= 3;
			fireBallPS.Stop(true);

			// Moving the particles back under this power-up keeps them from being left on the ball
			// once it no longer has the effect.
			fireBallPS.transform.SetParent(transform, false);
			
		}

		protected override void PowerUpUpdateLogic_Active()
		{
			// The time is reduced even on the frame the power-up deactivates.
			if (timeRemaining <= 0)
			{
				PowerUp_Deactivate();
			}

			timeRemaining -= Time.deltaTime;
		}
	}
}
