/*
 * Drives the settings dialog. Awake binds each UiButton field to a DialogAction_Settings value,
 * caches the home UI controller and the current player, sets the check marks from the player's
 * flags, hides platform-specific panels and sizes the scroll content from the rows left active.
 * OnEnterDialogState runs on each opening: it scrolls to the top and refreshes the Google Play and
 * Facebook labels and the check marks. While the dialog is open, UpdateDialogState keeps the
 * Facebook label in step with login status. HandleUiEvent receives the bound values and toggles
 * audio, notifications, the magnetic pad, language and account connections, reading the player's
 * flags back into the check marks after each change.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Titan.GameStates;
using Titan.Managers;
using Titan.Ui;
using Titan.Match;
using Titan.Localization;

using Facebook.Unity;

namespace Titan.DialogStates
{
	public class DialogState_Settings : DialogState
	{
		/// <summary>
		/// Values bound to the buttons in Awake and received back as data by HandleUiEvent; each
		/// member is bound to one button.
		/// </summary>
		private enum DialogAction_Settings
		{
			Close,
			GameCenter,
			FacebookConnect,
			Music,
			SoundFX,
			Notifications,
			PrivacyPolicy,
			Contact,
			MagneticPad,
			LanguageNext,
			LanguagePrevious,
			IOS_RestorePurchases,
		}
		//
		//
		[SerializeField] private UiButton btn_Close;
		//
		[Header("Others")]
		[SerializeField] GameObject verticalLayoutContainer;
		[SerializeField] private ScrollRect scrollRect;
		[SerializeField] private RectTransform scrollContent;
		//
		[Header("Game Center")]
		[SerializeField] private GameObject gameCenterPanel;
		[SerializeField] private UiButton btn_GameCenter;
		[SerializeField] private GameObject gameCenterConnectedState;
		//
		[SerializeField] private UiButton btn_FacebookConnect;
		//
		static string GOOGLE_CONNECT = "GOOGLE_CONNECT";
		static string GOOGLE_CONNECT_DESCRIPTION = "GOOGLE_SAVE_PROGRESS";
		static string GOOGLE_CONNECTED = "GOOGLE_CONNECTED";
		static string GOOGLE_CONNECTED_DESCRIPTION = "GOOGLE_PROGRESS_IS_SAVED";
		/// <summary>
		/// Label controllers whose LocalizationKey is swapped between the GOOGLE_* keys above by
		/// OnEnterDialogState and SetGoogleConnectedText.
		/// </summary>
		[SerializeField] private LocalizationController googleConnect;
		[SerializeField] private LocalizationController googleConnectDescription;
		//
		[Header("IOS Restore Purchases")]
		[SerializeField] private GameObject ios_restorePurchasesPanel;
		[SerializeField] private UiButton btn_ios_restorePurchases;
		//
		[Header("Facebook")]
		[SerializeField] private LocalizationController facebookConnect;
		/// <summary>
		/// Tracks which Facebook key the label shows: 0 for FACEBOOK_CONNECTED, 1 for
		/// FACEBOOK_CONNECT. UpdateDialogState compares it with FB.IsLoggedIn, so the key is
		/// reassigned only when login status changes and not on every update.
		/// </summary>
		int facebookLocalizationId;
		static string FACEBOOK_CONNECT = "FACEBOOK_CONNECT";
		static string FACEBOOK_CONNECTED = "FACEBOOK_CONNECTED";
		//
		[Header("Music")]
		[SerializeField] private UiButton btn_Music;
		[SerializeField] private Image check_Music;
		//
		[Header("SFX")]
		[SerializeField] private UiButton btn_SoundFX;
		[SerializeField] private Image check_SoundFX;
		//
		[Header("Magnetic pad")]
		[SerializeField] private UiButton btn_MagneticPad;
		[SerializeField] private Image check_MagneticPad;
		//
		[Header("Notifications")]
		[SerializeField] private UiButton btn_Notifications;
		[SerializeField] private Image check_Notifications;
		//
		[Header("Language")]
		[SerializeField] private UiButton btn_languageNext;
		[SerializeField] private UiButton btn_languagePrevious;
		//
		//
		[Space]
		[SerializeField] UiButton btn_PrivacyPolicy;
		[SerializeField] private UiButton btn_Contact;
		//
		//
		[Space]
		[SerializeField] private Text txt_uniqueDeviceId;
		//
		//
		private HomeUiController HUIC;
		private Player player;
		//
		//
		//
		//
		protected override void Awake()
		{
			base.Awake();
			//
			// UI EVENT BINDING
			//
			btn_Close.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Settings.Close);
			btn_GameCenter.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Settings.GameCenter);
			btn_FacebookConnect.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Settings.FacebookConnect);
			btn_Music.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Settings.Music);
			btn_SoundFX.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Settings.SoundFX);
			btn_Notifications.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Settings.Notifications);
			btn_PrivacyPolicy.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Settings.PrivacyPolicy);
			btn_Contact.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Settings.Contact);
			btn_MagneticPad.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Settings.MagneticPad);
			btn_languageNext.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Settings.LanguageNext);
			btn_languagePrevious.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Settings.LanguagePrevious);
			btn_ios_restorePurchases.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_Settings.IOS_RestorePurchases);
			//
			HUIC = (HomeUiController)GameManager.Instance.CurrentGameState.UiController;
			//
			player = PlayerManager.Instance.CurrentPlayer;
			//
			//
			check_Music.gameObject.SetActive(player.AudioMusicEnabled);
			check_SoundFX.gameObject.SetActive(player.AudioSFXEnabled);
			check_Notifications.gameObject.SetActive(player.NotificationsEnabled);
			// The magnetic pad check is on only when pad id 1 is equipped, the same test
			// ToggleMagneticPad uses.
			check_MagneticPad.gameObject.SetActive(player.EquippedPadId == 1);
			//
			gameCenterPanel.SetActive(BuildInfo.IsAndroid());
			// The Google Play panel appears only on Android and the restore-purchases panel only
			// on iOS. Both must be set before the row count below, which reads each child's
			// activeSelf.
			ios_restorePurchasesPanel.SetActive(BuildInfo.IsIos());
			//
			if (BuildInfo.IsAndroid() && !BuildInfo.IsRelease())
			{
				// Non-release Android builds show the app version and device ID; in other builds
				// the text keeps the enabled state the scene gives it.
				txt_uniqueDeviceId.enabled = true;
				txt_uniqueDeviceId.text = "app version: " + Application.version + "\nID: " + Utility.GetAndroidUniqueDeviceId();
			}
			if (BuildInfo.IsRelease())
			{
				// Release builds hide the magnetic pad toggle.
				btn_MagneticPad.gameObject.SetActive(false);
			}
			//
			// visible content in scroll panel
			//
			int visibleChildren = 0;
			// Counts the direct children of the layout container whose own active flag is on, so
			// rows hidden above are left out.
			for (int i = 0; i < verticalLayoutContainer.transform.childCount; i++)
			{
				if (verticalLayoutContainer.transform.GetChild(i).gameObject.activeSelf)
				{
					visibleChildren++;
				}
			}
			// Content height is 770 plus 200 units per visible row, with the existing width kept;
			// for example, 5 visible rows give 770 + 1000 = 1770.
			scrollContent.sizeDelta = new Vector2(scrollContent.sizeDelta.x, 770 + visibleChildren * 200);
		}
		//
		public override void OnEnterDialogState()
		{
			// Each opening scrolls back to the top (verticalNormalizedPosition 1 is the top edge)
			// and rereads account and audio state, since Awake runs only once.
			base.OnEnterDialogState();
			// reset scroll rect position
			scrollRect.verticalNormalizedPosition = 1;
			// Google connect visibilty
			bool isGooglePlayConnected = false;
			// When connected, both labels switch to the connected keys, the sign-in button is
			// hidden and the connected marker is shown; the else branch restores the sign-in
			// layout.
			isGooglePlayConnected = GooglePlayManager.Instance.IsUserAuthenticated();
			if (isGooglePlayConnected)
			{
				googleConnect.LocalizationKey = GOOGLE_CONNECTED;
				googleConnectDescription.LocalizationKey = GOOGLE_CONNECTED_DESCRIPTION;
				btn_GameCenter.gameObject.SetActive(false);
				gameCenterConnectedState.SetActive(true);
			}
			else
			{
				googleConnect.LocalizationKey = GOOGLE_CONNECT;
				googleConnectDescription.LocalizationKey = GOOGLE_CONNECT_DESCRIPTION;
				btn_GameCenter.gameObject.SetActive(true);
				gameCenterConnectedState.SetActive(false);
			}
			//
			// Facebook connect visibilty
			if (FB.IsLoggedIn)
			{
				// facebookLocalizationId is set together with the key so that UpdateDialogState
				// starts from the state shown here.
				facebookConnect.LocalizationKey = FACEBOOK_CONNECTED;
				facebookLocalizationId = 0;
			}
			else
			{
				facebookConnect.LocalizationKey = FACEBOOK_CONNECT;
				facebookLocalizationId = 1;
			}
			//
			//
			check_Music.gameObject.SetActive(player.AudioMusicEnabled);
			check_SoundFX.gameObject.SetActive(player.AudioSFXEnabled);
			check_Notifications.gameObject.SetActive(player.NotificationsEnabled);
		}
		//
		public override void HandleUiEvent(object data)
		{
			if (data is DialogAction_Settings)
			{
				DialogAction_Settings action = (DialogAction_Settings)data;
				switch (action)
				{
					case DialogAction_Settings.Close:
						GameManager.Instance.CloseCurrentDialog();
						break;
					//
					case DialogAction_Settings.GameCenter:
						// Starts Google Play sign-in; the labels change only on the next
						// OnEnterDialogState or a SetGoogleConnectedText call, not here.
						PlayerManager.Instance.GooglePlaySignIn(false);
						break;
					//
					case DialogAction_Settings.FacebookConnect:
						// Logs out when logged in and logs in otherwise, refreshing the home UI's
						// friends tree either way. The label itself is updated by
						// UpdateDialogState once FB.IsLoggedIn changes.
						if (FB.IsLoggedIn)
						{
							FacebookManager.Instance.Logout();
							((HomeUiController)HomeGameState.Instance.UiController).RefreshFacebookFriendsLevelTree();
						}
						else
						{
							FacebookManager.Instance.Login();
							((HomeUiController)HomeGameState.Instance.UiController).RefreshFacebookFriendsLevelTree();
						}
						break;
					//
					case DialogAction_Settings.Music:
						{
							// HUIC performs the toggle; the check mark then reads the player's
							// flag back rather than inverting its own state.
							HUIC.ToggleMusic();
							check_Music.gameObject.SetActive(player.AudioMusicEnabled);
						}
						break;
					//
					case DialogAction_Settings.SoundFX:
						{
							HUIC.ToggleSFX();
							check_SoundFX.gameObject.SetActive(player.AudioSFXEnabled);
						}
						break;
					//
					case DialogAction_Settings.Notifications:
						{
							// Notifications are toggled on the player directly, with no home UI
							// call.
							player.NotificationsEnabled = !player.NotificationsEnabled;
							check_Notifications.gameObject.SetActive(player.NotificationsEnabled);
						}
						break;
					//
					case DialogAction_Settings.PrivacyPolicy:
						Application.OpenURL("https://sites.google.com/elmezo.com/elmezo/privacy-policy");
						break;
					//
					case DialogAction_Settings.MagneticPad:
						ToggleMagneticPad();
						break;
					//
					case DialogAction_Settings.LanguageNext:
						// Language cycling in either direction is handed to LocalizationManager.
						LocalizationManager.NextLanguage();
						break;
					//
					case DialogAction_Settings.LanguagePrevious:
						LocalizationManager.PreviousLanguage();
						break;
					//
					case DialogAction_Settings.IOS_RestorePurchases:
						break;
				}
			}
		}
		//
		public override void UpdateDialogState()
		{
			// Runs the Facebook check on every update, but the branches fire only on a mismatch.
			// For example, being logged in while the id is 1 sets the connected key and id 0.
			base.UpdateDialogState();
			// Facebook connect provera
			if (FB.IsLoggedIn && facebookLocalizationId == 1)
			{
				facebookConnect.LocalizationKey = FACEBOOK_CONNECTED;
				facebookLocalizationId = 0;
			}
			else if (FB.IsLoggedIn == false && facebookLocalizationId == 0)
			{
				facebookConnect.LocalizationKey = FACEBOOK_CONNECT;
				facebookLocalizationId = 1;
			}

		}



		/// <summary>
		/// Switches between pad 0 and pad 1, both with colour scheme 0. From pad 1 it equips pad 0
		/// and clears the check. Otherwise it looks up pad 1's status: Owned equips it, while
		/// Locked buys it through BuyPad and saves the game; the check is then turned on.
		/// EquipPadSkin runs last in every branch to apply the result.
		/// </summary>
		private void ToggleMagneticPad()
		{
			if (player.EquippedPadId == 1)
			{
				player.EquipPad(0, 0);     // Equip normal red pad
				check_MagneticPad.gameObject.SetActive(false);
			}
			else
			{
				PadColorScheme.PadColorSchemeStatus magneticPadStatus;
				player.GetPadColorSchemeStatus(1, 0, out magneticPadStatus);
				if (magneticPadStatus == PadColorScheme.PadColorSchemeStatus.Owned)
				{
					player.EquipPad(1, 0);      // Equip magneti red pad
				}
				else if (magneticPadStatus == PadColorScheme.PadColorSchemeStatus.Locked)
				{
					player.BuyPad(1, 0);
					GameManager.Instance.SaveGame();
				}
				check_MagneticPad.gameObject.SetActive(true);
			}
			player.EquipPadSkin();
		}
		//
		//
		public void SetGoogleConnectedText()
		{
			// Public hook that applies the same layout as the connected branch of
			// OnEnterDialogState, usable while the dialog stays open.
			googleConnect.LocalizationKey = GOOGLE_CONNECTED;
			googleConnectDescription.LocalizationKey = GOOGLE_CONNECTED_DESCRIPTION;
			btn_GameCenter.gameObject.SetActive(false);
			gameCenterConnectedState.SetActive(true);
		}
		//
		public void SetFacebookConnectText()
		{
			// Sets only the label key; facebookLocalizationId is left unchanged.
			facebookConnect.LocalizationKey = FACEBOOK_CONNECT;
		}
		//
	}
}
