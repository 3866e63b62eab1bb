/*
 * The engine stand-in running the game's own objects in this process: the first scene made as the
 * host makes it wakes, loads Home and Match from Resources and runs frames; a dialog comes from its
 * prefab through GameManager; a coroutine of GlobalSettings finishes; clones keep their own fields;
 * an exception in a frame makes the game quit. Scene is the one shared scene of the "engine" tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Titan.Audio;
using Titan.DialogStates;
using Titan.Managers;
using Titan.Ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Titan.Tests
{
	[CollectionDefinition("engine", DisableParallelization = true)]
	public class EngineCollection
	{
	}

	/* The host's first scene, made once per test process (or found, if another test made it), and the exceptions logged. */
	public static class Scene
	{
		public static readonly List<string> Exceptions = new List<string>();
		static readonly List<string> startExceptions = new List<string>();
		static bool made;

		public static GameManager Game
		{
			get
			{
				if (!made)
				{
					made = true;
					Application.logMessageReceived += (text, stack, type) =>
					{
						if (type == LogType.Exception)
							Exceptions.Add(text + "\n" + stack);
					};
					if (GameManager.Instance == null)
						Make();
					for (int n = 0; n < 600 && !GameManager.Instance.isLoadingFinished; n++)
						Frames(1);
					/* A first session opens level 1 with the intro story: a player taps through it. */
					Frames(120);
					foreach (string name in TutorialTip_MatchIntroStory.IsTutorialInProgress ? new[] { "btn_introNext1", "btn_introNext2", "btn_introNext3" } : new string[0])
					{
						Frames(60);
						Program.Press(PlayerLoop.RootGameObjects().SelectMany(g => g.GetComponentsInChildren<Button>()).First(b => b.name == name));
					}
					Frames(60);
					startExceptions.AddRange(Exceptions);
				}
				return GameManager.Instance;
			}
		}

		/* The scene as host/Program.cs makes it. */
		static void Make()
		{
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "titan-tests", Path.GetRandomFileName());
			/* The remote config switches the daily reward on. */
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "remote_config.json"), "{\"daily_reward_enabled\":1}");
			Program.MakeFirstScene();
		}

		/* What went wrong while the scene started, whichever test made it. */
		public static List<string> StartExceptions { get { return Game == null ? null : startExceptions; } }

		public static void Frames(int count)
		{
			for (int n = 0; n < count; n++)
				PlayerLoop.RunFrame(1f / 60f);
		}

		/* Home with no dialog open, the state a test starts from; forgets earlier exceptions. */
		public static GameManager AtHome()
		{
			GameManager game = Game;
			while (game.CurrentDialogState != null)
				game.CloseCurrentDialog();
			if (game.CurrentGameStateEnum != GameStateEnum.Home)
				game.SwitchGameState(GameStateEnum.Home);
			Frames(2);
			Exceptions.Clear();
			return game;
		}

		public static GameObject Root(string name)
		{
			return PlayerLoop.RootGameObjects().Single(g => g.name == name);
		}
	}

	[Collection("engine")]
	public class EngineTests
	{
		[Fact]
		public void TheFirstSceneWakesLoadsHomeAndMatchAndRunsFrames()
		{
			Assert.Empty(Scene.StartExceptions);
			GameManager game = Scene.AtHome();
			Assert.True(Scene.Root("Home(Clone)").activeInHierarchy);
			Assert.Contains(Scene.Root("Home(Clone)").GetComponentsInChildren<Text>(), t => t.gameObject.name == "capsuleLevel" && t.text == "1");

			LevelManager.Instance.LoadLevel(1);
			Scene.Frames(120);
			Assert.Equal(GameStateEnum.Match, game.CurrentGameStateEnum);
			Assert.True(Scene.Root("Match(Clone)").activeInHierarchy);
			Assert.False(Scene.Root("Home(Clone)").activeSelf);
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void ADialogOpensFromItsPrefabStacksAndClosesThroughGameManager()
		{
			GameManager game = Scene.AtHome();
			game.OpenDialog(DialogStateEnum.DialogState_Settings);
			DialogState settings = game.CurrentDialogState;
			Assert.IsType<DialogState_Settings>(settings);
			Assert.Equal(DialogStateEnum.DialogState_Settings, settings.thisDialogStateEnum);
			Assert.True(settings.gameObject.activeInHierarchy);

			game.OpenDialog(DialogStateEnum.DialogState_LivesFull);
			Scene.Frames(2);
			Assert.IsType<DialogState_LivesFull>(game.CurrentDialogState);
			Assert.Equal(new[] { settings }, game.DialogStateStack);
			Assert.False(settings.gameObject.activeSelf);

			game.CloseCurrentDialog();
			Assert.Same(settings, game.CurrentDialogState);
			Assert.True(settings.gameObject.activeInHierarchy);
			game.CloseCurrentDialog();
			Assert.Null(game.CurrentDialogState);
			Assert.False(game.IsDialogActive);
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void TheConnectionTestOfGlobalSettingsFinishesAndRecordsTheRating()
		{
			GameManager game = Scene.AtHome();
			GlobalSettings.Instance.AppWasRated = false;
			GlobalSettings.Instance.HasInternetConnection = false;
			game.TestInternetConnection();
			for (int n = 0; n < 200 && !GlobalSettings.Instance.AppWasRated; n++)
			{
				Scene.Frames(1);
				System.Threading.Thread.Sleep(5);
			}
			Assert.True(GlobalSettings.Instance.HasInternetConnection);
			Assert.True(GlobalSettings.Instance.HasWifiConnection);
			Assert.True(GlobalSettings.Instance.AppWasRated);
		}

		[Fact]
		public void WithoutAReplyTheConnectionTestFindsNoInternetAndRecordsNoRating()
		{
			GameManager game = Scene.AtHome();
			GlobalSettings.Instance.AppWasRated = false;
			GlobalSettings.Instance.HasInternetConnection = true;
			string address = Ping.PingAddress;
			Ping.PingAddress = "240.0.0.1";
			try
			{
				game.TestInternetConnection();
				Scene.Frames(190);
			}
			finally
			{
				Ping.PingAddress = address;
			}
			Assert.False(GlobalSettings.Instance.HasInternetConnection);
			Assert.False(GlobalSettings.Instance.AppWasRated);
		}

		[Fact]
		public void EachClonedDebugButtonWritesItsOwnText()
		{
			Transform menu = Scene.Game.GetComponentInChildren<DebugManager>(true).transform;
			List<string> texts = menu.GetComponentsInChildren<UiButton>(true).Where(b => b.name == "debugMenuTemplateActionButton(Clone)").Select(b => b.GetComponentInChildren<Text>(true).text).ToList();
			Assert.Contains("+1000 coins", texts);
			Assert.Equal(texts.Count, texts.Distinct().Count());
			Assert.Equal("", menu.GetComponentsInChildren<UiButton>(true).Single(b => b.name == "debugMenuTemplateActionButton").GetComponentInChildren<Text>(true).text);
		}

		[Fact]
		public void AnExceptionInAFrameIsLoggedAndTheGameQuits()
		{
			GameManager game = Scene.AtHome();
			Application.quitRequested = false;
			game.StartCoroutine(FailNextFrame());
			Assert.False(Application.quitRequested);
			Scene.Frames(1);
			Assert.True(Application.quitRequested);
			Assert.Contains(Scene.Exceptions, e => e.Contains("broken frame"));
			Application.quitRequested = false;
		}

		static IEnumerator FailNextFrame()
		{
			yield return null;
			throw new InvalidOperationException("broken frame");
		}
	}
}
