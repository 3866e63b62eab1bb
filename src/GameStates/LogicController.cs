/*
 * Base for controllers tied to a game state. Awake calls RegisterToGameState, and the update hooks
 * do nothing by default.
 */
using UnityEngine;

namespace Titan.GameStates
{
	public abstract class LogicController : MonoBehaviour
	{
		/// <summary>
		/// A subclass that overrides Awake without calling base never registers.
		/// </summary>
		protected virtual void Awake()
		{
			RegisterToGameState();
		}

		public virtual void UpdateGameState()
		{

		}

		public virtual void LateUpdateGameState()
		{

		}

		public virtual void FixedUpdateGameState()
		{

		}

		public abstract void OnEnterGameState();

		public abstract void OnExitGameState();

		protected abstract void RegisterToGameState();

		[SerializeField]
		private Camera gameCamera;
		public Camera GameCamera{get{return gameCamera;}}
	}
}
