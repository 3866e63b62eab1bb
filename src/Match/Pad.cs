/*
 * Drives the player's paddle in a match. The static ApplyPadSkin replaces the current pad with a
 * new instance of a skin's prefab, runs Initialize, then applies a color scheme, and records the
 * pad as the shared Instance. Per-frame work is split across three methods: UpdatePad moves the
 * pad from touch input, UpdatePadModules ticks the attached PadModules, and UpdatePadSize advances
 * size changes and the hit bounce. Expand and shrink requests are flags that UpdatePadSize
 * latches, and subclasses do the actual resizing in ExpandPadLogic and ShrinkPadLogic by changing
 * the x extents of the serialized bounds. Movement and resizing both clamp x so the whole pad
 * width stays between the borders passed to Initialize.
 */
using UnityEngine;

using Titan.Audio;
using Titan.GameStates;
using Titan.Match.VisualEffects;

namespace Titan.Match
{
    public abstract class Pad : MonoBehaviour
    {
        /// <summary>
        /// Half-widths (x extents) of the pad's bounds at normal and at fully expanded size;
        /// subclasses interpolate between them while resizing.
        /// </summary>
        protected const float PAD_BOUNDS_MIN_EXTENTS = 0.7518711f;
        protected const float PAD_BOUNDS_MAX_EXTENTS = 1.056971f;

        /// <summary>
        /// Exposed unchanged through ReflectionSlope.
        /// </summary>
        protected const float PAD_REFLECTION_SLOPE = 0.51f;

        /// <summary>
        /// Most recently created pad, set both by ApplyPadSkin and by Initialize.
        /// </summary>
        private static Pad instance;
        public  static Pad Instance => instance;

        private static PadSkin currentPadSkin;
        private static Pad lastInstanceInMatch;
        private static PadSkin lastPadSkinInMatch;
        private static int lastPadColorSchemeIdInMatch;

        [SerializeField] protected int padPrice = 100;

        // Boundaries x axis
        private float leftBorder;
        private float rightBorder;
        /// <summary>
        /// Half of the current bounds width, cached so clamping keeps the pad's edges inside the
        /// borders and not just its center. It is refreshed in Initialize and after each resize
        /// step.
        /// </summary>
        protected float halfWidth;

        [Header("Name and Price")]
        [SerializeField] protected string padDisplayName;

        [Header("Color Schemes")]
        [SerializeField] protected PadColorScheme[] padColorSchemes;

        [Header("Workshop Pad Selection Sound")]
        [SerializeField] private AudioObject workshopPadSelectionSoundObject;

        [Header("Misc")]
        [SerializeField] protected SpriteRenderer padBaseSpriteRenderer;
        [SerializeField] private Renderer[] padRenderers;
        [SerializeField] protected SpriteRenderer powerUpSlotSpriteRenderer;
        [SerializeField] protected Sprite powerUpSlotEmptySprite;
        /// <summary>
        /// Serialized collision box. Its center is overwritten from the transform whenever it is
        /// read through Bounds or at the end of UpdatePadSize, and subclasses change extents.x to
        /// resize it.
        /// </summary>
        [SerializeField] protected Bounds bounds;
        [SerializeField] protected SpriteRenderer startingDirectionSpriteRenderer;
        [SerializeField] protected float padHitAnimationDuration;
        [SerializeField] protected AnimationCurve padHitAnimationCurve;
        [SerializeField] protected float padHitAnimationCurveMultiplierNormal;
        [SerializeField] protected float padHitAnimationCurveMultiplierWrecking;

        [Header("Pad Hit Effects")]
        [SerializeField] protected AudioObject padHitSoundObject;
        [SerializeField] protected VisualEffect padHitVisualEffect;
        [SerializeField] protected VisualEffect padHitWreckingBallVisualEffect;

        [Header("Shooting Pad")]
        [SerializeField] protected Transform projectileSpawnLeft;
        [SerializeField] protected Transform projectileSpawnRight;
        [SerializeField] protected Animator padGunAnimator_left;
        [SerializeField] protected Animator padGunAnimator_right;

        [Header("Modules")]
        [SerializeField] protected PadModule[] padModules;

        protected int gunMount_animParamId;
        protected int gunRecoil_animParamId;
        protected int gunUnmount_animParamId;

        public string PadDisplayName => padDisplayName;
        public int PadPrice => padPrice;
        public Material PadMaterial => padMaterial;
        public Color PadBacklightColor => padBacklightColor;

        public PadColorScheme[] PadColorSchemes => padColorSchemes;

        /// <summary>
        /// Copy of the bounds taken at the start of each UpdatePadSize, before this frame's resize,
        /// so it holds the previous frame's box.
        /// </summary>
        private Bounds lastValidBounds;
        public Bounds LastValidBounds => lastValidBounds;

        /// <summary>
        /// The getter recomputes center from the transform on every read, moving center y down by
        /// extents.y so the box's top edge lies at the pad's y. Example: a pad at y -4 with
        /// extents.y 0.2 gives center y -4.2 and a top edge at -4.
        /// </summary>
        public Bounds Bounds
        {
            get
            {
                Vector3 position = transform.position;
                position.y -= bounds.extents.y;
                bounds.center = position;
                return bounds;
            }
            set
            {
                bounds = value;
            }
        }

        public Transform ProjectileSpawnLeft => projectileSpawnLeft;
        public Transform ProjectileSpawnRight => projectileSpawnRight;

        /// <summary>
        /// World x of the touch on the previous UpdatePad call, used to apply the finger's relative
        /// movement.
        /// </summary>
        private float lastInputX;

        /// <summary>
        /// Pending requests set by ExpandPad and ShrinkPad. UpdatePadSize consumes them only when
        /// no resize is in progress, and expanding records which direction the running resize
        /// takes.
        /// </summary>
        protected bool expandCommand;
        protected bool shrinkCommand;
        protected bool sizeChangingInProgress;
        protected bool expanding;

        public float ReflectionSlope => PAD_REFLECTION_SLOPE;

        #region PowerUp

        public SpriteRenderer PowerUpSlotSpriteRenderer => powerUpSlotSpriteRenderer;

        private PowerUp_ExpandPad expandPadPowerUp;
        private PowerUp_ShootingPad shootingPad;
        public PowerUp_ShootingPad ShootingPad { get => shootingPad; set => shootingPad = value; }

        public PowerUp_ExpandPad ExpandPadPowerUp { get => expandPadPowerUp; set => expandPadPowerUp = value; }
        #endregion

        #region Color
        private Color padBacklightColor;

        private int padBacklightPropertyID;
        protected int powerUpColor1PropertyID;
        protected int powerUpColor2PropertyID;
        protected int powerUpColor3PropertyID;
        protected int powerUpColorMultiplierPropertyID;
        protected Material powerUpSlotSharedMaterial;
        #endregion

        #region Pad color scheme
        protected PadColorScheme padColorScheme;
        protected Material padMaterial;

        public Sprite ProjectileSprite => padColorScheme.ProjectileSprite;
        public Material ProjectileMaterial => padColorScheme.ProjectileMaterial;
        #endregion

        #region Sound_PadSelectionPreview

        public AudioObject WorkshopPadSelectionSoundObject => workshopPadSelectionSoundObject;

        /// <summary>
        /// Play with layer 0 and normalized time 0 restarts the state from its first frame even if
        /// it is already playing. The hashes are only valid after Initialize.
        /// </summary>
        public void TriggerGunMountAnimation()
        {
            padGunAnimator_left.Play(gunMount_animParamId, 0, 0);
            padGunAnimator_right.Play(gunMount_animParamId, 0, 0);
        }

        public void TriggerHideGunsAnimation()
        {
            padGunAnimator_left.Play(gunUnmount_animParamId, 0, 0);
            padGunAnimator_right.Play(gunUnmount_animParamId, 0, 0);
        }

        /// <summary>
        /// Each gun recoils independently, so a shot from one side does not restart the other
        /// side's animation.
        /// </summary>
        public void TriggerGunShootAnimation(bool left, bool right)
        {
            if (left)
                padGunAnimator_left.Play(gunRecoil_animParamId, 0, 0);
            if (right)
                padGunAnimator_right.Play(gunRecoil_animParamId, 0, 0);
        }
        #endregion

        #region StaticMethods

        /// <summary>
        /// Maximum world units per second the pad closes the gap to the finger, on top of the
        /// finger's own movement.
        /// </summary>
        private static float padAproachingSpeed = 10f;

        /// <summary>
        /// Stores the color and writes it to the pad's current material. It needs padMaterial from
        /// ApplyPadColorScheme and the property id from Initialize. A null pad is ignored.
        /// </summary>
        public static void ApplyPadBacklightColor(Color color, Pad padInstance)
        {
            if (padInstance != null)
            {
                padInstance.padBacklightColor = color;
                padInstance.padMaterial.SetColor(padInstance.padBacklightPropertyID, color);
            }
        }

        /// <summary>
        /// Order matters here: the old pad is destroyed first, then the new one is initialized so
        /// property ids and borders exist, and only then is the color scheme applied. The ref
        /// parameter leaves the caller's own variable pointing at the new pad.
        /// </summary>
        public static void ApplyPadSkin(PadSkin padSkin, int padColorSchemeId, ref Pad padInstance, float leftBorder, float rightBorder)
        {
            if (padInstance != null)
            {
                Destroy(padInstance.gameObject);
                padInstance = null;
            }

            padInstance = Instantiate(padSkin.pad);
            instance = padInstance;

            padInstance.Initialize(leftBorder, rightBorder);
            padInstance.ApplyPadColorScheme(padColorSchemeId);
        }
        #endregion

        /// <summary>
        /// With a power-up, copies its sprite, three shader colors and color multiplier onto the
        /// slot. With null, shows the empty slot sprite and blacks out the colors, leaving the
        /// multiplier as it was.
        /// </summary>
        public virtual void DisplayPowerUp(SpriteRenderer powerUpSpriteRenderer)
        {
            if (powerUpSpriteRenderer != null)
            {
                powerUpSlotSpriteRenderer.sprite = powerUpSpriteRenderer.sprite;
                Material powerUpSpriteSharedMaterial = powerUpSpriteRenderer.sharedMaterial;
                // The slot material is the renderer's own copy obtained in Initialize, so these
                // writes affect only this pad's slot.
                powerUpSlotSharedMaterial.SetColor(powerUpColor1PropertyID, powerUpSpriteSharedMaterial.GetColor(powerUpColor1PropertyID));
                powerUpSlotSharedMaterial.SetColor(powerUpColor2PropertyID, powerUpSpriteSharedMaterial.GetColor(powerUpColor2PropertyID));
                powerUpSlotSharedMaterial.SetColor(powerUpColor3PropertyID, powerUpSpriteSharedMaterial.GetColor(powerUpColor3PropertyID));
                powerUpSlotSharedMaterial.SetFloat(powerUpColorMultiplierPropertyID, powerUpSpriteSharedMaterial.GetFloat(powerUpColorMultiplierPropertyID));
            }
            else
            {
                powerUpSlotSpriteRenderer.sprite = powerUpSlotEmptySprite;
                powerUpSlotSharedMaterial.SetColor(powerUpColor1PropertyID, Color.black);
                powerUpSlotSharedMaterial.SetColor(powerUpColor2PropertyID, Color.black);
                powerUpSlotSharedMaterial.SetColor(powerUpColor3PropertyID, Color.black);
            }
        }

        /// <summary>
        /// The index must lie within padColorSchemes. The chosen scheme is kept so ProjectileSprite
        /// and ProjectileMaterial read from it.
        /// </summary>
        public void ApplyPadColorScheme(int padColorSchemeIndex, bool isPadExpanded = false)
        {
            padColorScheme = padColorSchemes[padColorSchemeIndex];
            ApplyPadColorScheme(padColorScheme, isPadExpanded);
        }

        /// <summary>
        /// Initializes the scheme, then shares its material across every renderer in padRenderers.
        /// PadMaterial and ApplyPadBacklightColor then act on that same material.
        /// </summary>
        public virtual void ApplyPadColorScheme(PadColorScheme colorScheme, bool isPadExpanded)
        {
            colorScheme.Initialize();
            padMaterial = colorScheme.PadMaterial;

            for (int i = 0; i < padRenderers.Length; ++i)
            {
                padRenderers[i].sharedMaterial = padMaterial;
            }
        }

        #region IExpandablePad

        /// <summary>
        /// Must run before the per-frame methods: it caches shader and animator ids, takes the slot
        /// material and stores the movement borders.
        /// </summary>
        public void Initialize(float leftBorder, float rightBorder)
        {
            padBacklightPropertyID = Shader.PropertyToID("_BacklightColor");
            powerUpColor1PropertyID = Shader.PropertyToID("_Color1");
            powerUpColor2PropertyID = Shader.PropertyToID("_Color2");
            powerUpColor3PropertyID = Shader.PropertyToID("_Color3");
            powerUpColorMultiplierPropertyID = Shader.PropertyToID("_ColorDivide");
            // Reading Renderer.material gives this renderer its own material copy; OnDestroy
            // destroys it.
            powerUpSlotSharedMaterial = powerUpSlotSpriteRenderer.material;
            startingDirectionSpriteRenderer.gameObject.SetActive(false);

            this.leftBorder = leftBorder;
            this.rightBorder = rightBorder;
            // Subclass setup runs here, before halfWidth is read below, so any extents a subclass
            // sets are used for clamping.
            OnInitializePad();

            for (int i = 0; i < padModules.Length; ++i)
                padModules[i].Initialize(this);

            // Relies on the slot material and color ids set above, and starts the slot empty.
            DisplayPowerUp(null);
            halfWidth = bounds.extents.x;
            lastValidBounds = new Bounds(bounds.center, bounds.size);
            expandCommand = false;
            shrinkCommand = false;
            sizeChangingInProgress = false;
            expanding = false;

            instance = this;

            gunMount_animParamId = Animator.StringToHash("GunMount");
            gunRecoil_animParamId = Animator.StringToHash("GunRecoil");
            gunUnmount_animParamId = Animator.StringToHash("GunUnmount");
        }

        /// <summary>
        /// Skips whichever power-up reference is null.
        /// </summary>
        public void ForceDeactivatePowerUps()
        {
            if (shootingPad != null)
                shootingPad.ForceDeactivate();
            if (expandPadPowerUp != null)
                expandPadPowerUp.ForceDeactivate();
        }

        public virtual void OnUpdatePadPosition(Vector2 lastPosition, Vector2 newPosition) { }

        /// <summary>
        /// Moves the pad in two parts: the finger's movement since the previous call, plus a
        /// correction that closes the pad-to-finger gap by at most padAproachingSpeed * deltaTime
        /// per call. On the first frame of a touch only the correction applies, so the pad glides
        /// instead of jumping.
        /// </summary>
        public void UpdatePad(float touchPosX, bool startTouch, float screenWidth)
        {
            float newTouchPosX = MatchGameState.Instance.LogicController.GameCamera.ScreenToWorldPoint(new Vector3(touchPosX, 0f)).x;

            float step = 0f;

            Vector2 position = transform.position;

            if (!startTouch)
                step = newTouchPosX - lastInputX;

            float maxApproachStep = padAproachingSpeed * Time.deltaTime;

            // approach is how far the pad would end up to the right of the finger after the
            // relative step. Example: speed 10 and deltaTime 0.02 give maxApproachStep 0.2. With
            // the pad at 0 and a touch starting at 1, approach is -1, so the pad moves to 0.2,
            // then 0.4, and lands exactly on the finger once the gap is within 0.2.
            float approach = position.x + step - newTouchPosX;

            if (approach != 0)
            {
                if (approach > maxApproachStep)
                {
                    step -= maxApproachStep;
                }
                else if (approach < -maxApproachStep)
                {
                    step += maxApproachStep;
                }
                else
                {
                    step -= approach;
                }
            }

            // Stores the finger's position rather than the pad's, so clamping at a border does not
            // distort the next step.
            lastInputX = newTouchPosX;

            position.x += step;

            // Keeps the whole pad between the borders. Example: borders -3 and 3 with halfWidth
            // 0.75 limit x to the range -2.25 to 2.25.
            position.x = Mathf.Clamp(position.x, leftBorder + halfWidth, rightBorder - halfWidth);
            transform.position = position;
        }

        public void UpdatePadModules()
        {
            for (int i = 0; i < padModules.Length; ++i)
                padModules[i].UpdateModule();
        }

        public void HideStartingDirection()
        {
            startingDirectionSpriteRenderer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the launch-direction marker ballRadius above the pad origin. Its up axis is turned
        /// to point along startingDirectionFromPad while it keeps facing forward on z.
        /// </summary>
        public virtual void UpdateStartingDirection(Vector3 startingDirectionFromPad, float ballRadius)
        {
            startingDirectionSpriteRenderer.gameObject.SetActive(true);
            startingDirectionSpriteRenderer.transform.localPosition = new Vector3(0f, ballRadius, 0f);
            startingDirectionSpriteRenderer.transform.localRotation = Quaternion.LookRotation(Vector3.forward, startingDirectionFromPad);
        }

        /// <summary>
        /// Only raises the request; resizing happens in later UpdatePadSize calls, while the hook
        /// lets a subclass react immediately.
        /// </summary>
        public virtual void ExpandPad()
        {
            expandCommand = true;
            OnExpandPadCommand();
        }

        public virtual void ShrinkPad()
        {
            shrinkCommand = true;
            OnShrinkPadCommand();
        }

        protected virtual void OnExpandPadCommand() { }

        protected virtual void OnShrinkPadCommand() { }

        /// <summary>
        /// Empty hooks that subclasses override to signal a nearly expired expansion.
        /// </summary>
        public virtual void OnExpandTimeRunningLow() { }

        public virtual void ResetExpandTimeRunningLow() { }

        /// <summary>
        /// Per-frame step: advances the hit bounce, snapshots the previous bounds, then starts or
        /// continues a resize. A request is latched only when idle. If both flags are set, expand
        /// wins and both are cleared. Requests made mid-resize wait until the current resize ends.
        /// </summary>
        public void UpdatePadSize()
        {
            if (isPadHitAnimationPlaying)
                OnHitAnimationStep();

            lastValidBounds.size = bounds.size;
            lastValidBounds.center = bounds.center;

            if (!sizeChangingInProgress)
            {
                if (expandCommand || shrinkCommand)
                {
                    sizeChangingInProgress = true;
                    expanding = expandCommand;
                    shrinkCommand = false;
                    expandCommand = false;
                }
            }

            if (sizeChangingInProgress)
            {
                if (expanding)
                    ExpandPadLogic();
                else
                    ShrinkPadLogic();

                // The width has changed, so halfWidth and the clamped x are refreshed to keep the
                // resized pad inside the borders.
                halfWidth = bounds.extents.x;
                Vector2 pos = transform.position;
                pos.x = Mathf.Clamp(pos.x, leftBorder + halfWidth, rightBorder - halfWidth);
                transform.position = pos;
            }

            // Same centering as the Bounds getter, written into the field so lastValidBounds
            // copies a centered box next frame.
            Vector2 position = transform.position;
            position.y -= bounds.extents.y;
            bounds.center = position;
        }

        /// <summary>
        /// Called every frame while a resize runs. Implementations change bounds.extents.x and must
        /// clear sizeChangingInProgress when done, or the resize never ends.
        /// </summary>
        protected abstract void ExpandPadLogic();
        protected abstract void ShrinkPadLogic();
        #endregion

        #region Pad collision visual

        /// <summary>
        /// The sound always plays. The visual effect plays only when w of collisionPointAndNormal
        /// is positive, using the wrecking variant for a ballScale of 1 or more.
        /// </summary>
        public virtual void OnHitEffect(Vector4 collisionPointAndNormal, float ballScale)
        {
            padHitSoundObject.Play();

            if (collisionPointAndNormal.w > 0)
            {
                if (ballScale < 1)
                {
                    padHitVisualEffect.Play(collisionPointAndNormal);
                }
                else
                {
                    padHitWreckingBallVisualEffect.Play(collisionPointAndNormal);
                }
            }
        }

        /// <summary>
        /// Starts the bounce only when w is positive and no bounce is running, so hits during a
        /// bounce do not restart it. The wrecking multiplier is chosen only when ballScale equals
        /// exactly 1.
        /// </summary>
        public virtual void OnHitAnimation(Vector4 collisionPointAndNormal, float ballScale)
        {
            if (collisionPointAndNormal.w > 0 && !isPadHitAnimationPlaying)
            {
                padHitAnimationCurveMultiplier = ballScale == 1 ? padHitAnimationCurveMultiplierWrecking : padHitAnimationCurveMultiplierNormal;
                padHitAnimationNormalizedTime = 0;
                isPadHitAnimationPlaying = true;
            }
        }

        protected bool isPadHitAnimationPlaying;

        protected float padHitAnimationCurveMultiplier;
        protected float padHitAnimationNormalizedTime;

        /// <summary>
        /// Offsets the base sprite downward by the curve value times the multiplier. Time advances
        /// by deltaTime / duration and is clamped to 1; the frame that evaluates at exactly 1 sets
        /// the final pose and stops the bounce. Example: duration 0.25 at deltaTime 0.1 evaluates
        /// at 0, 0.4, 0.8 and 1.
        /// </summary>
        protected virtual void OnHitAnimationStep()
        {
            Transform padBaseTransform = padBaseSpriteRenderer.transform;

            Vector3 localPosition = padBaseTransform.localPosition;
            localPosition.y = -padHitAnimationCurve.Evaluate(padHitAnimationNormalizedTime) * padHitAnimationCurveMultiplier;
            padBaseTransform.localPosition = localPosition;

            if (padHitAnimationNormalizedTime == 1f)
                isPadHitAnimationPlaying = false;
            else
            {
                padHitAnimationNormalizedTime += Time.deltaTime / padHitAnimationDuration;
                if (padHitAnimationNormalizedTime > 1f)
                    padHitAnimationNormalizedTime = 1f;
            }
        }
        #endregion

        /// <summary>
        /// Subclass setup hook, called from Initialize before the modules are initialized.
        /// </summary>
        protected virtual void OnInitializePad() { }

        /// <summary>
        /// Destroys the slot material copy made in Initialize.
        /// </summary>
        private void OnDestroy()
        {
            if (powerUpSlotSharedMaterial != null)
                Destroy(powerUpSlotSharedMaterial);
        }
    }
}
