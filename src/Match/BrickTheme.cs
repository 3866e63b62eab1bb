/*
 * Theme asset bundling brick prefabs, color schemes and a background material. Initialize hands
 * the theme to the match's infinite background controller, caches the backlight shader property id
 * and initializes each color scheme. ApplyBackgroundColor writes to the material stored by
 * ApplyBackgroundMaterial, so that must have been called first.
 */
namespace Titan.Match
{
	using System.Collections.Generic;
	using Titan.GameStates;
	using Titan.Managers;
	using UnityEngine;

    public class BrickTheme : EditorFriendlyScriptableObject
	{
		[SerializeField]
		private Brick[] bricks;

		[SerializeField]
		private List<BrickColorScheme> colorSchemes;

		[SerializeField]
		private Material backgroundMaterial;

		public Material BackgroundMaterial
		{
			get
			{
				return backgroundMaterial;
			}
		}

		public Brick[] Bricks {
			get{
				return bricks;
			}
		}

		public List<BrickColorScheme> BrickColorSchemes
		{
			get
			{
				return colorSchemes;
			}
		}

		private Material backgroundMaterialInstance;
		/// <summary>
		/// Static, so the id is shared by every theme and is set whenever any theme initializes.
		/// </summary>
		private static int backgroundColor_ID;

		public void Initialize()
		{
			((MatchLogicController) MatchGameState.Instance.LogicController).InfiniteBackgroundController.ApplyBackgroundMaterialToBrickTheme(this);
			backgroundColor_ID = Shader.PropertyToID("_BacklightColor");

			// A missing list becomes empty, so the loop below runs zero times.
			if (colorSchemes == null)
			{
				colorSchemes = new List<BrickColorScheme>();
			}
			int colorSchemeCount = colorSchemes.Count;
			for (int i = 0; i < colorSchemeCount; i++)
			{
				colorSchemes[i].Initialize();
			}
		}

		public void ApplyBackgroundMaterial(Material background)
		{
			backgroundMaterialInstance = background;
		}

		/// <summary>
		/// Tints the stored background material and the given pad's backlight with the same color.
		/// </summary>
		public void ApplyBackgroundColor(Color color, Pad padInstance)
		{
			backgroundMaterialInstance.SetColor(backgroundColor_ID, color);
			Pad.ApplyPadBacklightColor(color, padInstance);
		}
	}
}
