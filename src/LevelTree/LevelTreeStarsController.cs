/*
 * Shows a star rating: images before numberOfStars get the active sprite and the rest the inactive
 * one, and every image gets the grayscale or normal material. E.g. 2 of 3 lights indices 0 and 1;
 * zero or less lights none, and a count above the image count lights all.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Titan.LevelTree
{
	public class LevelTreeStarsController : MonoBehaviour
	{
		[SerializeField] private Image[] stars = default;
		[SerializeField] private Sprite activeStar = default;
		[SerializeField] private Sprite inActiveStar = default;
		[SerializeField] private Material starNormalMaterial = default;
		[SerializeField] private Material starGrayscaleMaterial = default;

		public void SetStars(int numberOfStars, bool greyscale)
		{
			for (int index = 0; index < stars.Length; index++)
			{
				if (index < numberOfStars)
				{
					stars[index].sprite = activeStar;
				}
				else
				{
					stars[index].sprite = inActiveStar;
				}

				if (greyscale)
				{
					stars[index].material = starGrayscaleMaterial;
				}
				else
				{
					stars[index].material = starNormalMaterial;
				}
			}
		}
	}
}
