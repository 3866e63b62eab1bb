/* Stand-in for UnityEngine's LayerMask.NameToLayer (Unity's built-in layer numbers) and SortingLayer.NameToID (one id per name, "Default" is 0). */
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		public static int NameToLayer(string layerName) { return System.Array.IndexOf(builtIn, layerName); }
	}

	public struct SortingLayer
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int> { { "Default", 0 } };

		public static int NameToID(string name)
		{
			lock (ids)
			{
				if (!ids.TryGetValue(name, out int id))
					ids[name] = id = ids.Count;
				return id;
			}
		}
	}
}
