/*
 * Drives the home screen. Start binds each button to a private HomeUiAction value, and
 * HandleUiEvent switches on that value to open dialogs, show ads, start sign-in or load levels.
 * UpdateGameState runs every frame to keep the watch-video badge, the level tree and the
 * special-offer banner current. OnEnterGameState runs the entry sequence: energy refill, unlocking
 * at most one booster, the breakout-mode tip, and then a chain of popups that is skipped while
 * that tip is visible. Sound setup copies the player's SFX and music flags into AudioManager
 * volumes, and stores the volume before muting so it can be restored later.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Ui;
using Titan.Managers;
using Titan.DialogStates;
using Titan.LevelTree;
using Titan.Match;

namespace Titan.GameStates
{
	public class HomeUiController : UiController
	{
		[Header("Game")]
		[SerializeField]
		private UiButton options;
		[SerializeField]
		private UiButton inbox;
		[SerializeField]
		private UiButton leaderboard;
		[SerializeField]
		private UiButton achivements;

		[Header("Special Offer")]
		[SerializeField]
		private GameObject specialOfferWrapper;
		[SerializeField]
		private UiButton btn_specialOffer;
		[SerializeField]
		private Text txt_specialOfferTimeLeft;

		[Header("Level tree controller")]
		[SerializeField]
		private LevelTreeController levelTreeController;
		public LevelTreeController LevelTreeController{get{return levelTreeController;}}
		[SerializeField]
		private ScoreController floatingUsernameController;
		public ScoreController FloatingUsernameController{get{return floatingUsernameController;}}

		[Header("Watch Video")]
		[SerializeField]
		private UiButton watchVideo;
		[SerializeField]
		private Text watchVideoBadgeText;
		/// <summary>
		/// Static, so every instance shares it. While it is false, TryToRequestVideo keeps asking
		/// AdsManager for a video ad, at most once per REQUEST_VIDEO_COOLDOWN.
		/// </summary>
		private static bool videoLoaded = false;
		public static bool VideoLoaded{
			get{return videoLoaded;}
			set{videoLoaded = value;}
		}
		private const float REQUEST_VIDEO_COOLDOWN = 1.0f;
		/// <summary>
		/// Seconds left before another ad request is allowed; it counts down in TryToRequestVideo.
		/// </summary>
		private float requestVideoTimer;

		[Header("Inbox")]
		[SerializeField]
		private GameObject inboxBadge;
		[SerializeField]
		private Text inboxBadgeText;

		[Header("Breakout")]
		[SerializeField]
		private UiButton endlessBreakoutMode;
		[SerializeField]
		private GameObject breakoutLock;
		[SerializeField]
		private GameObject questBadge;
		[SerializeField]
		private Text questBadgeCount;
		[SerializeField]
		private TutorialTip_BreakoutModeUnlocked tutorialTip_breakoutModeUnlocked;

		/// <summary>
		/// Local copies of the player's audio flags. sfxVolume and musicVolume hold the volume to
		/// restore when a channel is switched back on.
		/// </summary>
		private bool isSfxOn;
		private bool isMusicOn;
		private float sfxVolume;
		private float musicVolume;
		/// <summary>
		/// Set by RefreshLevelTreeCapsules and cleared in UpdateGameState, so several requests in
		/// one frame cause a single refresh.
		/// </summary>
		private bool isLevelTreeCapsuleRefreshNeeded;

		public void RefreshLevelTreeCapsules()
		{
			isLevelTreeCapsuleRefreshNeeded = true;
		}

		/// <summary>
		/// A count of zero or less hides the badge and leaves the old text in place.
		/// </summary>
		public void SetInboxMessagesCount(int count)
		{
			if (count > 0)
			{
				inboxBadge.SetActive(true);
				inboxBadgeText.text = count.ToString();
			}
			else
			{
				inboxBadge.SetActive(false);
			}
		}

		private void Start()
		{
			// Audio is set up before the buttons are bound, so the player's saved mute flags take
			// effect on the first frame.
			SetupMusicAndSFXOnStart();
			options.BindEvent(UiButtonEventType.OnPointerClick, HomeUiAction.Options);
			watchVideo.BindEvent(UiButtonEventType.OnPointerClick, HomeUiAction.WatchVideo);
			leaderboard.BindEvent(UiButtonEventType.OnPointerClick, HomeUiAction.FacebookLeaderboard);
			inbox.BindEvent(UiButtonEventType.OnPointerClick, HomeUiAction.Inbox);
			achivements.BindEvent(UiButtonEventType.OnPointerClick, HomeUiAction.Achivements);
			btn_specialOffer.BindEvent(UiButtonEventType.OnPointerClick, HomeUiAction.SpecialOffer);
			endlessBreakoutMode.BindEvent(UiButtonEventType.OnPointerClick,  HomeUiAction.EndlessBreakoutMode);
		}

		public override void UpdateGameState()
		{
			base.UpdateGameState();
			currencyContainerController.UpdateEnergyController();
			// The update prompt opens only when no other dialog is current, so it never stacks
			// over another dialog.
			if(DialogState_UpdateAvailable.allowedToShow && GameManager.Instance.CurrentDialogState == null)
			{
				DialogState_UpdateAvailable.TryShow();
			}
			TryToRequestVideo();
			bool showVideoButton = DialogState_WatchVideo.ShowWatchVideoButton();
			// The video button stays hidden while the breakout tip is active. The badge text is
			// still refreshed whenever the button would be shown.
			if(tutorialTip_breakoutModeUnlocked.gameObject.activeSelf)
			{
				watchVideo.gameObject.SetActive(false);
			}
			else
			{
				watchVideo.gameObject.SetActive(showVideoButton);
			}
			if(showVideoButton)
			{
				watchVideoBadgeText.text = DialogState_WatchVideo.GetVideosLeftValue().ToString();
			}

			if(isLevelTreeCapsuleRefreshNeeded)
			{
				levelTreeController.RefreshActiveLevelTreeCapsules();
				isLevelTreeCapsuleRefreshNeeded = false;
			}

			// The starter pack is checked first, and the paying-user offer is checked only when it
			// is not active with its dialog closed. An expired offer hides the banner, while a
			// valid one refreshes its countdown text.
			if(DialogState_StarterPack.IsOfferActiveAndDialogClosed)
			{
				bool offerIsValid = DialogState_StarterPack.ValidateOfferTime();
				if(offerIsValid)
				{
					DialogState_StarterPack.SetTimeLeftString();
				}
				else
				{
					SetSpecialOfferVisibility(false);
				}
			}
			else if(DialogState_PayingUserSpecialOffer.IsOfferActiveAndDialogClosed)
			{
				bool offerIsValid = DialogState_PayingUserSpecialOffer.ValidateOfferTime();
				if(offerIsValid)
				{
					DialogState_PayingUserSpecialOffer.SetTimeLeftString();
				}
				else
				{
					SetSpecialOfferVisibility(false);
				}
			}
		}

		public override void HandleUiEvent(object data)
		{
			base.HandleUiEvent(data);
			// data is either one of this class's private actions, a level tree capsule or a friend
			// slot. Any other type is left to the base handler alone.
			if(data is HomeUiAction)
			{
				switch((HomeUiAction)data)
				{
					case HomeUiAction.Options:
						GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_Settings);
						break;
					case HomeUiAction.WatchVideo:
						// The tutorial flag sends the player through the watch-video dialog first.
						// In the editor the dialog opens directly, and on devices the ad is shown
						// straight away.
						if(PlayerManager.Instance.CurrentPlayer.ShowWatchVideoTutorial)
						{
							DialogState_WatchVideo.OpenWatchVideoDialog = true;
							GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_WatchVideo);
						}
						else if(BuildInfo.IsEditor())
						{
							Application.OpenURL("www.google.com");
							GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_WatchVideo);
						}
						else
						{
							AdsManager.Instance.ShowVideo(AdsManager.VideoRequestSource.watchVideo);
						}
						break;
					case HomeUiAction.FacebookLeaderboard:
						// Both the leaderboard and the inbox need a Facebook login. Without one,
						// the connect dialog opens instead.
						if(Facebook.Unity.FB.IsLoggedIn)
						{
							GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_FacebookLeaderboard);
						}
						else
						{
							GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_FacebookConnect);
						}
						break;
					case HomeUiAction.Inbox:
						if(Facebook.Unity.FB.IsLoggedIn)
						{
							GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_Inbox);
						}
						else
						{
							GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_FacebookConnect);
						}
						break;
					case HomeUiAction.Achivements:
						GooglePlayManager googleManager = GooglePlayManager.Instance;
						// If the player is not authenticated, a Google Play sign-in starts instead
						// of the achievements UI.
						if(googleManager.IsUserAuthenticated())
						{
							googleManager.ShowAchievementsUI();
						}
						else
						{
							PlayerManager.Instance.GooglePlaySignIn(false);
						}
						break;
					case HomeUiAction.SpecialOffer:
						// The starter pack is offered until it is over, and after that the
						// paying-user offer takes its place.
						if(!PlayerManager.Instance.CurrentPlayer.StarterPack_IsOfferOver)
						{
							GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_StarterPack);
						}
						else
						{
							GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_PayingUserSpecialOffer);
						}
						break;
					case HomeUiAction.EndlessBreakoutMode:
						// The tip is hidden before loading, so it no longer blocks the video
						// button or the quest badge.
						tutorialTip_breakoutModeUnlocked.Hide();
						LoadEndlessMode();
						break;
				}
			}
			else if(data is LevelTreeButtonController)
			{
				LevelTreeButtonController capsule = (LevelTreeButtonController)data;
				int levelNumber = capsule.LevelId;
				LevelManager.Instance.LoadLevel(levelNumber);
			}
			else if(data is LevelTreeFBFriendSlot)
			{
				LevelTreeFBFriendSlot slot = (LevelTreeFBFriendSlot)data;
				slot.ShowFloatingUsername(floatingUsernameController);
			}
		}

		/// <summary>
		/// Does nothing while the breakout tip is active, so the badge keeps its last state. Zero
		/// active quests hides the badge.
		/// </summary>
		public void RefreshBreakoutQuestsAndQuestBadge() 
		{
			if(!tutorialTip_breakoutModeUnlocked.gameObject.activeSelf)
			{
				int activeQuests = QuestManager.Instance.ReportActiveQuestCount();
				if(activeQuests == 0)
				{
					questBadge.SetActive(false);
				}
				else
				{
					questBadge.SetActive(true);
					questBadgeCount.text = activeQuests.ToString();
				}
			}
		}

		private void LoadEndlessMode()
		{
			LevelManager.Instance.LoadBreakoutLevelCollection(false);
		}

		/// <summary>
		/// The current volumes are read first so that SetupSFX and SetupMusic have a value to
		/// restore or to save before muting.
		/// </summary>
		public void SetupMusicAndSFXOnStart()
		{
			sfxVolume = AudioManager.Instance.EffectVolume;
			musicVolume = AudioManager.Instance.MusicVolume;
			SetupSFX();
			SetupMusic();
		}
			
		private void SetupSFX()
		{
			// Takes the flag from the player. When off, it saves the current volume and sets it to
			// 0. When on, it restores the saved volume.
			if(PlayerManager.Instance.CurrentPlayer.AudioSFXEnabled != isSfxOn)
			{
				isSfxOn = PlayerManager.Instance.CurrentPlayer.AudioSFXEnabled;
			}
			if(!isSfxOn)
			{
				sfxVolume = AudioManager.Instance.EffectVolume;
				AudioManager.Instance.EffectVolume = 0.0f;
			}
			else
			{
				AudioManager.Instance.EffectVolume = sfxVolume;
			}
		}

		private void SetupMusic()
		{
			if(PlayerManager.Instance.CurrentPlayer.AudioMusicEnabled != isMusicOn)
			{
				isMusicOn = PlayerManager.Instance.CurrentPlayer.AudioMusicEnabled;
			}
			if(!isMusicOn)
			{
				musicVolume = AudioManager.Instance.MusicVolume;
				AudioManager.Instance.MusicVolume = 0.0f;
			}
			else
			{
				AudioManager.Instance.MusicVolume = musicVolume;
			}
		}

		/// <summary>
		/// Flips the flag, stores it on the player, then applies it. The toggles in the player data
		/// and here stay in step.
		/// </summary>
		public void ToggleSFX()
		{
			isSfxOn = !isSfxOn;
			PlayerManager.Instance.CurrentPlayer.AudioSFXEnabled = isSfxOn;
			SetupSFX();
		}

		public void ToggleMusic()
		{
			isMusicOn = !isMusicOn;
			PlayerManager.Instance.CurrentPlayer.AudioMusicEnabled = isMusicOn;
			SetupMusic();
		}

		/// <summary>
		/// Example: the first call with the timer at 0 sends a request and sets the timer to 1.0.
		/// At 60 fps about 60 frames pass before the next request, unless videoLoaded becomes true
		/// first.
		/// </summary>
		public void TryToRequestVideo()
		{
			if(!videoLoaded && requestVideoTimer <= 0)
			{
				AdsManager.Instance.TryToRequestVideoAd();
				requestVideoTimer = REQUEST_VIDEO_COOLDOWN;
			}
			if(requestVideoTimer > 0)
			{
			requestVideoTimer -= Time.deltaTime;
			}
		}

		/// <summary>
		/// Private, so only buttons bound in Start can produce these values in HandleUiEvent.
		/// </summary>
		private enum HomeUiAction
		{
			Options,
			WatchVideo,
			FacebookLeaderboard,
			Inbox,
			Achivements,
			SpecialOffer,
			EndlessBreakoutMode
		}

		protected override void RegisterToGameState()
		{
			HomeGameState.Instance.RegisterUiController(this);
		}

		public override void OnExitGameState()
		{
			// Disabled on exit and re-enabled near the end of OnEnterGameState.
			DebugManager.Instance.EnableDebugButton(false);
		}

		/// <summary>
		/// Also runs through RefreshHomeUi, so every step here, including booster checks and
		/// popups, must tolerate being repeated.
		/// </summary>
		public override void OnEnterGameState()
		{
			base.OnEnterGameState();
			currencyContainerController.EnergyController.RefillEnergyOnEnterGameState();
			if(BuildInfo.IsDebugMenuEnabled())
			{
				DebugManager.Instance.HideLevelMessagePanel();
			}

			// Read once at the start. Every later choice to suppress the video button, the booster
			// dialog or the popups uses this value.
			bool isTutorialVisible = tutorialTip_breakoutModeUnlocked.CanShow();
			bool showVideoButton = DialogState_WatchVideo.ShowWatchVideoButton();
			if(isTutorialVisible)
			{
				watchVideo.gameObject.SetActive(false);
			}
			else
			{
				watchVideo.gameObject.SetActive(showVideoButton);
			}
			if(showVideoButton)
			{
				watchVideoBadgeText.text = DialogState_WatchVideo.GetVideosLeftValue().ToString();
			}

			Player player = PlayerManager.Instance.CurrentPlayer;

			// The chain unlocks at most one booster per entry. Example: with BoosterNumberUnlocked
			// 0 and the levels for boosters 1 and 2 both open, this entry unlocks booster 1 and
			// the next entry unlocks booster 2. Each unlock saves the game before any dialog
			// opens.
			int boosterNumberUnlocked = player.BoosterNumberUnlocked;
			if(boosterNumberUnlocked < 1 && player.GetLevelData(DialogState_PreMatch.BOOSTER1_UNLOCK_LEVEL).locked == false)
			{
				DialogState_BoosterUnlocked.SetBoosterType(1);
				player.BoosterNumberUnlocked = 1;
				AchievementManager.Instance.OnPowerupUnlocked(1);

				GameManager.Instance.SaveGame();
				if(!isTutorialVisible)
				{
					GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_BoosterUnlocked);
				}
			}
			else if(boosterNumberUnlocked < 2 && player.GetLevelData(DialogState_PreMatch.BOOSTER2_UNLOCK_LEVEL).locked == false)
			{
				DialogState_BoosterUnlocked.SetBoosterType(2);
				player.BoosterNumberUnlocked = 2;
				AchievementManager.Instance.OnPowerupUnlocked(2);

				GameManager.Instance.SaveGame();
				if(!isTutorialVisible)
				{
					GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_BoosterUnlocked);
				}
			}
			else if(boosterNumberUnlocked < 3 && player.GetLevelData(DialogState_PreMatch.BOOSTER3_UNLOCK_LEVEL).locked == false)
			{
				DialogState_BoosterUnlocked.SetBoosterType(3);
				player.BoosterNumberUnlocked = 3;
				AchievementManager.Instance.OnPowerupUnlocked(3);

				GameManager.Instance.SaveGame();
				if(!isTutorialVisible)
				{
					GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_BoosterUnlocked);
				}
			}
			else
			{
				// No new unlock, so achievements are reported again for every booster whose level
				// is open.
				if(player.GetLevelData(DialogState_PreMatch.BOOSTER1_UNLOCK_LEVEL).locked == false)
				{
					AchievementManager.Instance.OnPowerupUnlocked(1);
				}
				if(player.GetLevelData(DialogState_PreMatch.BOOSTER2_UNLOCK_LEVEL).locked == false)
				{
					AchievementManager.Instance.OnPowerupUnlocked(2);
				}
				if(player.GetLevelData(DialogState_PreMatch.BOOSTER3_UNLOCK_LEVEL).locked == false)
				{
					AchievementManager.Instance.OnPowerupUnlocked(3);
				}
			}
			if(tutorialTip_breakoutModeUnlocked.CanShow())
			{
				tutorialTip_breakoutModeUnlocked.EnableButton();
				// A true result means the tip blocks the UI, and then the quest badge is not
				// refreshed.
				bool isUIBloced = tutorialTip_breakoutModeUnlocked.TryShow();

				if(!isUIBloced)
				{
					RefreshBreakoutQuestsAndQuestBadge();
				}
			}
			else
			{
				// Once the trigger level is open and the tip cannot show, the breakout button is
				// enabled and its badge refreshed.
				if(player.GetLevelData(TutorialTip_BreakoutModeUnlocked.LEVEL_ID_TRIGGER).locked == false)
				{
					tutorialTip_breakoutModeUnlocked.EnableButton();
					RefreshBreakoutQuestsAndQuestBadge();
				}
			}
			DebugManager.Instance.EnableDebugButton(true);
			if(!isTutorialVisible)
			{
				// Because of short-circuiting, the paying-user offer is tried only when the
				// starter pack returns false.
				SetSpecialOfferVisibility(DialogState_StarterPack.TryShow() || DialogState_PayingUserSpecialOffer.TryShow());

				DialogState_RateThisApp.TryShow();
				levelTreeController.RefreshActiveLevelTreeCapsules();
				GameManager.Instance.TryToDisplayDailyReward();
				DialogState_FacebookConnect.TryShow();
				DialogState_RestoreGame.TryShow();
			}
			else
			{
				SetSpecialOfferVisibility(false);
			}
		}

		public void RefreshFacebookFriendsLevelTree()
		{
			levelTreeController.RefreshActiveLevelTreeCapsules();
		}

		public void SetSpecialOfferTimerText(string timeString)
		{
			txt_specialOfferTimeLeft.text = timeString;
		}

		public void SetSpecialOfferVisibility(bool visible)
		{
			// The banner appears only when it is requested, billing is available and the breakout
			// tip is not active.
			specialOfferWrapper.SetActive(visible && IabManager.Instance.IsBillingAvailable() && !tutorialTip_breakoutModeUnlocked.gameObject.activeSelf);
		}

		public bool IsTutorialBreakoutUnlockedShowing()
		{
			return tutorialTip_breakoutModeUnlocked.gameObject.activeSelf;
		}

		public void RefreshHomeUi()
		{
			OnEnterGameState();
		}
	}
}
