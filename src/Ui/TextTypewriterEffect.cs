/*
 * Types out a Text a slice at a time. StartAnimating measures how many lines the full string wraps
 * to and then clears it. Update grows the shown prefix by charsPerSecond of unscaled time and pads
 * it with newlines to that line count. StopAnimating shows the full text and fires
 * onTypewriterEnd.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Titan.Ui
{
    public class TextTypewriterEffect : MonoBehaviour
    {
        [SerializeField]
        Text uiText;
        [SerializeField]
        float charsPerSecond = 80;
        [SerializeField]
        UnityEvent onTypewriterEnd;

        float animationTime;
        string text = string.Empty;
        bool isAnimating;
        int oldLength;
        int numberOfLines;

        public Text Text
        {
            get
            {
                return uiText;
            }
        }

        void Update()
        {
            if (isAnimating)
            {
                // For example, at 80 characters per second after 0.5 s, 40 characters show. Once
                // the count reaches the text length, StopAnimating finishes the text.
                int length = (int)(animationTime * charsPerSecond);

                if (length >= text.Length)
                {
                    StopAnimating();
                    return;
                }

                int offset;
                int l = Mathf.Min(length, text.Length);

                // Frames where the prefix has not grown skip the forced canvas update and text
                // rebuild.
                if (l > oldLength)
                {
                    string word;
                    word = text.Substring(0, l);

                    uiText.text = word;
                    // The forced update makes lineCount reflect the prefix just assigned. The
                    // missing lines are then padded, so the text keeps its full height as lines
                    // fill.
                    Canvas.ForceUpdateCanvases();
                    offset = numberOfLines - uiText.cachedTextGenerator.lineCount;

                    for (int i = 0; i < offset; ++i)
                    {
                        word += "\n";
                    }

                    uiText.text = word;
                    oldLength = l;
                }

                animationTime += Time.unscaledDeltaTime;
            }
        }

        public void StartAnimating(string text)
        {
            this.text = text;

            animationTime = 0;
            oldLength = 0;

            isAnimating = true;

            uiText.gameObject.SetActive(true);
            uiText.text = text;
            Canvas.ForceUpdateCanvases();

            numberOfLines = uiText.cachedTextGenerator.lineCount;

            uiText.text = string.Empty;
        }

        /// <summary>
        /// Only acts while animating, so a repeated call neither rewrites the text nor fires the
        /// event again.
        /// </summary>
        public void StopAnimating()
        {
            if (isAnimating)
            {
                uiText.text = text;
                isAnimating = false;

                if (onTypewriterEnd != null)
                {
                    onTypewriterEnd.Invoke();
                }
            }
        }
    }
}
