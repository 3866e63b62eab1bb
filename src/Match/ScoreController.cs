/*
 * Shows floating score and label texts that rise, scale and fade along animation curves and then
 * disappear. Each StartNewScoreAnimation pulls a text from a stack-based pool and adds it to an
 * active list; the pool clones the template under the same parent only when it is empty. Update
 * advances every active text and returns finished ones to the pool, and Reset returns all active
 * texts at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Titan.Match
{
    using Localization;
    public class ScoreController : MonoBehaviour
    {
        #region Polymorphic private variables
        [SerializeField]
        private UnityEngine.UI.Text scoreTextTemplate = default;
        [SerializeField]
        private AnimationCurve alphaAC = default;
        [SerializeField]
        private AnimationCurve scaleAC = default;
        [SerializeField]
        private AnimationCurve positionAC = default;
        [SerializeField]
        private LocalizationFontType nameFontType = LocalizationFontType.Font_2;
        #endregion

        #region Private variables
        private ScoreTextPool scoreTextPool;
        private List<ScoreText> activeScoreTextList;
        #endregion

        #region Unity methods
        private void Awake()
        {
            scoreTextPool = new ScoreTextPool(scoreTextTemplate, alphaAC, scaleAC, positionAC);
            activeScoreTextList = new List<ScoreText>();
        } // Awake

        private void Update()
        {
            for (int i = 0; i < activeScoreTextList.Count; i++)
            {
                // Update returns true once a text has finished. Removing it and stepping i back
                // keeps the next entry from being skipped.
                if (activeScoreTextList[i].Update() == true)
                {
                    scoreTextPool.Put(activeScoreTextList[i]);
                    activeScoreTextList.RemoveAt(i);
                    i--;
                }
            }
        } // Update
        #endregion
        
        #region Public methods
        public void Reset()
        {
            // Returns each text to the pool, which hides it, before the list is emptied.
            for (int i = 0; i < activeScoreTextList.Count; i++)
            {
                scoreTextPool.Put(activeScoreTextList[i]);
            }
            activeScoreTextList.Clear();
        } // Reset

        public void StartNewScoreAnimation(Vector3 position, int brickValue)
        {
            ScoreText score = scoreTextPool.Pull();
            score.StartAnimating(position, brickValue);
            activeScoreTextList.Add(score);
        } // StartNewScoreAnimation

        public void StartNewScoreAnimation(Vector3 position, string description)
        {
            ScoreText score = scoreTextPool.Pull();
            score.StartAnimating(position, description, nameFontType);
            activeScoreTextList.Add(score);
        } // StartNewScoreAnimation
        #endregion

        #region Subclasses
        /// <summary>
        /// Reuses ScoreText objects, so each floating text is instantiated only once; the pool
        /// grows whenever more texts are needed at the same time.
        /// </summary>
        private class ScoreTextPool
        {
            private Stack<ScoreText> scoreTextPool;
            private UnityEngine.UI.Text scoreTextTemplate;
            private AnimationCurve alphaAC;
            private AnimationCurve scaleAC;
            private AnimationCurve positionAC;

            public ScoreTextPool(UnityEngine.UI.Text scoreTextTemplate, AnimationCurve alphaAC, AnimationCurve scaleAC, AnimationCurve positionAC)
            {
                scoreTextPool = new Stack<ScoreText>(10);
                this.scoreTextTemplate = scoreTextTemplate;
                this.alphaAC = alphaAC;
                this.scaleAC = scaleAC;
                this.positionAC = positionAC;
            }

            public ScoreText Pull()
            {
                if (scoreTextPool.Count > 0)
                    return scoreTextPool.Pop();
                else
                    return new ScoreText(scoreTextTemplate, alphaAC, scaleAC, positionAC);
            }

            public void Put(ScoreText scoreText)
            {
                // Reset moves the text off-screen and shrinks it to nothing, so a pooled text
                // stays invisible until StartAnimating restores its scale and position.
                scoreTextPool.Push(scoreText);
                scoreText.Reset();
            }
        }

        private class ScoreText
        {
            #region Private variables
            private float normalizedAnimationTime;
            /// <summary>
            /// Seconds for a full animation; number texts pick a random length on each start, and
            /// labels use 1 s.
            /// </summary>
            private float animationLength = 1.0f;

            private UnityEngine.UI.Text text;
            private AnimationCurve alphaAC;
            private AnimationCurve scaleAC;
            private AnimationCurve positionAC;
            private Vector3 startPos;
            #endregion

            #region Constructors
            public ScoreText(UnityEngine.UI.Text scoreText, AnimationCurve alphaAC, AnimationCurve scaleAC, AnimationCurve positionAC)
            {
                // The clone is placed under the template's parent with its local layout kept, so
                // it draws in the same canvas.
                text = Object.Instantiate(scoreText);
                text.transform.SetParent(scoreText.transform.parent, false);
                this.alphaAC = alphaAC;
                this.scaleAC = scaleAC;
                this.positionAC = positionAC;
            }
            #endregion

            #region Public methods
            public void Reset()
            {
                text.transform.localScale = Vector2.zero;
                text.rectTransform.anchoredPosition = new Vector2(1500, 0);
            }

            /// <summary>
            /// Applies the curves first and advances afterwards, so the final frame is drawn with
            /// the curves at exactly 1 before completion is reported.
            /// </summary>
            public bool Update()
            {
                Color alphaValue = text.color;
                alphaValue.a = alphaAC.Evaluate(normalizedAnimationTime);
                text.color = alphaValue;
                text.transform.localScale = Vector3.one * scaleAC.Evaluate(normalizedAnimationTime);
                // Rises from the start point by half a world unit times the curve value.
                text.transform.position = startPos + Vector3.up * 0.5f * positionAC.Evaluate(normalizedAnimationTime);

                if (normalizedAnimationTime == 1.0f)
                    return true;
                else
                {
                    // Example: a 0.8 s animation with 0.016 s frames adds 0.02 per frame; clamping
                    // to 1 lets the equality check above end it.
                    normalizedAnimationTime += Time.deltaTime / animationLength;
                    if (normalizedAnimationTime > 1.0f)
                        normalizedAnimationTime = 1.0f;
                    return false;
                }
            }

            public void StartAnimating(Vector3 position, int brickValue)
            {
                // A random length between 0.65 and 1 s staggers texts that are spawned together.
                animationLength = Random.Range(0.65f, 1.0f);
                text.transform.localScale = Vector2.one;
                text.text = brickValue.ToString();
                normalizedAnimationTime = 0;
                position.z = -1f;
                text.transform.position = position;
                startPos = position;
            }

            public void StartAnimating(Vector3 position, string description, LocalizationFontType fontType)
            {
                animationLength = 1f;
                text.transform.localScale = Vector2.one;
                text.text = description;
                // Labels also switch to the configured localized font; number texts keep whatever
                // font they already had.
                text.font = LocalizationManager.Get(fontType);
                normalizedAnimationTime = 0;
                position.z = -1f;
                text.transform.position = position;
                startPos = position;
            }
            #endregion
        }
        #endregion
    } // ScoreController
}
