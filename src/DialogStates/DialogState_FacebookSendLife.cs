/*
 * Lets a logged-in Facebook player pick friends from a two-column grid and send each of them a
 * life. Slots are built from the friend list in Awake and matched to it again on every entry by
 * RefreshUserSlots. That method then rebuilds the selected ID list from the slots that remain. The
 * select-all toggle and per-slot clicks go through SetUserCheckmark, which keeps the selected
 * list, its count and the slot checkmarks in step. Send hands the selected IDs to the overridable
 * OnSendOrAsk, and the static TryShow opens the dialog at most once per local calendar day.
 */
using System;
using System.Collections.Generic;
using Titan.Ui;
using Titan.Localization;
using Titan.Managers;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

// ================================================================================================
namespace Titan.DialogStates {
	// ================================================================================================
	
	public class DialogState_FacebookSendLife : DialogState {
		// variables:

		[SerializeField]
		private UiButton btn_close;
		
		[SerializeField]
		private UiButton btn_selectAll;
		
		[SerializeField]
		private UiButton btn_send;

		[SerializeField]
		private Image selectAllCheckmark;

		[SerializeField]
		private RectTransform contentTransform;
		
		[SerializeField]
		private FacebookAskSendLifePlayerSlot playerSlotPrefab;
		
		[SerializeField]
		private ScrollRect scrollRect;
		
		[SerializeField]
		private Text txt_nSelected;
		[SerializeField]
		private LocalizationFontType nSelectedFont;
		[SerializeField]
		private Color color_numberSelected = Color.black;

		/// <summary>
		/// IDs that have had a slot at any point; an ID not yet in here is treated as new and
		/// checked automatically.
		/// </summary>
		private List<string> friendsShown;
		protected List<string> friendsSelected;
		private List<FacebookAskSendLifePlayerSlot> friendSlots;
		/// <summary>
		/// Counters kept next to the lists for the "selected/total" label and the select-all check.
		/// </summary>
		private int numberOfFriends;
		private int numberOfFriendsSelected;
		private int contentElementSize = 140;
		private float timer;
		private const float REFRESH_IMAGES_COOLDOWN = 1f;

		private const string AMOUNT_SELECTED = "GENERIC_AMOUNT_SELECTED";

		// functions:
		// +++++++++++++++++++++++++++++++++++++++

		enum DialogAction_FacebookSendLife {
			Close,
			SelectAll,
			Send
		}
		
		// +++++++++++++++++++++++++++++++++++++++
		
		protected override void Awake() {
			base.Awake();
			
			btn_close.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_FacebookSendLife.Close);
			btn_selectAll.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_FacebookSendLife.SelectAll);
			btn_send.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_FacebookSendLife.Send);

			friendsShown = new List<string>();
			friendsSelected = new List<string>();
			friendSlots = new List<FacebookAskSendLifePlayerSlot>();
			numberOfFriends = 0;
			numberOfFriendsSelected = 0;
			
			FillContent();
			SetContentSize();
			selectAllCheckmark.enabled = false;
		}
		
		public override void OnEnterDialogState() {
			base.OnEnterDialogState();
			RefreshUserSlots();
			// Toggling only when the mark is off means every friend ends up selected after
			// entering.
			if(!selectAllCheckmark.enabled) {
				ToggleSelectAll();
			}
			timer = REFRESH_IMAGES_COOLDOWN;
			txt_nSelected.font = LocalizationManager.Get(nSelectedFont);
		}
		
		public override void UpdateDialogState() {
			base.UpdateDialogState();
			// Adding 1 rather than resetting keeps the leftover fraction, so images refresh about
			// once a second after the first one-second wait.
			if(timer < 0) {
				RefreshUserImages();
				timer++;
			}
			timer -= Time.deltaTime;
		}
		
		public override void HandleUiEvent(object data) {
			if(data is DialogAction_FacebookSendLife) {
				switch((DialogAction_FacebookSendLife)data) {
				case DialogAction_FacebookSendLife.Send:
					OnSendOrAsk();
					GameManager.Instance.CloseCurrentDialog();
					break;
				case DialogAction_FacebookSendLife.Close:
					GameManager.Instance.CloseCurrentDialog();
					break;
				case DialogAction_FacebookSendLife.SelectAll:
					ToggleSelectAll();
					break;
				}
			}
			// A clicked friend slot passes itself as the event data and flips only its own
			// checkmark.
			if(data is FacebookAskSendLifePlayerSlot) {
				FacebookAskSendLifePlayerSlot user = (FacebookAskSendLifePlayerSlot)data;
				bool newStatus = !user.CheckMark.enabled;
				SetUserCheckmark(newStatus, user);
				SetNumberOfFriendsSelectedText();
			}
		}

		private string LocalizationParser_nSelected() {
			string localized = LocalizationManager.Get(AMOUNT_SELECTED);
			// The shared builder is reset before use. Example: 3 of 10 selected in black turns
			// "<n>" into "<color=#000000FF>3/10</color>".
			Utility.StringBuilder.Length = 0;
			Utility.StringBuilder.Append(localized);
			Utility.StringBuilder.Replace("<n>", "<color=#" + ColorUtility.ToHtmlStringRGBA(color_numberSelected) + ">" + numberOfFriendsSelected + "/" + numberOfFriends + "</color>");
			return Utility.StringBuilder.ToString();
		}

		private void SetContentSize() {
			Vector2 size = contentTransform.sizeDelta;
			// Two slots per row: 5 children need 3 rows, so 3 × 140 = 420.
			int height = Mathf.CeilToInt(contentTransform.childCount / 2f) * contentElementSize;
			size.y = height;
			contentTransform.sizeDelta = size;
		}
		
		protected virtual void OnSendOrAsk() {
			FacebookManager.Instance.SendLife(friendsSelected, null);
		}
		
		private void FillContent() {
			List<FacebookUser> friends = FacebookManager.Instance.FacebookFriends;
			if(friends != null) {
				int friendsCount = friends.Count;
				for(int i = 0; i < friendsCount; ++i) {
					if(!friendsShown.Contains(friends[i].FacebookId)) {
						FacebookAskSendLifePlayerSlot slot = Instantiate(playerSlotPrefab);
						slot.SetUser(friends[i]);
						slot.transform.SetParent(contentTransform);
						slot.transform.localScale = Vector3.one;
						friendSlots.Add(slot);
						friendsShown.Add(slot.FacebookID);
						numberOfFriends++;
					}
				}
				
			}
		}
		
		private void SetUserCheckmark(bool value, FacebookAskSendLifePlayerSlot user) {
			if(value) {
				// The ID list and counter change only when the slot's checkmark actually flips, so
				// repeated calls never add an ID twice or throw the count off. Unchecking any slot
				// also clears the select-all mark.
				if(!user.CheckMark.enabled) {
					friendsSelected.Add(user.FacebookID);
					numberOfFriendsSelected++;
				}
			}
			else {
				if(user.CheckMark.enabled) {
					friendsSelected.Remove(user.FacebookID);
					numberOfFriendsSelected--;
				}
				if(selectAllCheckmark.enabled) {
					selectAllCheckmark.enabled = false;
				}
			}
			user.SetCheckmark(value);
		}
		
		private void ToggleSelectAll() {
			selectAllCheckmark.enabled = !selectAllCheckmark.enabled;
			// SetNumberOfFriendsSelectedText then recomputes the select-all mark from the counts,
			// so with no friends it ends up on either way.
			for(int i = 0; i < friendSlots.Count; ++i) {
				SetUserCheckmark(selectAllCheckmark.enabled, friendSlots[i]);
			}
			SetNumberOfFriendsSelectedText();
		}
		
		private void SetNumberOfFriendsSelectedText() {
			if(numberOfFriends == numberOfFriendsSelected) {
				selectAllCheckmark.enabled = true;
			}
			else {
				selectAllCheckmark.enabled = false;
			}
			txt_nSelected.text = LocalizationParser_nSelected();
		}
		
		private void SetUserAndMarkIfNew(FacebookAskSendLifePlayerSlot slot, FacebookUser user) {
			slot.SetUser(user);
			
			// Only IDs never seen before are checked automatically. Known IDs keep whatever
			// RefreshUserSlots restores from friendsSelected afterwards.
			if(!friendsShown.Contains(user.FacebookId)) {
				SetUserCheckmark(true, slot);
				friendsShown.Add(slot.FacebookID);
			}
		}
		
		private void RefreshUserImages() {
			for(int i = 0; i < friendSlots.Count; ++i) {
				friendSlots[i].SetImage(FacebookManager.Instance.GetFacebookFriend(friendSlots[i].FacebookID));
			}
		}
		
		public void RefreshUserSlots() {
			List<FacebookUser> faceFriends = FacebookManager.Instance.FacebookFriends;
			if (faceFriends == null)
				return;

			int friendSlotsCount = friendSlots.Count;
			int faceFriendsCount = faceFriends.Count;
			// Extra slots are destroyed from the front. Example: with 5 slots and 3 friends, two
			// slots are removed, then slots 0 to 2 are given friends 0 to 2 in order.
			if(friendSlotsCount > faceFriendsCount) {
				int toRemove = friendSlotsCount - faceFriendsCount;
				for(int i = 0; i < toRemove; ++i) {
					FacebookAskSendLifePlayerSlot toDestroy = friendSlots[0];
					friendSlots.Remove(toDestroy);
					Destroy(toDestroy.gameObject);
					numberOfFriends--;
				}
				for(int i = 0; i < friendSlots.Count; ++i) {
					SetUserAndMarkIfNew(friendSlots[i], faceFriends[i]);
				}
			}
			else if(friendSlotsCount < faceFriendsCount) {
				for(int i = 0; i < friendSlotsCount; ++i) {
					SetUserAndMarkIfNew(friendSlots[i], faceFriends[i]);
				}
				// New slots are checked through SetUserAndMarkIfNew before they are parented under
				// the content.
				for(int i = friendSlotsCount; i < faceFriendsCount; ++i) {
					FacebookAskSendLifePlayerSlot slot = Instantiate(playerSlotPrefab);
					SetUserAndMarkIfNew(slot, faceFriends[i]);
					slot.transform.SetParent(contentTransform);
					slot.transform.localScale = Vector3.one;
					friendSlots.Add(slot);
					numberOfFriends++;
				}
			}
			else {
				for(int i = 0; i < faceFriendsCount; ++i) {
					SetUserAndMarkIfNew(friendSlots[i], faceFriends[i]);
				}
			}
			
			// Selection is rebuilt from the slots, so IDs of friends no longer listed drop out of
			// friendsSelected and the count matches what remains.
			List<string> newUserList = new List<string>();
			for(int i = 0; i < friendSlots.Count; ++i) {
				FacebookAskSendLifePlayerSlot slot = friendSlots[i];
				if(friendsSelected.Contains(slot.FacebookID)) {
					newUserList.Add(slot.FacebookID);
					SetUserCheckmark(true, slot);
				}
				else {
					SetUserCheckmark(false, slot);
				}
			}
			friendsSelected = newUserList;
			numberOfFriendsSelected = newUserList.Count;
			
			SetNumberOfFriendsSelectedText();
			SetContentSize();
			scrollRect.verticalNormalizedPosition = 1;
		}

		public static void TryShow() {
			Player player = PlayerManager.Instance.CurrentPlayer;
			GameManager gm = GameManager.Instance;
			if(gm.CurrentDialogState == null && FB.IsInitialized && FB.IsLoggedIn) {
				DateTime now = DateTime.Now;
				long lastTryShow = player.LastFacebookSendLifeDialogShown;
				// A stored 0 means the dialog was never shown. Otherwise it opens only when the
				// stored stamp falls on a different local date than now.
				if(lastTryShow == 0) {
					gm.OpenDialog(DialogStateEnum.DialogState_FacebookSendLife);
					// The stamp is written as soon as the dialog is opened, not when it is closed.
					player.LastFacebookSendLifeDialogShown = now.ToBinary();
				}
				else {
					if(DateTime.FromBinary(lastTryShow).Date != now.Date) {
						gm.OpenDialog(DialogStateEnum.DialogState_FacebookSendLife);
						player.LastFacebookSendLifeDialogShown = now.ToBinary();
					}
				}
			}
		}
	}
	
	// ================================================================================================
} // Titan.DialogStates
