/*
 * Shows an optional update prompt. TryShow compares the running Application.version with the
 * latest version for this platform from remote config and opens the dialog when the remote one is
 * newer. The Update button opens a store page and closes the dialog, Close only closes it, and
 * each opening stamps lastShownDateTime.
 */
using System;
using UnityEngine;

using Titan.Ui;
using Titan.Managers;

namespace Titan.DialogStates
{
	public class DialogState_UpdateAvailable : DialogState
	{
		private enum DialogAction_UpdateAvailable
		{
			Update,
			Close,
		}
		//
		[SerializeField] private UiButton btn_update;
		[SerializeField] private UiButton btn_close;
		//
		public static bool allowedToShow = true;
		public static DateTime lastShownDateTime;

		//
		//
		////
		protected override void Awake()
		{
			base.Awake();
			btn_update.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_UpdateAvailable.Update);
			btn_close.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_UpdateAvailable.Close);
		}

		public override void OnEnterDialogState()
		{
			base.OnEnterDialogState();
			lastShownDateTime = System.DateTime.Now;
		}
		//
		//
		//
		public override void HandleUiEvent(object data)
		{
			if (data is DialogAction_UpdateAvailable)
			{
				DialogAction_UpdateAvailable action = (DialogAction_UpdateAvailable)data;
				switch (action)
				{
					case DialogAction_UpdateAvailable.Update:
						Application.OpenURL("https://play.google.com/store/apps/details?id=com.bravivex.bricklab");
						GameManager.Instance.CloseCurrentDialog();
						break;
					//
					case DialogAction_UpdateAvailable.Close:
						GameManager.Instance.CloseCurrentDialog();
						break;
				}
			}
		}
		//
		//
		//
		//
		//
		public static bool TryShow()
		{
			// Both remote versions must be non-empty, even though only one is used. Whenever that
			// holds, allowedToShow is cleared, whether or not the dialog opens. Non-Android builds
			// use the iOS value.
			if (RemoteConfig.Instance.values.latest_google_play_version.Length > 0 &&
				RemoteConfig.Instance.values.latest_ios_version.Length > 0)
			{
				allowedToShow = false;
				string latestVersion = RemoteConfig.Instance.values.latest_ios_version;
				if (BuildInfo.IsAndroid())
				{
					latestVersion = RemoteConfig.Instance.values.latest_google_play_version;
				}
				var isUpdateAvailable = IsUpdateAvailable(latestVersion);
				if(isUpdateAvailable)
				{
					GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_UpdateAvailable);
					return true;
				}
			}
			return false;
		}
		//
		//
	    // for example "1.4.0"
		private static bool IsUpdateAvailable(string firebaseLatestVersion)
		{
			// Compares dot-separated parts as integers from left to right and stops at the first
			// difference. App 1.4.0 against 1.5.0 returns true at the second part; against 1.3.9
			// it returns false. Equal versions, or a different number of parts such as 1.4 against
			// 1.4.0, return false. A non-numeric part makes Int32.Parse throw FormatException.
			var appVersion = Application.version;
			//
			if (string.IsNullOrEmpty(firebaseLatestVersion))
			{
				return false;
			}
			//
			var appVersionParts = appVersion.Split(new char[] { '.' });
			var firebaseLatestVersionParts = firebaseLatestVersion.Split(new char[] { '.' });
			//
			if (appVersionParts.Length != firebaseLatestVersionParts.Length)
			{
				return false;
			}
			//
			for (int i = 0; i < appVersionParts.Length; i++)
			{
				var appVersionPart = Int32.Parse(appVersionParts[i]);
				var firebaseLatestVersionPart = Int32.Parse(firebaseLatestVersionParts[i]);
				//
				if (firebaseLatestVersionPart > appVersionPart)
				{
					return true;
				}
				if (firebaseLatestVersionPart < appVersionPart)
				{
					return false;
				}
			}
			return false;
		}
	}
}
