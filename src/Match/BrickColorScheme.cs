/*
 * Describes a color scheme asset that recolors a set of per-brick-type materials and also sets the
 * match background color and the explosion effect color. Subclasses do the per-material work in
 * the protected ApplyScheme overload and their setup in OnInitialize, which Initialize calls and
 * which has to run before any ApplyScheme.
 */
using UnityEngine;



using Titan.GameStates;

using Titan.Managers;

using Titan.Match.VisualEffects;



namespace Titan.Match

{

    public abstract class BrickColorScheme : EditorFriendlyScriptableObject

    {

        // FIELDS



        [SerializeField]

        private Color backgroundColor;

        [SerializeField]

        private Color vfxColor;



        // PROPERTIES



        public Color BackgroundColor

        {

            get { return backgroundColor; }

        }



        // METHODS



        public abstract Color GetRepresentativeColor ();



        protected abstract void OnCreate ();

        public abstract void OnInitialize ();

        protected abstract void ApplyScheme (int brickTypeIndex, Material material);



        public void Initialize ()

        {

            OnInitialize();

        }



        public void ApplyScheme (Material[] materials, Material backgroundMaterial = null)

        {

            // The array index is passed on as the brick type index, so the materials must be
            // ordered by brick type, as the cleaner's pool array is; null slots are skipped.
            for (int i = 0; i < materials.Length; i++)

            {

                if (materials[i] != null)

                {

                    ApplyScheme(i, materials[i]);

                }

            }



            ((MatchLogicController) MatchGameState.Instance.LogicController).InfiniteBackgroundController.SetNewBackgroundColor(backgroundColor);

            // A static field, so the most recently applied scheme sets the explosion color for
            // every effect.
            BrickColorExplosionVisualEffect.currentExplosionColor = vfxColor;



            if (backgroundMaterial != null)

            {

                LevelManager.Instance.CurrentLevel.SetLevelBackgroundTextureAndColor(backgroundMaterial, backgroundColor);

            }

        }

    }

}
