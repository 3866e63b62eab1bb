/*
 * Recolors brick materials by switching them to one shared brick shader and setting a base texture
 * plus per-type core and bubble colors. The shader and the shader property IDs are looked up once
 * into static fields, so OnInitialize must run before ApplyScheme. The color arrays are indexed by
 * brick type.
 */
using UnityEngine;

using Titan.Managers;



namespace Titan.Match

{

    public class BrickColorScheme_CartoonLab : BrickColorScheme

    {

        // FIELDS



        const int BRICK_SHADER_COLLECTION_INDEX = 0;



        /// <summary>
        /// Static, so the shader and property IDs are looked up once for every instance of this
        /// scheme.
        /// </summary>
        private static bool isInitialized;

        private static Shader brickColorSchemeShader;



        public Texture2D baseColorTexture = null;



        public Color[] brickCoreColor = null;

        public Color[] coreBubblesColor = null;



        // <property ID's>



        private static int baseColorTexture_ID;

        private static int brickCoreColor_ID;

        private static int coreBubblesColor_ID;



        // <property ID's>
        
        public override Color GetRepresentativeColor ()

        {

            // Needs a non-empty brickCoreColor; element 0 stands for the whole scheme.
            return brickCoreColor[0];

        }



        // METHODS

        

        protected override void OnCreate ()

        {

            // Resets the asset to no texture and 10 opaque black entries in each array, matching
            // the 10 slots of the cleaner's material array.
            baseColorTexture = null;



            int arraySize = 10;

            brickCoreColor = new Color[arraySize];

            coreBubblesColor = new Color[arraySize];

            Color color = new Color(0f, 0f, 0f, 1f); // 0-1



            for (int i = 0; i < arraySize; i++)

            {

                brickCoreColor[i] = color;

                coreBubblesColor[i] = color;

            }

        }



        public override void OnInitialize ()

        {

            if (!isInitialized)

            {

                brickColorSchemeShader = BrickShadersCollection.BrickShadersCollectionPrefab.BrickShaders[BRICK_SHADER_COLLECTION_INDEX];

                

                baseColorTexture_ID = Shader.PropertyToID("_BaseColorTex");

                brickCoreColor_ID = Shader.PropertyToID("_CoreColor");

                coreBubblesColor_ID = Shader.PropertyToID("_BubblesColor");



                isInitialized = true;

            }

        }



        protected override void ApplyScheme (int brickTypeIndex, Material material)

        {

            // Changes the material passed in, which in the cleaner is its own instantiated copy;
            // brickTypeIndex must fall within both color arrays.
            material.shader = brickColorSchemeShader;



            material.SetTexture(baseColorTexture_ID, baseColorTexture);

            material.SetColor(brickCoreColor_ID, brickCoreColor[brickTypeIndex]);

            material.SetColor(coreBubblesColor_ID, coreBubblesColor[brickTypeIndex]);

        }

    }

}
