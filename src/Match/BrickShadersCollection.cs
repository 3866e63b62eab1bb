/*
 * Asset holding an array of shaders; the static getter loads it from Resources by path on every
 * access and returns null when no asset exists there.
 */
namespace Titan.Match
{
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "New Brick Shader Collection", menuName = "ScriptableObject/BrickShadersCollection", order = 1)]
	public class BrickShadersCollection : EditorFriendlyScriptableObject
	{
		const string BRICK_SHADERS_COLLECTION_ASSET_NAME = "BrickThemes/BrickShadersCollection";
		const string BRICK_SHADERS_COLLECTION_ASSET_FOLDER = "Assets/Common/Resources/";

		[SerializeField]
		private Shader[] brickShaders;

		public Shader[] BrickShaders
		{
			get
			{
				return brickShaders;
			}
		}

		public static BrickShadersCollection BrickShadersCollectionPrefab
		{
			get
			{
				return Resources.Load<BrickShadersCollection>(BRICK_SHADERS_COLLECTION_ASSET_NAME);
			}
		}
	}
}
