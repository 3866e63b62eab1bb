/*
 * Base for effects launched through VisualEffectManager: Play passes this instance and a position
 * to the manager, and subclasses define start, reset and the alive check.
 */
namespace Titan.Match.VisualEffects
{
	using UnityEngine;
	using Titan.Managers;

	public abstract class VisualEffect : MonoBehaviour
	{
		private int prefabInstanceId;

		public int PrefabInstanceId {
			get{
				return prefabInstanceId;
			}
			set{ 
				prefabInstanceId = value;
			}
		}

		public virtual void Play(Vector3 position)
		{
			VisualEffectManager.Instance.PlayVisualEffect(this, position);
		}
		
		public abstract void StartVfx();

		public abstract void ResetVfx();
		
		public abstract bool IsAlive();
	}
}
