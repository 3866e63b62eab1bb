/*
 * Random power-up: when initialized, it picks one type from the level's SelectedRandomPowerUps and
 * pulls that power-up from PowerUpPool at its own position. It then finishes and deactivates
 * itself. Breakout mode weights the choice by the level collection's density list, and other modes
 * choose uniformly.
 */
using UnityEngine;

using System.Collections.Generic;


using Titan.Managers;

namespace Titan.Match
{
	public class PowerUp_Random : PowerUp
	{
		[SerializeField]
		private PowerUpType[] selectionOfPowerUps;

		/// <summary>
		/// Reused between calls to avoid allocating; it holds the running cumulative probability
		/// for each selected type.
		/// </summary>
		private List<float> normalizedPowerupProbabilityList;

		private int GetProbabilityIndex(List<PowerUp.PowerUpType> selectedPowerUps)
		{
			List<int> powerUpDensityList = BreakoutLevelCollection.Instance.PowerupDensityList;


			if (normalizedPowerupProbabilityList == null)
			{
				normalizedPowerupProbabilityList = new List<float>(selectedPowerUps.Count);
			}
			else
			{
				normalizedPowerupProbabilityList.Clear();
			}


			int powerupDensityListTotal = 0;
			int selectedPowerUpsTotal = selectedPowerUps.Count;

			for (int i = 0; i < selectedPowerUpsTotal; i++)
			{
				// Densities are looked up by the power-up type's numeric value, not by its
				// position in the selection.
				powerupDensityListTotal += powerUpDensityList[(int)selectedPowerUps[i]];
			}
			
			// Builds a cumulative distribution. For example, densities 1 and 3 give 0.25 and 1.0.
			for (int i = 0; i < selectedPowerUpsTotal; i++)
			{
				if (i > 0)
				{
					var theProbability = ((float)powerUpDensityList[(int)selectedPowerUps[i]] / (float)powerupDensityListTotal);
					theProbability += normalizedPowerupProbabilityList[i - 1];
					normalizedPowerupProbabilityList.Add(theProbability);
				}
				else
				{
					normalizedPowerupProbabilityList.Add((float)powerUpDensityList[(int)selectedPowerUps[i]] / (float)powerupDensityListTotal);
				}
			}

			

			int index = 0;
			// Advances while the random value exceeds the cumulative bound. For example, 0.6
			// passes 0.25 and stops at index 1. The last index is never compared, so rounding in
			// the final sum cannot push the result out of range.
			for (var randomValue = Random.value; index < selectedPowerUpsTotal - 1 && randomValue > normalizedPowerupProbabilityList[index]; index ++) { }
				
			return index;
		}

		public override void InitializePowerUp()
		{
			base.InitializePowerUp();

			var selectedPowerUps = LevelManager.Instance.CurrentLevel.SelectedRandomPowerUps;
			int nextPowerUpType = 0;
			if (LevelManager.Instance.IsBreakoutMode)
				nextPowerUpType = GetProbabilityIndex(selectedPowerUps);
			else
				nextPowerUpType = Random.Range(0, selectedPowerUps.Count);


			PowerUpPool.Instance.Pull(selectedPowerUps[nextPowerUpType], transform.position);
			PowerUp_OnActivateFinish();
			PowerUp_Deactivate();
		}
	}
}
