/*
 * Asset created from the asset menu that holds a single integer size, read-only at runtime.
 */
using UnityEngine;

namespace Titan.LevelTree
{
	[CreateAssetMenu(fileName = "LevelTreeSize", menuName = "ScriptableObject/LevelTree Size")]
	public class LevelTreeSize : EditorFriendlyScriptableObject
	{
		[SerializeField]
		private int size;
		public int Size { get { return size; } }
	}
}
