/*
 * Draws a two-point lightning line from a moving origin to an end point. It animates by shifting
 * the material's texture offset through numberOfFrames vertical rows. Play parents it to the
 * origin, sets both ends and shows frame 0. The owner must call UpdateLightningController every
 * frame, since this class has no Update. That call advances one row per frameLength seconds of
 * scaled time. It stops after the last row, or at once when time scale is zero, restoring the
 * original parent and hiding the line. The static flag is set while any instance updates and is
 * only cleared through its setter.
 */
namespace Titan.Match.VisualEffects
{
    using UnityEngine;

    public class LightningController : MonoBehaviour
    {
        [SerializeField]
        private LineRenderer lineRenderer;

        [SerializeField]
        private Material lightningMaterial;

        private bool isPlaying;
        private float animationTimer;
        private int frameCounter;

        private Transform originTransform;
        private Transform originalParent;

        private bool isInitialized;

        /// <summary>
        /// Row count of the texture strip; it drives both the tiling and the offset step.
        /// </summary>
        private int numberOfFrames = 4;
        public float frameLength = 0.5f;

        public bool IsPlaying
        {
            get
            {
                return isPlaying;
            }
        }

        private static bool isLightningControllerPlaying = false;

        public static bool IsLightningControllerPlaying
        {
            get
            {
                return isLightningControllerPlaying;
            }
            set
            {
                isLightningControllerPlaying = value;
            }
        }

        private void Initialize()
        {

            originalParent = transform.parent;

            // The material is copied so that offset changes affect only this line; the field then
            // refers to the copy.
            lightningMaterial = Instantiate(lightningMaterial);
            lineRenderer.sharedMaterial = lightningMaterial;
            // Shows one row of the strip: with 4 frames, the vertical scale is 0.25.
            lightningMaterial.mainTextureScale = new Vector2(1, 1f / numberOfFrames);

            isInitialized = true;
        }

        public void Play(Transform originTransform, Vector3 endPoint)
        {
            if (!isInitialized)
            {
                Initialize();
            }

            transform.SetParent(originTransform);
            this.originTransform = originTransform;

            lineRenderer.enabled = true;

            lineRenderer.SetPosition(0, originTransform.position);
            lineRenderer.SetPosition(1, endPoint);

            isPlaying = true;

            gameObject.SetActive(true);

            // Each frame lasts until the timer drops below zero. With frameLength 0.5 and 4
            // frames, the bolt runs for about 2 seconds before the counter reaches 4 and it stops.
            animationTimer = frameLength;
            frameCounter = 0;
            SetFrame(frameCounter);
        }

        public void UpdateLightningController()
        {
            if (isPlaying)
            {
                // A zero time scale would freeze the timer, so the bolt is stopped instead.
                if (Time.timeScale <= 0f)
                {
                    Stop();
                    return;
                }
                isLightningControllerPlaying = true;
                // Start point follows the origin each update, while the end point stays where Play
                // set it.
                lineRenderer.SetPosition(0, originTransform.position);

                if (animationTimer < 0)
                {
                    frameCounter++;
                    if (frameCounter >= numberOfFrames)
                    {
                        Stop();
                        return;
                    }
                    animationTimer += frameLength;
                }

                SetFrame(frameCounter);

                animationTimer -= Time.deltaTime;
            }
        }

        private void Stop()
        {
            // The parent is restored only if Initialize recorded a parent.
            if (originalParent != null)
            {
                transform.SetParent(originalParent);
            }

            isPlaying = false;
            lineRenderer.enabled = false;
        }

        /// <summary>
        /// Initializes first so that a reset before any Play still restores the parent and hides
        /// the line.
        /// </summary>
        public void OnReset()
        {
            if (!isInitialized)
            {
                Initialize();
            }
            Stop();
        }

        private void SetFrame(int frameIndex)
        {
            // Offset is frameIndex / numberOfFrames; for example, frame 2 of 4 gives 0.5.
            lightningMaterial.mainTextureOffset = new Vector2(0, frameIndex * (1f / numberOfFrames));
        }
    }
}
