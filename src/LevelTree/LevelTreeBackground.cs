/*
 * Positions one repeating background tile of the level tree and picks its look from its index. A
 * per-instance material copy receives a one-hot selection vector for one of four background
 * variants and a FLIP keyword for alternating groups of four. Top and bottom vertex colors are
 * sampled from a gradient that repeats every numberOfBackgroundsInOneCycle tiles. UpdatePosition
 * is the only entry point and does nothing when the index has not changed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Titan.LevelTree
{
    public class LevelTreeBackground : MonoBehaviour
    {
        private RectTransform rectTransform;
        private RawImage rawImage;
        private int propertyId_BackgroundSelection;

        /// <summary>
        /// Starts at -1 so the first UpdatePosition call always applies.
        /// </summary>
        int index = -1;

        private const float BACKGROUND_INTENSITY = 1.0f;
        /// <summary>
        /// One-hot vectors: the component set to 1 selects the variant in the shader's
        /// _BackgroundSelection.
        /// </summary>
        private readonly Vector4[] backgroundData = new[] {
            new Vector4(BACKGROUND_INTENSITY, 0, 0, 0),
            new Vector4(0, BACKGROUND_INTENSITY, 0, 0),
            new Vector4(0, 0, BACKGROUND_INTENSITY, 0),
            new Vector4(0, 0, 0, BACKGROUND_INTENSITY)
        };

        public Gradient colorGradient;

        [SerializeField]
        private SetTopBottomVertexColor setTopBottomVertexColor;

        [SerializeField]
        private int numberOfBackgroundsInOneCycle = 10;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            rawImage = GetComponent<RawImage>();
            // Copies the material so that one tile's vector and keyword do not change the shared
            // material of other tiles.
            rawImage.material = Instantiate(rawImage.material);
            propertyId_BackgroundSelection = Shader.PropertyToID("_BackgroundSelection");
        }

        public void UpdatePosition(int index, float backgroundHeight)
        {
            // index has not changed
            if (this.index == index)
            {
                return;
            }

            SetBackgroundColor(index);

            this.index = index;
            // Tiles stack vertically, for example index 3 with a height of 500 sits at y = 1500.
            rectTransform.anchoredPosition = new Vector2(0, index * backgroundHeight);

            // Cycles through four variants, for example index 6 uses variant 2.
            rawImage.material.SetVector(propertyId_BackgroundSelection, backgroundData[index % 4]);

            // Indices 4–7, 12–15 and so on are flipped; 0–3, 8–11 and so on are not. Index 5 gives
            // 5 % 8 = 5, so it is flipped.
            if (index % 8 > 3)
            {
                if (!rawImage.material.IsKeywordEnabled("FLIP"))
                {
                    rawImage.material.EnableKeyword("FLIP");
                }
            }
            else
            {
                if (rawImage.material.IsKeywordEnabled("FLIP"))
                {
                    rawImage.material.DisableKeyword("FLIP");
                }
            }
        }

        /// <summary>
        /// With 10 tiles per cycle, index 13 wraps to 3: its bottom color is taken at 0.3 and its
        /// top at 0.4, and tile 14's bottom is also at 0.4. At a cycle boundary, index 9's top is
        /// at 1.0 and index 10's bottom is at 0.0, so those colors match only if the gradient's
        /// ends do.
        /// </summary>
        private void SetBackgroundColor(int backgroundIndex)
        {
            backgroundIndex = backgroundIndex % numberOfBackgroundsInOneCycle;

            float normalizedTime = (float)backgroundIndex / numberOfBackgroundsInOneCycle;

            setTopBottomVertexColor.BottomVertexColor = colorGradient.Evaluate(normalizedTime);
            setTopBottomVertexColor.TopVertexColor = colorGradient.Evaluate((float)(backgroundIndex + 1) / numberOfBackgroundsInOneCycle);
        }
    }
}
