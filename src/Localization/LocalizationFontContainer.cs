/*
 * Asset that holds fonts indexed by the integer value of a font type; an index outside the array
 * throws.
 */
using UnityEngine;

namespace Titan.Localization
{
	[CreateAssetMenu(fileName = "New LocalizationFontContainer", menuName = "ScriptableObject/LocalizationFontContainer", order = 1)]
	public class LocalizationFontContainer : EditorFriendlyScriptableObject
	{
		[SerializeField] private Font[] fonts = default;

		public Font GetFont(int i)
		{
			return fonts[i];
		}
	}
}
