/*
 * Defines a pad color scheme asset: materials for the pad and the projectile, a projectile sprite,
 * a price and a representative color. It also holds a status of Locked, Owned or Equipped that
 * exists only at runtime. The material properties hand out copies of the assigned materials, made
 * on first access or by Initialize, so changes to them leave the source materials unchanged.
 * Initialize runs its setup and the OnInitialize hook for subclasses only once.
 */
using UnityEngine;

namespace Titan.Match
{
    [CreateAssetMenu(fileName = "PadColorScheme-New", menuName = "ScriptableObject/PadColorScheme", order = 0)]
    public class PadColorScheme : EditorFriendlyScriptableObject
    {
        /// <summary>
        /// Byte-backed: Locked is 0, Owned is 1 and Equipped is 2.
        /// </summary>
        public enum PadColorSchemeStatus : byte
        {
            Locked = 0,
            Owned,
            Equipped
        }

        [SerializeField]
        private Material padMaterial = null;
        [SerializeField]
        private Material projectileMaterial = null;
        [SerializeField]
        private Sprite projectileSprite = null;

        [SerializeField]
        protected int padColorSchemePrice = 1000;
        [SerializeField]
        private Color representativeColor = Color.black;

        private bool isInitialized;

        private Material padMaterialInstance;
        private Material projectileMaterialInstance;

        /// <summary>
        /// Not serialized, so it starts at the enum default, Locked.
        /// </summary>
        private PadColorSchemeStatus status;

        public int PadColorSchemePrice => padColorSchemePrice;

        /// <summary>
        /// The copy is created lazily, so the first read may allocate a new material and later
        /// reads return the same one.
        /// </summary>
        public Material PadMaterial
        {
            get
            {
                if (padMaterialInstance == null)
                {
                    padMaterialInstance = Instantiate(padMaterial);
                }
                return padMaterialInstance;
            }
        }
        public Material ProjectileMaterial
        {
            get
            {
                if (projectileMaterialInstance == null)
                {
                    projectileMaterialInstance = Instantiate(projectileMaterial);
                }
                return projectileMaterialInstance;
            }
        }
        public Sprite ProjectileSprite => projectileSprite;

        public Color RepresentativeColor => representativeColor;

        public PadColorSchemeStatus Status
        {
            get => status;

            set => status = value;
        }

        public void Initialize()
        {
            if (!isInitialized)
            {
                // Copies already made by the properties are reused.
                if (padMaterialInstance == null) padMaterialInstance = Instantiate(padMaterial);
                if (projectileMaterialInstance == null) projectileMaterialInstance = Instantiate(projectileMaterial);
                OnInitialize();
                isInitialized = true;
            }
        }

        /// <summary>
        /// Override point for subclasses, called once after both material copies exist.
        /// </summary>
        protected virtual void OnInitialize()
        {

        }
    }
}
