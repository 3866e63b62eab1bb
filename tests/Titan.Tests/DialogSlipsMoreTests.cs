/*
 * More plain slips of the dialogs and the UI, each mended rule shown in the shared in-process scene:
 * a friend dropped from Facebook while the level leaderboard or the send-life picker is open, and the Back key
 * on the intro story's last part.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Titan.DialogStates;
using Titan.GameStates;
using Titan.Managers;
using Titan.Ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Titan.Tests
{
	[Collection("engine")]
	public class DialogSlipsMoreTests
	{
		/* The device's user connected to Facebook with these friends (of 300001-300003), the list fetched again as on a resume. */
		static void Friends(params string[] ids)
		{
			// The fake Facebook graph lives in a JSON file under persistentDataPath; it is read,
			// edited and written back whole.
			string file = Path.Combine(Application.persistentDataPath, "facebook_graph.json");
			JsonNode graph = JsonNode.Parse(File.ReadAllText(file));
			string me = graph["device_user"].GetValue<string>();
			// Each of the three users is rewritten every call: one named in ids gets the device
			// user as its only friend, the others get an empty friends list.
			foreach (string id in new[] { "300001", "300002", "300003" })
				graph["users"][id] = new JsonObject { ["first_name"] = "F" + id, ["friends"] = ids.Contains(id) ? new JsonArray(me) : new JsonArray() };
			File.WriteAllText(file, graph.ToJsonString());
			// Logging in happens once; later calls only fetch the friends again.
			if (!FacebookManager.Instance.IsUserLoggedInWithFacebook())
			{
				FacebookManager.Instance.Login();
				Scene.Frames(5);
			}
			FacebookManager.Instance.GetFriendsPlayingThisGame();
			Scene.Frames(10);
			// Assert.Equal on sequences checks order too, so the fetched friends must come back in
			// the order the ids were given.
			Assert.Equal(ids, FacebookManager.Instance.FacebookFriends.Select(f => f.FacebookId));
		}

		static void Press(UiButton button)
		{
			// Calls the button's pointer handlers in down, up, click order with a finger at the
			// button's position, without going through any raycast, then lets one frame run.
			PointerEventData finger = new PointerEventData(EventSystem.current) { position = button.transform.position };
			button.OnPointerDown(finger);
			button.OnPointerUp(finger);
			button.OnPointerClick(finger);
			Scene.Frames(1);
		}

		[Fact]
		public void AFriendDroppedFromFacebookLeavesThePlayersOwnSlotOnTheLevelLeaderboard()
		{
			Scene.AtHome();
			try
			{
				// Two friends while the leaderboard is built, then one of them dropped while it is
				// still open.
				Friends("300001", "300002");
				Scene.AtHome();
				LevelManager.Instance.LoadLevel(2);
				Scene.Frames(2);
				Friends("300001");
				// Slots are collected including inactive ones, so a slot that is only hidden still
				// counts.
				FacebookUser[] shown = GameManager.Instance.CurrentDialogState.GetComponentsInChildren<FacebookLevelScorePlayerSlot>(true).Select(s => s.FacebookUser).ToArray();
				// One friend left plus the player's own slot gives 2: the dropped friend's slot
				// must go, and the player's must stay.
				Assert.Equal(2, shown.Length);
				Assert.Contains(FacebookManager.Instance.CurrentUser, shown);
				Assert.Empty(Scene.Exceptions);
			}
			finally
			{
				// Logging out and going Home leaves the next test with no Facebook friends and no
				// open dialog.
				FacebookManager.Instance.Logout();
				Scene.AtHome();
			}
		}

		[Fact]
		public void AFriendDroppedWhileSendingLivesLeavesTheSelectedCountRight()
		{
			Scene.AtHome();
			try
			{
				Friends("300001", "300002", "300003");
				GameManager game = Scene.AtHome();
				game.OpenDialog(DialogStateEnum.DialogState_FacebookSendLife);
				Scene.Frames(2);
				// Selects 300002 and 300003 by pressing their slots, leaving 300001 unselected.
				foreach (FacebookAskSendLifePlayerSlot slot in game.CurrentDialogState.GetComponentsInChildren<FacebookAskSendLifePlayerSlot>().Where(s => s.FacebookID != "300001").ToList())
					Press(slot.GetComponentInChildren<UiButton>());
				Friends("300001", "300002");
				// Dropping 300003, which was selected, leaves one selected friend (300002) out of
				// two, so the label must show 1/2.
				Assert.Contains(">1/2<", game.CurrentDialogState.GetComponentsInChildren<Text>().Single(t => t.name == "txt_nSelected").text);
				Assert.Empty(Scene.Exceptions);
			}
			finally
			{
				FacebookManager.Instance.Logout();
				Scene.AtHome();
			}
		}

		[Fact]
		public void BackOnTheIntroStorysLastPartTakesItsBrickPoolAway()
		{
			Scene.AtHome();
			Player player = PlayerManager.Instance.CurrentPlayer;
			// Level 1's completion and the intro story tip state are saved here and put back in
			// the finally block.
			bool completed = player.GetLevelData(1).levelCompleted;
			int seen = player.GetTutorialTipData((int)TutorialTip.TutorialTipType.MatchIntroStory);
			LevelManager.Instance.LoadLevel(1);
			Scene.Frames(2);
			GameObject match = Scene.Root("Match(Clone)");
			TutorialTip_MatchIntroStory story = match.GetComponentsInChildren<TutorialTip_MatchIntroStory>(true).Single();
			/* A fresh tip, as a new Match makes it: the scene's own has told the story once already. */
			TutorialTip_MatchIntroStory tip = Object.Instantiate(story, story.transform.parent);
			Transform uiCamera = MatchGameState.Instance.UiController.UiCamera.transform;
			// The UI camera's child count before the story is the baseline: once the story ends,
			// nothing it added may be left under the camera.
			int children = uiCamera.childCount;
			// An unfinished level 1 and an unseen tip are what let the story show at all.
			player.GetLevelData(1).levelCompleted = false;
			player.SetTutorialTipData((int)TutorialTip.TutorialTipType.MatchIntroStory, 0);
			try
			{
				// TryShow is given the pad-controls tip and must agree to show the story.
				Assert.True(tip.TryShow(match.GetComponentsInChildren<TutorialTip_PadControls>(true).Single()));
				Scene.Frames(10);
				for (int part = 1; part <= 3; part++)
				{
					// Three Back presses, ten frames apart, step through the story's parts; the
					// last one ends it on its final part.
					Input.PressKey(KeyCode.Escape);
					Scene.Frames(10);
				}
				Scene.Frames(60);
				Assert.False(TutorialTip_MatchIntroStory.IsTutorialInProgress);
				// The same child count as before means the story's brick pool was taken away
				// rather than left under the UI camera.
				Assert.Equal(children, uiCamera.childCount);
				Assert.Empty(Scene.Exceptions);
			}
			finally
			{
				player.GetLevelData(1).levelCompleted = completed;
				player.SetTutorialTipData((int)TutorialTip.TutorialTipType.MatchIntroStory, seen);
				Object.Destroy(tip.gameObject);
				Scene.AtHome();
				// Time scale goes back to 1 so later tests run at normal speed, whatever the story
				// left it at.
				Time.timeScale = 1f;
			}
		}
	}
}
