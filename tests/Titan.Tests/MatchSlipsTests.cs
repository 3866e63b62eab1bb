/*
 * The plain slips of the match code, each shown in a running match: the game starts in this
 * process as the host starts it (a first session opens level 1 after the intro story), and the match's
 * own objects are then driven through the game's methods, a frame at a time.
 */
using System.Linq;
using Titan.GameStates;
using Titan.Managers;
using Titan.Match;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Titan.Tests
{
	[Collection("engine")]
	public class MatchSlipsTests
	{
		/* The running match of level 1, in the game that the tests share. */
		static MatchLogicController Match()
		{
			if (Scene.Game.CurrentGameStateEnum != GameStateEnum.Match)
				LevelManager.Instance.LoadLevel(1);
			Dismiss();
			return (MatchLogicController)MatchGameState.Instance.LogicController;
		}

		/* Taps through the tips that hold play: the intro story of a first session (told again when level 1 starts
		   again), a tip's "Ok" and the breakout quests tip. */
		static void Dismiss()
		{
			for (int n = 0; n < 10 && Tap(name => name.StartsWith("btn_intro") || name.StartsWith("btn_tip") || name.StartsWith("btn_") && name.EndsWith("Ok")); n++)
			{
			}
		}

		/* A finger on the active button so named, as the host taps it; then a second of play. */
		static bool Tap(System.Func<string, bool> named)
		{
			Button button = PlayerLoop.RootGameObjects().SelectMany(g => g.GetComponentsInChildren<Button>()).FirstOrDefault(b => b.enabled && b.IsInteractable() && named(b.name));
			if (button == null)
				return false;
			Program.Press(button);
			Frames(60);
			return true;
		}

		static void Frames(int n)
		{
			for (; n > 0; n--)
				PlayerLoop.RunFrame(1f / 60f);
		}

		/* A finger on the screen and off again launches the ball waiting on the pad (its trail off) once the level's
		   intro is over; then every ball is held still until time runs at full speed. */
		static MatchLogicController Playing()
		{
			MatchLogicController mlc = Match();
			for (int n = 0; n < 300 && BallPool.Instance.ActiveBalls.Any(b => !b.TrailRenderer.enabled); n++)
				foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
				{
					Input.touches = new[] { new Touch { fingerId = 0, position = new Vector2(540f, 300f), phase = phase } };
					Frames(1);
					Input.touches = new Touch[0];
				}
			foreach (Ball ball in BallPool.Instance.ActiveBalls)
				ball.Velocity = 0f;
			/* Play speeds up from a standstill after a tip or a dialog. */
			Dismiss();
			for (int n = 0; n < 600 && Time.timeScale < 1f; n++)
				Frames(1);
			return mlc;
		}

		[Fact]
		public void BallReachingABrickCornerBouncesOffIt()
		{
			Playing();
			Level level = LevelManager.Instance.CurrentLevel;
			/* The left end of the lower row: nothing lies left of or below its bottom-left corner. */
			Brick brick = level.Bricks[24];
			Vector2 corner = (Vector2)brick.transform.position - (Vector2)level.BrickSizeAndOffset / 2f;
			Ball ball = BallPool.Instance.ActiveBalls.First.Value;
			ball.Direction = new Vector2(1f, 1f).normalized;
			ball.transform.position = corner - ball.Direction * (ball.Radius + 0.02f);
			ball.Velocity = 3f;
			Frames(1);
			ball.Velocity = 0f;
			Assert.True(ball.Direction.x < 0f && ball.Direction.y < 0f, "the ball goes on " + ball.Direction);
			Assert.Null(level.Bricks[24]);
		}

		[Fact]
		public void FadingBrickScoresDouble()
		{
			MatchLogicController mlc = Match();
			Level level = LevelManager.Instance.CurrentLevel;
			int normal = ScoreOf(mlc, level, level.Bricks[26]);
			level.Bricks[27].MarkAsFading();
			Assert.Equal(2 * normal, ScoreOf(mlc, level, level.Bricks[27]));
		}

		static int ScoreOf(MatchLogicController mlc, Level level, Brick brick)
		{
			mlc.ComboController.Reset();
			int before = LevelManager.Instance.MatchStatTracker.Score;
			Assert.True(brick.TakeDamage(100, level));
			return LevelManager.Instance.MatchStatTracker.Score - before;
		}

		[Fact]
		public void BrickSpawnedAboveTheTopRowBecomesTheTop()
		{
			Playing();
			Level level = LevelManager.Instance.CurrentLevel;
			BrickPool pool = BrickPool.Instance;
			/* Level 1 fills rows 2 and 3; a spawning brick in row 2 can only spawn into row 1 above it. */
			Brick old = level.Bricks[17];
			pool.Put(old, true);
			Brick spawning = pool.Pull((byte)BrickType.Spawning, 17);
			spawning.Place(old.transform.localPosition, false);
			level.Bricks[17] = spawning;
			Assert.Equal(2, pool.HighestBrickRow);
			for (int n = 0; n < 11 * 60 && new[] { 8, 9, 10 }.All(i => level.Bricks[i] == null); n++)
				Frames(1);
			Assert.True(new[] { 8, 9, 10 }.Any(i => level.Bricks[i] != null), "nothing spawned");
			Assert.Equal(1, pool.HighestBrickRow);
		}

		[Fact]
		public void SecondTripleBallIsADistinctObject()
		{
			Playing();
			PowerUp first = PowerUpPool.Instance.Pull(PowerUp.PowerUpType.TripleBall, Pad.Instance.transform.position);
			Frames(1);
			Assert.False(first.gameObject.activeSelf, "the pad did not catch it");
			PowerUp second = PowerUpPool.Instance.Pull(PowerUp.PowerUpType.TripleBall, new Vector2(0f, 1f));
			Assert.NotSame(first, second);
		}

		[Fact]
		public void CoinLeftInFlightGetsItsShadowBack()
		{
			Playing();
			PowerUp coin = PowerUpPool.Instance.Pull(PowerUp.PowerUpType.Coin, new Vector2(0f, 1f));
			Transform shadow = coin.GetComponentsInChildren<SpriteRenderer>(true).First(r => r.name == "shadow").transform;
			float full = Resources.Load<GameObject>("PowerUps/PowerUp-Coin").GetComponentsInChildren<SpriteRenderer>(true).First(r => r.name == "shadow").transform.localScale.x;
			Assert.NotEqual(full, shadow.localScale.x);
			/* The level is left and started again while the coin falls. */
			LevelManager.Instance.LoadLevel(1);
			Assert.Equal(full, shadow.localScale.x);
		}

		/* A breakout run started from home through its dialog's Play button; level 1 again afterwards. */
		static void InBreakout(System.Action play)
		{
			Match();
			GameManager.Instance.SwitchGameState(GameStateEnum.Home);
			LevelManager.Instance.LoadBreakoutLevelCollection();
			try
			{
				Dismiss();
				Assert.True(Tap(name => name == "btn_play"));
				Playing();
				play();
			}
			finally
			{
				GameManager.Instance.SwitchGameState(GameStateEnum.Home);
				LevelManager.Instance.LoadLevel(1);
			}
		}

		static void Catch(PowerUp.PowerUpType type)
		{
			PowerUpPool.Instance.Pull(type, Pad.Instance.transform.position);
			Frames(1);
		}

		[Fact]
		public void ThirdFasterBallsExtendsTheRunningOne()
		{
			InBreakout(() =>
			{
				float before = Ball.GlobalBallVelocity;
				Catch(PowerUp.PowerUpType.FasterBalls);
				Catch(PowerUp.PowerUpType.FasterBalls);
				Catch(PowerUp.PowerUpType.FasterBalls);
				Frames(90);
				/* One speed-up of 2 (BREAKOUT_SPEEDUP_VALUE), made longer by the second and third. */
				Assert.Equal(before + 2f, Ball.GlobalBallVelocity, 3);
			});
		}

		[Fact]
		public void SlowerBallsWorksAgainAfterARunLeftMidEffect()
		{
			InBreakout(() => Catch(PowerUp.PowerUpType.SlowerBalls));
			InBreakout(() =>
			{
				float before = Ball.GlobalBallVelocity;
				Catch(PowerUp.PowerUpType.SlowerBalls);
				Frames(90);
				Assert.Equal(before - 1.5f, Ball.GlobalBallVelocity, 3);
			});
		}

		[Fact]
		public void FireBallReusedFromThePoolKeepsOneParticleSystem()
		{
			Match();
			PowerUp fireBall = PowerUpPool.Instance.Pull(PowerUp.PowerUpType.FireBall, new Vector2(0f, 1f));
			fireBall.PowerUp_Deactivate();
			Assert.Same(fireBall, PowerUpPool.Instance.Pull(PowerUp.PowerUpType.FireBall, new Vector2(0f, 1f)));
			Assert.Single(fireBall.GetComponentsInChildren<ParticleSystem>(true));
			fireBall.PowerUp_Deactivate();
		}

		[Fact]
		public void LevelBackgroundTakesTheSchemeColour()
		{
			MatchLogicController mlc = Match();
			BrickPool.Instance.ApplyBrickColorScheme(1);
			Assert.Equal(BrickPool.Instance.CurrentBrickTheme.BrickColorSchemes[1].BackgroundColor, mlc.LevelBackgroundMaterial.GetColor(Shader.PropertyToID("_Color")));
		}

		[Fact]
		public void SideShakeKeepsTheRunningUpShake()
		{
			MatchLogicController mlc = Match();
			Transform camera = mlc.CameraShakeController.transform;
			Frames(60);
			Vector3 rest = camera.localPosition;
			/* A brick hit from below shakes the camera up and down; a side wall hit just after, left and right. */
			mlc.CameraShakeController.ShakeCamera(0f, 1f);
			mlc.CameraShakeController.ShakeCamera(1f, 0f);
			Frames(1);
			Vector3 shake = camera.localPosition - rest;
			Assert.True(shake.x > 0f);
			Assert.Equal(shake.x, shake.y, 4);
		}
	}
}
