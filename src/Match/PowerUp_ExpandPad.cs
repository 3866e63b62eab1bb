/*
 * Expand pad: enlarges the pad for a duration set by a base value plus an upgrade bonus. The
 * remaining time is a static shared by all instances, and zero means no expansion is active. The
 * first pickup registers itself on the pad and expands it. A later pickup while one is active
 * deactivates itself but resets the shared time to a full duration. The active instance counts the
 * time down, signals the pad when 3 seconds or less remain, and shrinks the pad at zero.
 */
using UnityEngine;

using System.Collections.Generic;


using Titan.Managers;

using Titan.Audio;

namespace Titan.Match
{
	public class PowerUp_ExpandPad : PowerUp
	{
		private const string UPGRADE_LEVEL_VALUE_DESCRIPTION_UNIT = "s duration";

		public const float CRITICAL_DURATION					= 3f;

		[SerializeField]
		private float baseDuration								= 10f;
		/// <summary>
		/// Shared across instances, so one running expansion is refreshed by any new pickup instead
		/// of being stacked.
		/// </summary>
		private static float remainingDuration					= 0;

		private static readonly float[] upgradeLevelValues		= { 0, 1, 2, 3, 5, 7, 9, 11, 13, 16, 20 };
		private static readonly int[]  upgradeLevelCosts		= { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };

		[SerializeField]
		private AudioObject padExpandAudioObject;

		[SerializeField]
		private AudioObject padShrinkAudioObject;

		/// <summary>
		/// Needs upgradeLevel of at least 1. For example, at level 4 the difference is 5 - 3 = 2,
		/// which gives "+ 2s duration".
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

		public void ForceDeactivate()
		{
			remainingDuration = 0;
			Pad.Instance.ExpandPadPowerUp = null;
			PowerUp_Deactivate();
		}

		protected override void PowerUp_OnActivate(LinkedList<Ball> balls)
		{
			Pad pad = Pad.Instance;
			pad.ResetExpandTimeRunningLow();
			// This test sees the previous shared time, because the new duration is assigned only
			// afterward.
			if (remainingDuration == 0)
			{
				pad.ExpandPadPowerUp = this;
				pad.ExpandPad();

				PowerUp_OnActivateFinish();
			}
			else
			{
				PowerUp_Deactivate();
			}

			byte upgradeLevelIndex = PlayerManager.Instance.CurrentPlayer.GetPowerUpUpgradeLevel(type);
			// Overwrites the time rather than adding to it. For example, with base 10 and level 4
			// the time becomes 15 seconds, whatever was left before.
			remainingDuration = baseDuration + upgradeLevelValues[upgradeLevelIndex];

			padExpandAudioObject.Play();

			if (LevelManager.Instance.IsBreakoutMode)
			{
				QuestManager.Instance.IncrementAndCheckForCompletedQuest(Quest.QuestType_ENUM.CollectExpandPad, 1);
			}
		}

		protected override void PowerUpUpdateLogic_Active()
		{
			Pad pad = Pad.Instance;
			// Called on every frame while the time is at or below 3 seconds, not just once.
			if (remainingDuration <= CRITICAL_DURATION)
			{
				pad.OnExpandTimeRunningLow();
			}

			if (remainingDuration <= 0)
			{
				remainingDuration = 0;
				Pad.Instance.ShrinkPad();
				pad.ExpandPadPowerUp = null;
				PowerUp_Deactivate();

				padShrinkAudioObject.Play();
			}
			else
			{
				remainingDuration -= Time.deltaTime;
			}
		}

	}
}
