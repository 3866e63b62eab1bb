/*
 * Tracks chains of brick destructions: each AddCombo within 0.7 s of the last one extends the
 * chain and adds a growing bonus to the score. UpdateComboController is a plain public method, not
 * a Unity message, so its owner must call it each frame. While a chain lives it scales the counter
 * text, and it ends the chain when the timer runs out. Ending a chain of 5 or more starts a
 * one-second combo word animation, with a sound chosen by the highest threshold reached.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Audio;
using Titan.Managers;
using Titan.Localization;

namespace Titan.Match
{
    public class ComboController : MonoBehaviour
    {
        //1) When player destroys a brick, we call AddCombo
        //2) Every frame, we check if combo related animations (combo text and word animations) should be updated, if yes, we call Update methods
        //3) When combo timer runs out, ResetCombo is called, animations continue
        //4) When animations finish, the animation logic is turned off
        //when a new combo comes in the middle of animations, animation text change and new animations 


        #region Polymorphic private variables
        [SerializeField]
        private UnityEngine.UI.Text comboText = default;
        [SerializeField]
        private Image comboWord = default;
        [SerializeField]
        private AnimationCurve scaleAC = default;
        [SerializeField]
        private AnimationCurve scale2AC = default;
        [SerializeField]
        private AnimationCurve transparencyAC = default;
        [SerializeField]
        private AnimationCurve posYAC = default;

        [SerializeField]
        private AudioObject audio_combo_1 = default;
        [SerializeField]
        private AudioObject audio_combo_2 = default;
        [SerializeField]
        private AudioObject audio_combo_3 = default;
        [SerializeField]
        private AudioObject audio_combo_4 = default;
        [SerializeField]
        private AudioObject audio_combo_5 = default;
        #endregion

        #region Constants
        private const int scoreTreshold = 3; //min = 3

        private const float comboTimeTreshold = 0.7f;
        private const float comboWordAnimationTime = 1.0f;
        private readonly int[] comboTresholds = new int[5] { 5, 8, 11, 15, 20 }; // no '0' word, up until 20
        #endregion

        #region Private variables
        private float timer;
        private float comboWordTimer;

        private bool isComboRunning;
        private bool isComboWordRunning;

        private int comboCount;
        private int currentComboValue;

        private const int comboValueIncrement = 20;
        #endregion

        #region Unity methods
        private void Awake()
        {
            comboText.enabled = true;
            comboWord.gameObject.SetActive(true);
            // Both elements stay enabled; they are hidden by zero scale, which the update code
            // raises later.
            comboText.transform.localScale = Vector3.zero;
            comboWord.transform.localScale = Vector3.zero;
        } // Awake
        #endregion

        #region External methods
        public void AddCombo(BrickType type, int brickValue)
        {
            // Each brick restarts the full window instead of adding time to it.
            timer = comboTimeTreshold;
            comboCount++;

            if (!isComboRunning)
                isComboRunning = true;

            // The bonus grows by 20 per brick in a chain: bricks worth 10 each add 10, 30, 50 and
            // so on to the score.
            LevelManager.Instance.MatchStatTracker.Score += (currentComboValue + brickValue);
            currentComboValue += comboValueIncrement;

            // The count text is updated only from the third brick on, and UpdateComboController
            // likewise only scales it up from 3.
            if (comboCount >= scoreTreshold)
                comboText.text = comboCount.ToString();
        } // AddCombo
        #endregion

        #region Update methods
        public void UpdateComboController()
        {
            if (isComboRunning)
            {
                // The timer can end slightly negative; the chain ends on the first call after it
                // reaches zero.
                if (timer <= 0)
                    ResetCombo();
                else
                {
                    if (comboCount >= 3)
                    {
                        // Larger chains draw bigger text. A count of 11 gives InverseLerp(3, 20,
                        // 11) = 8/17 ≈ 0.47, so the curve value is multiplied by about 1.47; at 20
                        // or more the multiplier is 2, since InverseLerp clamps.
                        float normalizedSize = Mathf.InverseLerp(3f, 20f, comboCount);
                        // The curve is sampled by the elapsed fraction of the window: 0 right
                        // after a brick and 1 as the window expires.
                        comboText.transform.localScale = Vector3.one * 
                            scaleAC.Evaluate(1 - Mathf.InverseLerp(0f, comboTimeTreshold, timer)) * (1 + normalizedSize);
                    }

                    timer -= Time.deltaTime;
                }
            }

            if (isComboWordRunning)
            {
                if (comboWordTimer <= 0)
                {
                    comboWord.transform.localScale = Vector3.zero;
                    isComboWordRunning = false;
                }

                // Runs from 0 to 1 over the word's second; InverseLerp clamps, so the last frame
                // samples the curves at 1.
                float normalizedTime = 1 - Mathf.InverseLerp(0f, comboWordAnimationTime, comboWordTimer);
                Color alphaValue = comboWord.color;
                alphaValue.a = transparencyAC.Evaluate(normalizedTime);
                comboWord.color = alphaValue;
                comboWord.transform.localScale = Vector3.one * scale2AC.Evaluate(normalizedTime);
                Vector3 newColPos = comboWord.rectTransform.localPosition;
                // The vertical position is the curve value times 20, added to a base of 350 in
                // local units.
                newColPos.y = posYAC.Evaluate(normalizedTime) * 20 + 350;
                comboWord.rectTransform.localPosition = newColPos;

                comboWordTimer -= Time.deltaTime;
            }
        } // UpdateComboController
        #endregion

        #region Private methods
        private void StartAnimatingComboWords(int wordId)
        {
            if (wordId == 0)
                audio_combo_1.Play();
            else if (wordId == 1)
                audio_combo_2.Play();
            else if (wordId == 2)
                audio_combo_3.Play();
            else if (wordId == 3)
                audio_combo_4.Play();
            else if (wordId == 4)
                audio_combo_5.Play();

            comboWordTimer = comboWordAnimationTime;
            comboWord.transform.localScale = Vector3.one;
            isComboWordRunning = true;
            comboWord.sprite = LocalizationManager.LocalizationImageContainer.GetComboSprite(wordId);
            comboWord.SetNativeSize();
            // A random tilt of 0–10° varies how each word appears.
            comboWord.rectTransform.localRotation = Quaternion.Euler(0, 0, Random.Range(0f, 10f));
        } // StartAnimatingComboWords

        /// <summary>
        /// Unlike ResetCombo, this clears the chain without awarding a word, and it also stops any
        /// word animation in progress.
        /// </summary>
        public void Reset()
        {
            isComboRunning = false;
            comboCount = 0;
            currentComboValue = 0;
            comboText.transform.localScale = Vector3.zero;

            isComboWordRunning = false;
            comboWord.transform.localScale = Vector3.zero;
        } // Reset

        private void ResetCombo()
        {
            // Scans from the top threshold down so the highest one reached wins: a chain of 12
            // passes 11 and plays word 2.
            for (int i = comboTresholds.Length - 1; i >= 0; i--)
            {
                if (comboCount >= comboTresholds[i])
                {
                    StartAnimatingComboWords(i);
                    break;
                }
            }

            isComboRunning = false;
            comboCount = 0;
            currentComboValue = 0;
            comboText.transform.localScale = Vector3.zero;
        } // ResetCombo
        #endregion
    } // ComboController
}
