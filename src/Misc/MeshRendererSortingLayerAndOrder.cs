/*
 * Puts the MeshRenderer of an object on a sorting layer, at a sorting order.
 */
using UnityEngine;

namespace Titan.Misc
{
	public static class MeshRendererSortingLayerAndOrder
	{
		public static void SetLayerAndOrder(GameObject go, string sortingLayerName, int sortingOrder)
		{
			MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
			if (meshRenderer != null)
			{
				meshRenderer.sortingLayerID = SortingLayer.NameToID(sortingLayerName);
				meshRenderer.sortingOrder = sortingOrder;
			}
		}
	}
}
