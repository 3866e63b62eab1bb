/*
 * A countdown on a dialog's option (Save Me's "pay with gems"): it runs while the dialog updates it,
 * shows the seconds left, can pause and resume, runs twice as long after the player bought gems,
 * and tells the dialog when the time is up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Titan.Ui
{
	public class DialogOptionTimePressure : MonoBehaviour
	{
		[SerializeField]
		private float duration = 5f;
		[SerializeField]
		private Text txt_timeLeft;

		private float timeLeft;
		private bool isRunning;

		public float TimeLeft { get { return timeLeft; } }

		public void ActivateTimePressure(bool doubleTime)
		{
			timeLeft = doubleTime ? duration * 2f : duration;
			isRunning = true;
			ShowTimeLeft();
		}

		/// <summary>
		/// Counts down one frame; false once the time is up.
		/// </summary>
		public bool UpdateTimePressure()
		{
			if (isRunning)
			{
				timeLeft = Mathf.Max(0f, timeLeft - Time.unscaledDeltaTime);
				isRunning = timeLeft > 0f;
				ShowTimeLeft();
				return isRunning;
			}
			return true;
		}

		public void PauseTimer()
		{
			isRunning = false;
		}

		public void ResumeTimer()
		{
			isRunning = timeLeft > 0f;
		}

		public void EnableOption()
		{
			isRunning = false;
			timeLeft = duration;
			ShowTimeLeft();
		}

		private void ShowTimeLeft()
		{
			txt_timeLeft.text = Mathf.CeilToInt(timeLeft).ToString();
		}
	}
}
