/*
 * The start as a player uses it: the host program run as a process on its own save folder, fed the
 * README's commands (wait, screen, tap, touch/move/release, back, pause/resume, end of input).
 */
using System.IO;
using System.Linq;
using Titan.Managers;
using Titan.Serialization;
using Xunit;

namespace Titan.Tests
{
	/// <summary>
	/// Like DialogSlipsPhoneTests, each test runs its own Phone instead of the shared engine Scene.
	/// </summary>
	public class HostTests
	{
		const string Intro = "Match(Clone)/MatchUi/tipIntroStory/";

		/* What each `screen` of a run printed, in order. */
		static string[] Screens(string output)
		{
			// Skip(1) drops whatever precedes the first "state: ", so index 0 is the first screen
			// printed.
			return output.Split("state: ").Skip(1).ToArray();
		}

		[Fact]
		public void AFirstStartOpensLevelOneAfterLoadingAndASecondStartGoesHome()
		{
			Phone phone = new Phone();
			// A screen taken before any wait prints "none" as its state. After three seconds the
			// first session is in Match, at the intro story's first part.
			string[] first = Screens(phone.Run("screen", "wait 3", "screen"));
			Assert.StartsWith("none", first[0]);
			Assert.StartsWith("Match\ndialog: none", first[1]);
			Assert.Contains(Intro + "introPart1/", first[1]);

			string home = Screens(phone.Run("wait 3", "screen"))[0];
			Assert.StartsWith("Home\ndialog: none", home);
			Assert.Contains("Home(Clone)/levelTree/levelCapsulesRoot/levelCapsule(Clone)/capsuleLevel \"1\"", home);
		}

		[Fact]
		public void TapPressesTheButtonNamedOrAtThePathGiven()
		{
			// btn_none matches no button. The run goes on, and the output carries the message
			// asserted below.
			string output = new Phone().Run("wait 3", "tap btn_introNext1", "screen", "tap " + Intro + "introPart2/btn_introNext2", "screen", "tap btn_none");
			string[] screens = Screens(output);
			Assert.Contains(Intro + "introPart2/", screens[0]);
			Assert.DoesNotContain(Intro + "introPart1/", screens[0]);
			Assert.Contains(Intro + "introPart3/", screens[1]);
			Assert.Contains("tap: no active, interactable button btn_none", output);
		}

		[Fact]
		public void AFingerPutDownAndLiftedLaunchesTheBall()
		{
			// The intro is tapped through before the drag. A score still at 0 after five more
			// seconds would mean the ball never launched.
			string[] screens = Screens(new Phone().Run("wait 3", "tap btn_introNext1", "tap btn_introNext2", "tap btn_introNext3", "wait 3", "screen",
				"touch 540 300", "move 700 300", "release", "wait 5", "screen"));
			Assert.Contains("scoreText \"0\"", screens[0]);
			Assert.DoesNotContain("scoreText \"0\"", screens[1]);
		}

		[Fact]
		public void DraggingAFingerScrollsTheLevelTree()
		{
			Phone phone = new Phone();
			phone.Run("wait 3");
			// An upward drag from y 1700 to 600 in three moves must scroll capsule 20 into view
			// and capsule 1 out.
			string home = Screens(phone.Run("wait 3", "touch 540 1700", "move 540 1300", "move 540 900", "move 540 600", "release", "wait 1", "screen"))[0];
			Assert.Contains("/capsuleLevel \"20\"", home);
			Assert.DoesNotContain("/capsuleLevel \"1\"", home);
		}

		[Fact]
		public void BackOpensTheExitDialogAtHomeAndBackAgainClosesIt()
		{
			Phone phone = new Phone();
			phone.Run("wait 3");
			string[] screens = Screens(phone.Run("wait 3", "back", "wait 1", "screen", "back", "wait 1", "screen"));
			Assert.StartsWith("Home\ndialog: DialogState_ConfirmAppExit\n", screens[0]);
			Assert.StartsWith("Home\ndialog: none\n", screens[1]);
		}

		[Fact]
		public void TheDebugMenuButtonOpensTheMenuAndItsCloseButtonClosesIt()
		{
			Phone phone = new Phone();
			phone.Run("wait 3");
			// A "#n" suffix on a path picks one of several objects that share a name.
			string[] screens = Screens(phone.Run("wait 3", "screen", "tap debugMenuButton", "screen", "tap debugMenuCloseButton", "screen"));
			Assert.DoesNotContain("+1000 coins", screens[0]);
			Assert.Contains("GameManager/DebugManager/debugMenuPanel/debugMenuTemplateActionButton(Clone)#4/actionText \"+1000 coins\"", screens[1]);
			Assert.DoesNotContain("+1000 coins", screens[2]);
		}

		[Fact]
		public void PauseInAMatchOpensThePauseDialogAndResumeCancelsTheNotificationsItSet()
		{
			Phone phone = new Phone();
			// Pause during a match opens ConfirmMatchExit, and resume leaves it open. The
			// notifications read afterwards come from the save at the end of input.
			string[] screens = Screens(phone.Run("wait 3", "tap btn_introNext1", "tap btn_introNext2", "tap btn_introNext3", "wait 3",
				"pause", "screen", "resume", "wait 1", "screen"));
			Assert.StartsWith("Match\ndialog: DialogState_ConfirmMatchExit\n", screens[0]);
			Assert.StartsWith("Match\ndialog: DialogState_ConfirmMatchExit\n", screens[1]);
			Assert.Equal(ReEngagement, SavedNotifications(phone));
		}

		/* The notifications one pause sets on a full energy bar, as GlobalSettings saves them. */
		static readonly int[] ReEngagement = { (int)NotificationManager.NotificationType.ReEngagement3, (int)NotificationManager.NotificationType.ReEngagement2, (int)NotificationManager.NotificationType.ReEngagement1 };

		static int[] SavedNotifications(Phone phone)
		{
			// The save is read into a fresh GlobalSettings. The ids are sorted, so ReEngagement
			// must list the types in ascending id order.
			GlobalSettings saved = new GlobalSettings();
			new BinarySerializer(Path.Combine(phone.SaveFolder, "player.bin")).Deserialize(saved);
			return saved.LocalNotificationIds.OrderBy(i => i).ToArray();
		}

		[Fact]
		public void TheEndOfInputClosesTheAppAsAPhoneDoesAndTheGameSaves()
		{
			Phone phone = new Phone();
			// A single Run ending its input is enough: the app closes, saves player.bin, and
			// writes its scheduled notification texts to notifications.json.
			phone.Run("wait 3");
			Assert.Equal(ReEngagement, SavedNotifications(phone));
			Assert.Contains("Come back and collect your reward!", phone.File("notifications.json"));
		}
	}
}
