/*
 * Hit effect that can take its material from the shared static currentStrongerBrickMaterial. The
 * material goes to the main system's renderer and, unless playParentOnly is set, to one child's
 * renderer. Awake fetches the renderers and applies the material. ResetVfx reapplies it, so each
 * reset picks up the static's current value. Play shifts the position by a fixed offset before
 * handing it to the base class.
 */
namespace Titan.Match.VisualEffects
{
	using UnityEngine;
	
	public class BrickStrongerHitVisualEffect : VisualEffect
	{
		private ParticleSystemRenderer psr1;
		private ParticleSystemRenderer psr2;

		public static Material currentStrongerBrickMaterial = null;

		[SerializeField]
		private bool useParentMaterial = true;
		[SerializeField]
		private Vector3 startPositionOffset = new Vector3(0.0655f, -0.074f, 0);

		[SerializeField]
		private ParticleSystem particleSystemVfx;

		[SerializeField]
		private ParticleSystem particleSystemVfxChild1;

		[SerializeField]
		private bool playParentOnly;

		void Awake()
		{
			psr1 = particleSystemVfx.GetComponent<ParticleSystemRenderer>();
			// With playParentOnly set, psr2 is never fetched, and ResetVfx skips it under the same
			// check.
			if (!playParentOnly)
			{
				psr2 = particleSystemVfxChild1.GetComponent<ParticleSystemRenderer>();
				if (useParentMaterial)
				{
					psr2.sharedMaterial = currentStrongerBrickMaterial;
				}
			}
			if (useParentMaterial)
			{
				psr1.sharedMaterial = currentStrongerBrickMaterial;
			}
		}

		/// <summary>
		/// With the default offset, (1, 1, 0) becomes (1.0655, 0.926, 0).
		/// </summary>
		public override void Play(Vector3 position)
		{
			Vector3 changedPosition = position + startPositionOffset;
			base.Play(changedPosition);
		}

		public override void StartVfx()
		{
			particleSystemVfx.Play(true);
		}

		public override void ResetVfx()
		{
			if (useParentMaterial)
			{
				psr1.sharedMaterial = currentStrongerBrickMaterial;
				if (!playParentOnly)
				{
					psr2.sharedMaterial = currentStrongerBrickMaterial;
				}
			}
			particleSystemVfx.Stop(true);
		}
		
		public override bool IsAlive()
		{
			return particleSystemVfx.IsAlive(true);
		}
	}
}
