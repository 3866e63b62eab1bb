/*
 * Tints every listed particle system with the shared static color, then plays, stops and checks
 * liveness on the first only. The others run only as its children.
 */
namespace Titan.Match.VisualEffects
{
	using UnityEngine;
	
	public class BrickColorExplosionVisualEffect : VisualEffect
	{
		[SerializeField]
		private ParticleSystem[] particleSystems;

		/// <summary>
		/// Static and shared by all instances; set it before StartVfx for the color to apply.
		/// </summary>
		public static Color currentExplosionColor = Color.white;
		
		public override void StartVfx()
		{
            ParticleSystem.MainModule mainModule;
			for (int i = 0; i < particleSystems.Length; i++)
			{
                mainModule = particleSystems[i].main;
                mainModule.startColor = currentExplosionColor;
			}
			particleSystems[0].Play(true);
		}
		
		public override void ResetVfx()
		{
			particleSystems[0].Stop(true);
		}
		
		public override bool IsAlive()
		{
			return particleSystems[0].IsAlive(true);
		}
	}
}
