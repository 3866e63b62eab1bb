/*
 * On wide screens, hides this object and resizes and moves the death line and its tutorial tip to
 * a fixed width.
 */
using UnityEngine;

namespace Titan.Misc
{
    public class AutoHideSideBarsIfNotNeeded : MonoBehaviour
    {
        [SerializeField]
        private GameObject deathLine = null;

        [SerializeField]
        private GameObject deathLineTutorialTip = null;

        private void Awake()
        {
            // Long side over short side gives the same ratio in portrait and landscape; 2400 by
            // 1080 gives about 2.22.
            float screenWidth = Mathf.Max(Screen.width, Screen.height);
            float screenHeight = Mathf.Min(Screen.width, Screen.height);
            float screenRatio = screenWidth / screenHeight;

            // Above this ratio the side bars are hidden; a 4:3 screen, at 1.33, keeps them.
            if (screenRatio > 1.7677778f)
            {
                gameObject.SetActive(false);

                float deathLineWidth = 6.1458335f;

                // The border comes from the unscaled width, and the scale then uses the width
                // divided by 1.055, giving a left x of about -3.073 and an x scale of about 5.825.
                float leftBorderX = -deathLineWidth/2;
                deathLineWidth /= 1.055f;

                Vector3 deathLineArrowsPosition = deathLine.transform.localPosition;
                deathLineArrowsPosition.x = leftBorderX;
                deathLine.transform.localPosition = deathLineArrowsPosition;

                Vector3 deathLineScale = deathLine.transform.localScale;
                deathLineScale.x = deathLineWidth;
                deathLine.transform.localScale = deathLineScale;
                // The tip gets the same scale as the line, including its y and z.
                deathLineTutorialTip.transform.localScale = deathLineScale;
            }
        }
    }
}
