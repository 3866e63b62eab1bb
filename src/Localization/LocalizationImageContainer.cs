/*
 * Per-language asset holding an atlas texture, a level-completed sprite and a hidden array of
 * combo sprites; LocalizationManager loads one by language name.
 */
using UnityEngine;

namespace Titan.Localization
{
	[CreateAssetMenu(fileName = "New LocalizationImageContainer", menuName = "ScriptableObject/LocalizationImageContainer", order = 1)]
	public class LocalizationImageContainer : EditorFriendlyScriptableObject
	{
		[Header("Atlas")]
		[SerializeField] Texture2D localizationImageAtlas = null;

		[Header("Level Completed Sprite")]
		[SerializeField] Sprite levelCompletedSprite = null;

		[SerializeField, HideInInspector] Sprite[] comboSprites = null;

		public Sprite LevelCompletedSprite
		{
			get
			{
				return this.levelCompletedSprite;
			}
		}

		/// <summary>
		/// Index into the combo sprites; an index outside the array throws.
		/// </summary>
		public Sprite GetComboSprite(int index)
		{
			return this.comboSprites[index];
		}
	}
}
