/*
 * Asset that stores a gem count per level id and is loaded from a fixed Resources path. GemsCount
 * scans from the end, so the last entry wins for duplicate ids, and an id with no entry yields 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Titan.LevelTree
{
	[CreateAssetMenu(fileName = "LevelTreeGems", menuName = "ScriptableObject/LevelTree Gems")]
	public class LevelTreeGems : EditorFriendlyScriptableObject
	{
		[SerializeField] private List<LevelGemCount> levelGemCountList = default;
		public static LevelTreeGems LoadAsset()
		{
			return Resources.Load<LevelTreeGems>("Match/LevelTree/LevelTreeGems");
		}

		public List<LevelGemCount> LevelGemCountList { get { return levelGemCountList; } }

		public byte GemsCount(int levelId)
		{
			for (int i = levelGemCountList.Count - 1; i >= 0; i--)
			{
				LevelGemCount gemId = levelGemCountList[i];
				if (gemId.LevelId == levelId)
				{
					return gemId.GemCount;
				}
			}
			return 0;
		}
	}

	/// <summary>
	/// One serialized pair of a level id and its gem count, read-only at runtime.
	/// </summary>
	[System.Serializable]
	public class LevelGemCount
	{
		[SerializeField] private int levelId = default;
		[SerializeField] private byte gemCount = default;

		public int LevelId { get { return levelId; } }
		public byte GemCount { get { return gemCount; } }
	}
}
