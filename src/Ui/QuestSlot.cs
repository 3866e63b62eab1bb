/*
 * Shows one quest in a list: its description, the reward icon and amount, a progress bar, a
 * completion checkmark or a countdown to the next quest. RefreshSlot hides every part and resets
 * the animation state, then turns on the views that fit the quest's state.
 * UpdateTransitionAnimation is called repeatedly by its owner for quests flagged to animate
 * completion; it pops the checkmark in and plays the reward sound that RefreshSlot chose, so
 * RefreshSlot must run first. SetTimeLeft shows a string that is already formatted.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Localization;
using Titan.Managers;
using Titan.Match;
using Titan.Audio;
using System.Text;

namespace Titan.Ui
{
	public class QuestSlot : MonoBehaviour
	{
		[SerializeField] GameObject activeOrCompletedView = null;

		[SerializeField] Text txt_description = null;
		[SerializeField] GameObject checkmark = null;

		[SerializeField] RectTransform rewardView = null;
		[SerializeField] GameObject coin = null;
		[SerializeField] GameObject gem = null;
		[SerializeField] Text txt_rewardAmount = null;

		[SerializeField] Color gemRewardColor = Color.black;
		[SerializeField] Color coinRewardColor = Color.black;
		
		[SerializeField] RectTransform transform_progressBar = null;
		[SerializeField] RectTransform transform_progress = null;
		[SerializeField] Text txt_progress = null;

		

		[SerializeField] GameObject nextInView = null;
		[SerializeField] Text txt_nextInTime = null;

		[SerializeField] LocalizationFontType questDescriptionFontType = default(LocalizationFontType);

		/// <summary>
		/// Localization keys; each fetched text holds an &lt;n&gt; placeholder that
		/// SetDescriptionText replaces with the quest's needed amount.
		/// </summary>
		const string BREAKOUT_QUEST_DESTROY_N_BRICKS = "BREAKOUT_QUEST_DESTROY_N_BRICKS";
		const string BREAKOUT_QUEST_REACH_ROUND_N = "BREAKOUT_QUEST_REACH_ROUND_N";
		const string BREAKOUT_QUEST_COLLECT_N_GUNS = "BREAKOUT_QUEST_COLLECT_N_GUNS";
		const string BREAKOUT_QUEST_COLLECT_N_WRECKING_BALL = "BREAKOUT_QUEST_COLLECT_N_WRECKING_BALL";
		const string BREAKOUT_QUEST_COLLECT_N_FIREBALL = "BREAKOUT_QUEST_COLLECT_N_FIREBALL";
		const string BREAKOUT_QUEST_COLLECT_N_ELECTRIC_BALL = "BREAKOUT_QUEST_COLLECT_N_ELECTRIC_BALL";
		const string BREAKOUT_QUEST_COLLECT_N_SLOW = "BREAKOUT_QUEST_COLLECT_N_SLOW";
		const string BREAKOUT_QUEST_COLLECT_N_EXPAND_PAD = "BREAKOUT_QUEST_COLLECT_N_EXPAND_PAD";
		const string BREAKOUT_QUEST_COLLECT_N_MULTIBALL = "BREAKOUT_QUEST_COLLECT_N_MULTIBALL";
		const string BREAKOUT_QUEST_SCORE_N_POINTS = "BREAKOUT_QUEST_SCORE_N_POINTS";

		float timer = 0f;
		Quest quest = null;

		public Quest Quest
		{
			get { return quest; }
			set { quest = value; }
		}


		[SerializeField] AudioObject coinAO = null;
		[SerializeField] AudioObject gemAO = null;


		public void RefreshSlot(bool showTime)
		{
			SetDescriptionText();

			txt_rewardAmount.text = "x " + quest.QuestRewardAmount;

			// DEACTIVATE ALL 
			nextInView.SetActive(false);
			rewardView.gameObject.SetActive(false);
			coin.SetActive(false);
			gem.SetActive(false);
			activeOrCompletedView.SetActive(false);
			transform_progressBar.gameObject.SetActive(false);
			checkmark.SetActive(false);

			// Restores the scales that UpdateTransitionAnimation may have enlarged.
			checkmark.transform.localScale = Vector3.one;

			rewardView.transform.localScale = Vector3.one;

			// SET DESCRIPTION TEXT ALPHA TO FULL
			Color textColor = txt_description.color;
			textColor.a = 1f;
			txt_description.color = textColor;

			// RESET ANIMATION FIELDS
			timer = 0;
			transitionAnimationNormalizedTime = 0;
			// The 0.35 s delay restarts on each refresh, so a delayed transition waits again.
			delayTimer = TRANSITION_DELAY;

			Vector2 rewardAmountPosition = rewardView.anchoredPosition;

			// Single-digit rewards shift the reward view 15 units right; rewards of two or more
			// digits sit at 0.
			if (quest.QuestRewardAmount < 10)
			{
				rewardAmountPosition.x = 15;
			}
			else
			{
				rewardAmountPosition.x = 0;
			}

			rewardView.anchoredPosition = rewardAmountPosition;


			if (showTime)
			{
				nextInView.SetActive(true);
			}
			else
			{
				// A completed quest shows only the checkmark unless its completion animation is
				// pending; in that case it falls into the else branch and keeps showing the reward
				// and progress until UpdateTransitionAnimation swaps in the checkmark.
				if (quest.QuestCompleted && !quest.AnimateCompleteTransition)
				{
					activeOrCompletedView.SetActive(true);
					checkmark.SetActive(true);
				}
				else
				{
					activeOrCompletedView.SetActive(true);
					rewardView.gameObject.SetActive(true);

					// ScorePoints and ReachLevel quests get no progress bar.
					if (quest.QuestType != Quest.QuestType_ENUM.ScorePoints && quest.QuestType != Quest.QuestType_ENUM.ReachLevel)
					{
						transform_progressBar.gameObject.SetActive(true);

						// Bar width is the completed fraction times the full width; for example, 3
						// / 10 on a 200-wide bar gives 60.
						txt_progress.text = quest.CurrentAmount + " / " + quest.AmountNeeded;

						// PROGRESS BAR LENGTH SETTING  
						transform_progress.sizeDelta = new Vector2(((float)quest.CurrentAmount / (float)quest.AmountNeeded) * transform_progressBar.sizeDelta.x, transform_progress.sizeDelta.y);
					}

					if (quest.QuestRewardType == Quest.QuestRewardType_ENUM.Coin)
					{
						coin.SetActive(true);
						txt_rewardAmount.color = coinRewardColor;

						// The sound chosen here is the one UpdateTransitionAnimation plays; a
						// refresh that shows only the time or only the checkmark leaves the
						// previous choice in place.
						rewardAO = coinAO;
					}
					else
					{
						gem.SetActive(true);
						txt_rewardAmount.color = gemRewardColor;

						rewardAO = gemAO;
					}
				}

				if (quest.QuestCompleted)
				{
					// Completed quests, including ones still animating, have their description
					// dimmed to 70% opacity.
					Color color = txt_description.color;
					color.a = 0.7f;
					txt_description.color = color;
				}
			}
		}

		void SetDescriptionText()
		{
			// The font is set from the localization font type before the text is filled in.
			txt_description.font = LocalizationManager.Get(questDescriptionFontType);

			string descriptionString = string.Empty;

			if (quest.QuestType == Quest.QuestType_ENUM.DestroyBricks)
			{
				descriptionString = LocalizationManager.Get(BREAKOUT_QUEST_DESTROY_N_BRICKS);
			}
			else if (quest.QuestType == Quest.QuestType_ENUM.ReachLevel)
			{
				descriptionString = LocalizationManager.Get(BREAKOUT_QUEST_REACH_ROUND_N);
			}
			else if (quest.QuestType == Quest.QuestType_ENUM.CollectGun)
			{
				descriptionString = LocalizationManager.Get(BREAKOUT_QUEST_COLLECT_N_GUNS);
			}
			else if (quest.QuestType == Quest.QuestType_ENUM.CollectWreckingBall)
			{
				descriptionString = LocalizationManager.Get(BREAKOUT_QUEST_COLLECT_N_WRECKING_BALL);
			}
			else if (quest.QuestType == Quest.QuestType_ENUM.CollectFireBall)
			{
				descriptionString = LocalizationManager.Get(BREAKOUT_QUEST_COLLECT_N_FIREBALL);
			}
			else if (quest.QuestType == Quest.QuestType_ENUM.CollectElectricBall)
			{
				descriptionString = LocalizationManager.Get(BREAKOUT_QUEST_COLLECT_N_ELECTRIC_BALL);
			}
			else if (quest.QuestType == Quest.QuestType_ENUM.CollectSlow)
			{
				descriptionString = LocalizationManager.Get(BREAKOUT_QUEST_COLLECT_N_SLOW);
			}
			else if (quest.QuestType == Quest.QuestType_ENUM.CollectExpandPad)
			{
				descriptionString = LocalizationManager.Get(BREAKOUT_QUEST_COLLECT_N_EXPAND_PAD);
			}
			else if (quest.QuestType == Quest.QuestType_ENUM.CollectMultiball)
			{
				descriptionString = LocalizationManager.Get(BREAKOUT_QUEST_COLLECT_N_MULTIBALL);
			}
			else if (quest.QuestType == Quest.QuestType_ENUM.ScorePoints)
			{
				descriptionString = LocalizationManager.Get(BREAKOUT_QUEST_SCORE_N_POINTS);
			}
			else
			{
				// Any quest type not listed shows this fixed error text instead of a localized
				// string.
				descriptionString = "======= ERROR =======\nNO QUEST TYPE FOUND";
			}
			// The shared builder is cleared before reuse, and the finished text is stored on the
			// quest as well as shown.
			Utility.StringBuilder.Length = 0;
			var stringBuilder = Utility.StringBuilder.Append(descriptionString).Replace("<n>", quest.AmountNeeded.ToString());
			quest.QuestDescriptionText = stringBuilder.ToString();
			txt_description.text = quest.QuestDescriptionText;
		}

		#region UpdateTransitionAnimation

		[SerializeField] float checkmarkAnimationDuration = 0.5f;
		[SerializeField] float checkmarkAnimationMultiplier = 5;
		[SerializeField] AnimationCurve checkmarkScaleCurve = null;
		float transitionAnimationNormalizedTime;
		AudioObject rewardAO;
		readonly float TRANSITION_DELAY = 0.35f;
		float delayTimer;

		public void UpdateTransitionAnimation(bool useDelay = false)
		{
			// With useDelay, calls only count down delayTimer until it reaches zero.
			if (useDelay && delayTimer > 0)
			{
				delayTimer -= Time.deltaTime;
				return;
			}

			// An inactive checkmark marks the first animated frame; the reward and progress views
			// are swapped for the checkmark and the sound plays once.
			if (!checkmark.activeSelf)
			{
				checkmark.SetActive(true);
				rewardView.gameObject.SetActive(false);
				transform_progressBar.gameObject.SetActive(false);
				rewardAO.Play();
			}

			float normalisedValue = checkmarkScaleCurve.Evaluate(transitionAnimationNormalizedTime);
			// The curve value is scaled and offset by 1, so a curve value of 0 gives normal size;
			// 0.2 * 5 + 1 gives double size.
			float scaleAmount = normalisedValue * checkmarkAnimationMultiplier + 1;

			Vector3 scale = (Vector3.one * scaleAmount);

			checkmark.transform.localScale = scale;
			
			// Once the time is clamped to 1, the next call clears the quest's flag and keeps the
			// checkmark at the curve's final scale.
			if(transitionAnimationNormalizedTime == 1f)
			{
				quest.AnimateCompleteTransition = false;
				return;
			}

			// Advances by deltaTime over the duration, so the default 0.5 takes about half a
			// second; the clamp makes the exact check above succeed.
			transitionAnimationNormalizedTime += Time.deltaTime / checkmarkAnimationDuration;
			if(transitionAnimationNormalizedTime > 1f)
			{
				transitionAnimationNormalizedTime = 1f;
			}

		}

		#endregion

		public void SetTimeLeft(string timeLeft)
		{
			txt_nextInTime.text = timeLeft;
		}

	}
}
