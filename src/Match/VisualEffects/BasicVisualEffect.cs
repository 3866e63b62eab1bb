/*
 * Effect driven by one particle system; starting, stopping and the liveness check all include its
 * child systems.
 */
namespace Titan.Match.VisualEffects
{
	using UnityEngine;
	
	public class BasicVisualEffect : VisualEffect
	{
		[SerializeField]
		private ParticleSystem particleSystemVfx;
		
		public override void StartVfx()
		{
			particleSystemVfx.Play(true);
		}
		
		public override void ResetVfx()
		{
			particleSystemVfx.Stop(true);
		}
		
		public override bool IsAlive()
		{
			return particleSystemVfx.IsAlive(true);
		}
	}
}
