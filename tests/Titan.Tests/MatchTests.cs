/*
 * The match as a player plays it, in the shared scene: a tree level from LevelManager.LoadLevel and its
 * pre-match dialog, a finger that launches the ball and keeps the pad under it, the match frame breaking
 * bricks, winning, losing into Save Me, a time limit running out, and endless breakout rounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Titan.DialogStates;
using Titan.GameStates;
using Titan.Managers;
using Titan.Match;
using Titan.Ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Titan.Tests
{
	/* A player's thumb: taps buttons and plays the match through the touch screen. */
	static class Thumb
	{
		/* The named button of the top dialog, or of the screen when no dialog is open. */
		public static void Tap(string name)
		{
			// Only the top dialog's buttons are searched when one is open, so a button of the same
			// name underneath it is never pressed; First throws when no interactable button has
			// the name, which fails the test.
			DialogState top = GameManager.Instance.CurrentDialogState;
			IEnumerable<GameObject> roots = top != null ? new[] { top.gameObject } : PlayerLoop.RootGameObjects();
			Program.Press(roots.SelectMany(g => g.GetComponentsInChildren<Button>()).First(b => b.name == name && b.IsInteractable()));
			Scene.Frames(1);
		}

		/// <summary>
		/// The controller is looked up again on every read, inactive children included, so a match
		/// object loaded anew is still found.
		/// </summary>
		public static MatchLogicController Match { get { return Scene.Root("Match(Clone)").GetComponentInChildren<MatchLogicController>(true); } }

		/// <summary>
		/// The field is read through reflection; a wrong name gives a null FieldInfo, and the
		/// GetValue call then throws a NullReferenceException.
		/// </summary>
		static object Field(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		/* Frames with a finger on the screen until done: a tip's OK is tapped, a ball on the pad is launched,
		   and, when following, the finger keeps the pad under the lowest ball (a little off centre, as a hand). */
		public static void Play(bool follow, Func<bool> done, int frames = 36000)
		{
			MatchLogicController mlc = Match;
			LinkedList<Ball> balls = (LinkedList<Ball>)Field(mlc, "balls");
			// The loop ends when done returns true or after frames iterations, whichever comes
			// first, so a match that never ends still returns.
			for (int n = 0; n < frames && !done(); n++)
			{
				// A tip is handled before the finger: the touch is lifted first so that a held
				// finger does not carry into the tip, and continue skips the finger's move for
				// that frame.
				Button tip = Scene.Root("Match(Clone)").GetComponentsInChildren<Button>().FirstOrDefault(b => b.name.EndsWith("Ok") && b.IsInteractable());
				if (tip != null)
				{
					Input.touches = new Touch[0];
					Program.Press(tip);
					Scene.Frames(1);
					continue;
				}
				bool onPad = Field(mlc, "ballOnPad") != null;
				Ball lowest = balls.Where(b => b.gameObject.activeSelf).OrderBy(b => b.transform.position.y).FirstOrDefault();
				// With follow on and a ball in flight, the finger goes under the lowest active
				// ball, shifted by 0.4·sin(n/97) world units: 0 at n = 0, about 0.4 near n = 152;
				// otherwise it stays at the screen's centre.
				float x = follow && lowest != null && !onPad ? mlc.GameCamera.WorldToScreenPoint(lowest.transform.position + new Vector3(0.4f * Mathf.Sin(n / 97f), 0f)).x : Screen.width / 2f;
				// Began when no finger is down (the first frame, or the frame after a release);
				// while a ball waits on the pad the finger lifts on every twentieth frame (n % 20
				// == 19), and that release launches the ball; otherwise Moved drags the pad.
				TouchPhase phase = Input.touchCount == 0 ? TouchPhase.Began : onPad && n % 20 == 19 ? TouchPhase.Ended : TouchPhase.Moved;
				Input.touches = new[] { new Touch { fingerId = 0, position = new Vector2(x, Screen.height * 0.2f), phase = phase } };
				Scene.Frames(1);
				// Clearing the touches after a release makes the next frame start a new Began
				// touch.
				if (phase == TouchPhase.Ended)
					Input.touches = new Touch[0];
			}
			// No finger is left on the screen for whatever the test does next.
			Input.touches = new Touch[0];
		}

		/* A tree level opened from its pre-match dialog, its intro over. */
		public static GameManager StartLevel(int level)
		{
			GameManager game = Scene.AtHome();
			// Energy is refilled to its maximum before the level is loaded, whatever earlier tests
			// spent.
			PlayerManager.Instance.CurrentPlayer.Energy = EnergyController.MaxEnergy;
			LevelManager.Instance.LoadLevel(level);
			Scene.Frames(30);
			// Thirty frames after LoadLevel the pre-match dialog must be on top; 240 frames after
			// its Play tap let the level's intro finish.
			Assert.IsType<DialogState_PreMatch>(game.CurrentDialogState);
			Tap("btn_play");
			Scene.Frames(240);
			return game;
		}
	}

	[Collection("engine")]
	public class MatchTests
	{
		[Fact]
		public void ABallLaunchedAtTheBricksBreaksOneAndScores()
		{
			GameManager game = Thumb.StartLevel(2);
			MatchStatTracker stats = LevelManager.Instance.MatchStatTracker;
			int bricks = LevelManager.Instance.CurrentLevel.NumberOfDestroyableBricks;
			Assert.Equal(0, stats.Score);

			// Play stops at the first broken brick, with a cap of 3600 frames; the assert of
			// exactly 1 shows that no second brick fell in the same frame.
			Thumb.Play(true, () => stats.destroyableBricksDestroyed > 0, 3600);
			Assert.Equal(1, stats.destroyableBricksDestroyed);
			Assert.True(stats.Score > 0);
			// Null slots, inactive bricks and unbreakable bricks are left out of the count, so it
			// must come to the level's destroyable total less one.
			Assert.Equal(bricks - 1, LevelManager.Instance.CurrentLevel.Bricks.Count(b => b != null && b.gameObject.activeSelf && b.Type != BrickType.Unbreakable));
			Assert.Empty(Scene.Exceptions);
		}

		[Theory]
		[InlineData(2)]
		[InlineData(6)]
		public void ClearingATreeLevelWinsAndUnlocksTheNext(int level)
		{
			Player player = PlayerManager.Instance.CurrentPlayer;
			// The next level is locked and this level's stars cleared first, so the unlock and the
			// stars checked after the win can come only from this play.
			player.GetLevelData(level + 1).locked = true;
			player.GetLevelData(level).starsCount = 0;
			GameManager game = Thumb.StartLevel(level);
			long coins = player.PrimaryCurrency;

			// Any dialog ends the play; with the finger following the ball, the expected dialog is
			// the tree post-match of a win.
			Thumb.Play(true, () => game.CurrentDialogState != null);
			Assert.True(Thumb.Match.WinCondition);
			Assert.IsType<DialogState_LevelTree_Postmatch>(game.CurrentDialogState);
			Assert.False(player.GetLevelData(level + 1).locked);
			Assert.True(player.GetLevelData(level).levelCompleted);
			Assert.True(player.GetLevelData(level).starsCount >= 1);
			Assert.True(player.PrimaryCurrency > coins);

			// The post-match action of a win leads back to Home.
			Thumb.Tap("btn_action");
			Scene.Frames(30);
			Assert.Equal(GameStateEnum.Home, game.CurrentGameStateEnum);
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void LosingTheLastBallOpensSaveMeAndGivingUpTheFailedPostmatch()
		{
			GameManager game = Thumb.StartLevel(2);
			// With follow off the pad stays at the centre, so the balls are lost and Save Me
			// opens.
			Thumb.Play(false, () => game.CurrentDialogState != null);
			Assert.True(Thumb.Match.LoseCondition);
			Assert.IsType<DialogState_SaveMe>(game.CurrentDialogState);

			// Giving up in Save Me opens the failed post-match, whose action reads Replay and
			// reopens the level's pre-match dialog inside the match state.
			Thumb.Tap("quitButton");
			Scene.Frames(60);
			Assert.IsType<DialogState_LevelTree_Postmatch>(game.CurrentDialogState);
			Assert.Contains(game.CurrentDialogState.GetComponentsInChildren<Text>(), t => t.name == "txt_action" && t.text == "Replay");

			Thumb.Tap("btn_action");
			Scene.Frames(30);
			Assert.Equal(GameStateEnum.Match, game.CurrentGameStateEnum);
			Assert.IsType<DialogState_PreMatch>(game.CurrentDialogState);
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void PayingAGemInSaveMeGivesAnotherBall()
		{
			GameManager game = Thumb.StartLevel(2);
			Player player = PlayerManager.Instance.CurrentPlayer;
			// Twenty gems are added so the player can pay; paying takes exactly one, clears the
			// dialog and the lose state, and losing again opens Save Me once more.
			player.AddSecondaryCurrency(20);
			long gems = player.SecondaryCurrency;
			Thumb.Play(false, () => game.CurrentDialogState != null);
			Assert.IsType<DialogState_SaveMe>(game.CurrentDialogState);

			Thumb.Tap("btn_payWithCurrency");
			Scene.Frames(30);
			Assert.Null(game.CurrentDialogState);
			Assert.Equal(gems - 1, player.SecondaryCurrency);
			Assert.False(Thumb.Match.LoseCondition);
			Thumb.Play(false, () => game.CurrentDialogState != null);
			Assert.IsType<DialogState_SaveMe>(game.CurrentDialogState);
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void AStarHuntLevelEndsWhenItsTimeRunsOut()
		{
			Level level = Resources.Load<Level>("Levels/LevelTree/Level-9");
			Assert.Equal(LevelType.StarHunt, level.LevelType);
			FieldInfo maxStarTime = typeof(Level).GetField("maxStarTime", BindingFlags.NonPublic | BindingFlags.Instance);
			float time = level.MaxStarTime;
			// The private maxStarTime of the loaded asset is set to 4 for this run and restored in
			// finally, so later loads of level 9 get the real time back even when an assert fails.
			maxStarTime.SetValue(level, 4f);
			try
			{
				GameManager game = Thumb.StartLevel(9);
				Thumb.Play(true, () => game.CurrentDialogState != null);
				// Time running out must end the level with no win and open Save Me.
				Assert.True(Thumb.Match.TimeRunOut);
				Assert.False(Thumb.Match.WinCondition);
				Assert.IsType<DialogState_SaveMe>(game.CurrentDialogState);
			}
			finally
			{
				maxStarTime.SetValue(level, time);
			}
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void AnUnownedBoosterTappedAfterAnOwnedOneLeavesNoBoosterOn()
		{
			GameManager game = Scene.AtHome();
			Player player = PlayerManager.Instance.CurrentPlayer;
			byte shootingPads = player.BoosterShootingPad, wreckingBalls = player.BoosterWreckingBall;
			// The two unlock levels and the booster counts are saved first and restored in
			// finally; in between, both boosters are unlocked, one shooting pad is owned and no
			// wrecking ball.
			bool locked1 = player.GetLevelData(DialogState_PreMatch.BOOSTER1_UNLOCK_LEVEL).locked, locked2 = player.GetLevelData(DialogState_PreMatch.BOOSTER2_UNLOCK_LEVEL).locked;
			player.GetLevelData(DialogState_PreMatch.BOOSTER1_UNLOCK_LEVEL).locked = false;
			player.GetLevelData(DialogState_PreMatch.BOOSTER2_UNLOCK_LEVEL).locked = false;
			player.BoosterShootingPad = 1;
			player.BoosterWreckingBall = 0;
			try
			{
				LevelManager.Instance.LoadLevel(2);
				Scene.Frames(30);
				Thumb.Tap("btn_booster1");
				Assert.True(Thumb.Match.BoosterActive);
				// Tapping the unowned booster opens the buy dialog, and leaving it must turn off
				// the booster that the first tap turned on.
				Thumb.Tap("btn_booster2");
				Assert.IsType<DialogState_BuyBooster>(game.CurrentDialogState);
				Thumb.Tap("btn_exit");
				Assert.IsType<DialogState_PreMatch>(game.CurrentDialogState);
				Assert.False(Thumb.Match.BoosterActive);
			}
			finally
			{
				player.BoosterShootingPad = shootingPads;
				player.BoosterWreckingBall = wreckingBalls;
				player.GetLevelData(DialogState_PreMatch.BOOSTER1_UNLOCK_LEVEL).locked = locked1;
				player.GetLevelData(DialogState_PreMatch.BOOSTER2_UNLOCK_LEVEL).locked = locked2;
				// Going Home at the end leaves the next test outside this level's pre-match
				// dialog.
				Scene.AtHome();
			}
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void ANewBrickTypeTipShowsOnTheFirstPlayOfItsLevel()
		{
			Player player = PlayerManager.Instance.CurrentPlayer;
			// An unvisited level 3 and a moving-brick tip reset to 0 make this a first play with
			// the tip unseen; starting the level shows the tip and marks the level as visited.
			player.GetLevelData(3).analytics_levelVisited = false;
			player.SetTutorialTipData((int)TutorialTip.TutorialTipType.NewBrickType_Moving, 0);
			Thumb.StartLevel(3);
			Assert.True(Thumb.Match.TutorialTip_NewBrickType_Moving.gameObject.activeSelf);
			Assert.True(player.GetLevelData(3).analytics_levelVisited);

			Thumb.Tap("btn_newBrickMovingOk");
			Assert.False(Thumb.Match.TutorialTip_NewBrickType_Moving.gameObject.activeSelf);
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void ABallPastTheTopBricksStartsTheNextBreakoutRound()
		{
			GameManager game = Scene.AtHome();
			LevelManager.Instance.LoadBreakoutLevelCollection();
			Scene.Frames(60);
			Assert.IsType<DialogState_Breakout_PreMatch>(game.CurrentDialogState);
			// The two tip buttons are tapped only when they are interactable, so the loop also
			// works when the breakout tips are not shown; btn_play then starts the round.
			foreach (string button in new[] { "btn_tipNext", "btn_tipDone", "btn_play" })
			{
				if (game.CurrentDialogState.GetComponentsInChildren<Button>().Any(b => b.name == button && b.IsInteractable()))
					Thumb.Tap(button);
				Scene.Frames(60);
			}
			Assert.Null(game.CurrentDialogState);
			MatchStatTracker stats = LevelManager.Instance.MatchStatTracker;
			Level first = LevelManager.Instance.CurrentLevel;

			// Play also stops at any dialog, so a lost ball ends it early and the assert of one
			// cleared round then fails.
			Thumb.Play(true, () => stats.levelsCleared > 0 || game.CurrentDialogState != null);
			Assert.Equal(1, stats.levelsCleared);
			Assert.True(stats.Score >= 1000);
			// Clearing a round must swap in a new Level object that is still of the breakout type.
			Assert.NotSame(first, LevelManager.Instance.CurrentLevel);
			Assert.Equal(LevelType.Breakout, LevelManager.Instance.CurrentLevel.LevelType);
			Assert.Empty(Scene.Exceptions);
		}
	}
}
