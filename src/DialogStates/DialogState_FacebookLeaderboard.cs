/*
 * Shows a ranked leaderboard of the player and their Facebook friends, with a bottom plate that
 * slides into place when the dialog opens. Awake collects the slots already placed under the
 * content transform as a minimum pool and puts the current user in slot 0. Each entry rebuilds the
 * list through RefreshFacebookFriends, which sorts players, adds prefab copies to the slot pool as
 * needed and resizes the scroll content. It then restarts the opening animation that
 * UpdateDialogState plays out frame by frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Titan.Managers;
using Titan.Ui;
using UnityEngine;
using UnityEngine.UI;

// ================================================================================================
namespace Titan.DialogStates
{
	// ================================================================================================

	public class DialogState_FacebookLeaderboard : DialogState
	{
		// variables:

		[SerializeField]
		private UiButton btn_close;
		
		[SerializeField]
		private UiButton btn_invite;

		[SerializeField]
		private RectTransform contentTransform;
		[SerializeField]
		private VerticalLayoutGroup content;
		[SerializeField]
		private FacebookLeaderboardPlayerSlot playerSlotPrefab;
		[SerializeField]
		private ScrollRect scrollRect;

		[SerializeField]
		private int contentElementSize = 200;

		private List<FacebookLeaderboardPlayerSlot> playerSlots;
		private List<FacebookUser> players;
		/// <summary>
		/// Number of slots authored under the content transform; the content is never sized below
		/// this many rows.
		/// </summary>
		private int minPlayerSlotsCount;

		[Header("Opening animation")]
		[SerializeField]
		private RectTransform bottomPlate;
		[SerializeField]
		private float bottomPlateOffset;
		[SerializeField]
		private RectTransform bottomPlateMask;
		[SerializeField]
		private float bottomPlateMaskOffset;
		[SerializeField]
		private float openingAnimationDuration = 0.5f;
		[SerializeField]
		private AnimationCurve openingAnimationPositionCurve;
		[SerializeField]
		private float openingAnimationCurveMultiplier = 1;
		private float openingAnimationNormalizedTime;
		private bool isPlaying = false;

		// functions:
		// +++++++++++++++++++++++++++++++++++++++

		enum DialogAction_FacebookLeaderboard
		{
			Close, Invite
		}

		// +++++++++++++++++++++++++++++++++++++++

		protected override void Awake() {
			base.Awake();
			btn_close.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_FacebookLeaderboard.Close);
			btn_invite.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_FacebookLeaderboard.Invite);

			playerSlots = new List<FacebookLeaderboardPlayerSlot>();
			players = new List<FacebookUser>();
			
			// Slot 0 must exist, since the current user is written into it right after this loop.
			minPlayerSlotsCount = contentTransform.childCount;
			for(int i = 0; i < minPlayerSlotsCount; ++i) {
				playerSlots.Add(contentTransform.GetChild(i).GetComponent<FacebookLeaderboardPlayerSlot>());
				playerSlots[i].ClearPanel();
			}
			
			players.Add(FacebookManager.Instance.CurrentUser);
			playerSlots[0].SetUserStats(FacebookManager.Instance.CurrentUser, 1);
		}
		
		public override void OnEnterDialogState() {
			base.OnEnterDialogState();
			RefreshFacebookFriends();
			openingAnimationNormalizedTime = 0;
			float offset = openingAnimationPositionCurve.Evaluate(0) * openingAnimationCurveMultiplier;
			SetOpeningAnimationPosition(offset);
			isPlaying = true;
		}

		private void SortPlayers() {
			// Enumerable.OrderBy is stable, so the second sort orders by MaxLevel ascending and
			// keeps the Stars order among equal levels. The highest MaxLevel ends up last.
			players = players.OrderBy(x => x.Stars).OrderBy(x => x.MaxLevel).ToList();
		}
		
		private void RefreshContentSize(int visibleElementsCount) {
			Vector2 size = contentTransform.sizeDelta;
			int height = visibleElementsCount * contentElementSize;
			size.y = height;
			contentTransform.sizeDelta = size;
			// Example: 5 rows of 200 give a height of 1000 and a bottom padding of 800, one row
			// less than the height.
			content.padding.bottom = height - contentElementSize;
			scrollRect.verticalNormalizedPosition = 1;
		}
		
		public void RefreshFacebookFriends() {
			players.Clear();
			
			players.Add(FacebookManager.Instance.CurrentUser);
			List<FacebookUser> friends = FacebookManager.Instance.FacebookFriends;
			if(friends != null) {
				int friendsCount = friends.Count;
				for(int i = 0; i < friendsCount; ++i) {
					players.Add(friends[i]);
				}
				SortPlayers();
				
				friendsCount++;
				if(friendsCount > playerSlots.Count) {
					for(int i = playerSlots.Count; i < friendsCount; ++i) {
						FacebookLeaderboardPlayerSlot slot = Instantiate(playerSlotPrefab, contentTransform);
						slot.transform.localScale = playerSlotPrefab.transform.localScale;
						slot.transform.SetAsFirstSibling();
						playerSlots.Add(slot);
					}
				}
				
				// Walking backwards and moving each slot to the front leaves the slots in index
				// order, with slot 0 first. Rank counts down from the end: with players A, B, C
				// sorted ascending, A gets rank 3 and C, the last sibling, gets rank 1.
				for(int i = friendsCount - 1; i >= 0; --i) {
					FacebookUser user = players[i];
					playerSlots[i].gameObject.SetActive(true);
					playerSlots[i].SetUserStats(user, friendsCount - i);
					playerSlots[i].transform.SetAsFirstSibling();
				}
				int totalSlots = playerSlots.Count;
				// Spare slots left from a larger earlier list are cleared and moved in front of
				// the filled ones.
				for(int i = friendsCount; i < totalSlots; ++i) {
					playerSlots[i].ClearPanel();
					playerSlots[i].transform.SetAsFirstSibling();
				}
				
				int activeChildren = 0;
				for(int i = 0; i < totalSlots; ++i) {
					if(playerSlots[i].gameObject.activeSelf) {
						activeChildren++;
					}
				}
				
				// Only slots still active after clearing are counted, and the result is raised to
				// the minimum pool size.
				RefreshContentSize(Mathf.Max(activeChildren, minPlayerSlotsCount));
			}
			else {
				// Without a friend list only the current user is shown, at rank 1 in the last
				// sibling position, and slots beyond the minimum pool are hidden.
				int totalSlots = playerSlots.Count;
				for(int i = 1; i < minPlayerSlotsCount; ++i) {
					playerSlots[i].ClearPanel();
					playerSlots[i].transform.SetAsFirstSibling();
				}
				playerSlots[0].SetUserStats(FacebookManager.Instance.CurrentUser, 1);
				playerSlots[0].transform.SetAsLastSibling();
				
				for(int i = minPlayerSlotsCount; i < totalSlots; ++i) {
					playerSlots[i].gameObject.SetActive(false);
				}
				RefreshContentSize(minPlayerSlotsCount);
			}
		}
		
		private void SetOpeningAnimationPosition(float pos) {
			Vector3 nPos = bottomPlate.anchoredPosition;
			nPos.y = bottomPlateOffset + pos;
			bottomPlate.anchoredPosition = nPos;

			nPos = bottomPlateMask.anchoredPosition;
			nPos.y = bottomPlateMaskOffset + pos;
			bottomPlateMask.anchoredPosition = nPos;
		}
		
		public override void UpdateDialogState() {
			base.UpdateDialogState();
			if(isPlaying) {
				float offset = openingAnimationPositionCurve.Evaluate(openingAnimationNormalizedTime) * openingAnimationCurveMultiplier;
				SetOpeningAnimationPosition(offset);
				
				// The clamp below makes the time reach exactly 1, so this check stops playback
				// right after the curve's end value has been applied.
				if(openingAnimationNormalizedTime == 1) {
					isPlaying = false;
				}
				else {
					// Example: a duration of 0.5 at 60 frames per second adds about 0.033 a frame,
					// so the slide takes around 30 frames.
					openingAnimationNormalizedTime += Time.deltaTime / openingAnimationDuration;
					if(openingAnimationNormalizedTime > 1) {
						openingAnimationNormalizedTime = 1;
					}
				}
			}
		}

		public override void HandleUiEvent(object data)
		{
			if(data is DialogAction_FacebookLeaderboard) {
				switch((DialogAction_FacebookLeaderboard)data) {
				case DialogAction_FacebookLeaderboard.Close:
					GameManager.Instance.CloseCurrentDialog();
					break;
				case DialogAction_FacebookLeaderboard.Invite:
					FacebookManager.Instance.OpenInviteFriendsWindow();
					break;
				}
			}
		}
	}

	// ================================================================================================
} // Titan.DialogStates
