/*
 * A base for power-ups that are collected instead of applied at once. Activation finishes the
 * activation step and hands the power-up to PowerUpPool.CollectPowerUp. IsAllowedPowerUpCombo
 * reports whether this power-up may combine with an already active type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Titan.Match
{
	public abstract class PowerUp_Collectible : PowerUp
	{
		[SerializeField]
		protected bool anyPowerUpTypeComboAllowed;
		[SerializeField]
		protected PowerUp.PowerUpType[] allowedPowerUpCombos;

		protected override void PowerUp_OnActivate(LinkedList<Ball> balls)
		{
			base.PowerUp_OnActivateFinish();
			PowerUpPool.Instance.CollectPowerUp(this);
		}

		public bool IsAllowedPowerUpCombo(PowerUp.PowerUpType activePowerUpType)
		{
			// When anyPowerUpTypeComboAllowed is set, the result is true without reading the
			// array. Otherwise the loop stops at the first matching type.
			bool found = anyPowerUpTypeComboAllowed;

			for(int i = 0; !found && i < allowedPowerUpCombos.Length; i++)
			{
				found = (allowedPowerUpCombos[i] == activePowerUpType);
			}

			return found;
		}

	}
}
