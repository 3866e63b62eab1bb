/*
 * Match game state. Besides the base behaviour, it advances VisualEffectManager once per
 * UpdateGameState call.
 */
using UnityEngine;
using Titan.Managers;

namespace Titan.GameStates
{
	public class MatchGameState : GameState
	{
		private static MatchGameState instance;
		public static MatchGameState Instance{get{return instance;}}

		/// <summary>
		/// Each construction overwrites the static Instance, so the newest object wins.
		/// </summary>
		public MatchGameState()
		{
			instance = this;
		}

		public override void OnEnterGameState()
		{
			base.OnEnterGameState();
		}

		public override void OnExitGameState()
		{
			base.OnExitGameState();
		}

		public override void UpdateGameState()
		{
			base.UpdateGameState();
			VisualEffectManager.Instance.UpdateVisualEffectManager();
		}
	}
}
