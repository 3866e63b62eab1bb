/*
 * Applies a power-up to every given ball from last to first and finishes activation without
 * deactivating. The power-up keeps receiving updates until a subclass deactivates it.
 */
using System.Collections.Generic;
namespace Titan.Match
{
	public abstract class PowerUp_Immediate_WithUpdate : PowerUp
	{
		protected override void PowerUp_OnActivate(LinkedList<Ball> balls)
		{
			if (balls != null)
			{
				var traverse = balls.Last;
				while (traverse != null)
				{
					PowerUp_OnActivate(traverse.Value);
					traverse = traverse.Previous;
				}
			}
			PowerUp_OnActivateFinish();
		}
	}
}
