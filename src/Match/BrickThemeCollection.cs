/*
 * Asset listing theme paths as strings hidden from the default inspector; the static getter
 * reloads it from Resources on every access and returns null if absent.
 */
namespace Titan.Match
{
	using UnityEngine;
	using UnityEngine.Rendering;

	public class BrickThemeCollection : EditorFriendlyScriptableObject
	{
		const string BRICK_THEME_COLLECTION_ASSET_NAME = "BrickThemes/BrickThemeCollection";
		const string BRICK_THEME_COLLECTION_ASSET_FOLDER = "Assets/Common/Resources/";

		[SerializeField, HideInInspector]
		private string[] brickThemePaths;
		public string[] BrickThemePaths
		{
			get{
				return brickThemePaths;
			}
		}

		public static BrickThemeCollection BrickThemeCollectionPrefab{
			get{
				BrickThemeCollection collection = Resources.Load<BrickThemeCollection>(BRICK_THEME_COLLECTION_ASSET_NAME);
				return collection;
			}
		}
	}
}
