/*
 * Asset listing pad skin paths hidden from the default inspector; unlike the theme and shader
 * collections, its static getter keeps the loaded asset.
 */
namespace Titan.Match
{
	using UnityEngine;

	public class PadSkinCollection : EditorFriendlyScriptableObject
	{
		const string PAD_SKIN_COLLECTION_ASSET_NAME = "PadSkins/PadSkinCollection";
		const string PAD_SKIN_COLLECTION_ASSET_FOLDER = "Assets/Common/Resources/";

		private static PadSkinCollection padSkinCollectionCache;

		[SerializeField, HideInInspector]
		private string[] padSkinPaths;
		public string[] PadSkinPaths
		{
			get
			{
				return padSkinPaths;
			}
		}

		/// <summary>
		/// Loads on first access; a failed load leaves the cache null, so later accesses try again.
		/// </summary>
		public static PadSkinCollection PadSkinCollectionPrefab
		{
			get
			{
				if (padSkinCollectionCache == null)
				{
					padSkinCollectionCache = Resources.Load<PadSkinCollection>(PAD_SKIN_COLLECTION_ASSET_NAME);
				}
				return padSkinCollectionCache;
			}
		}
	}
}
