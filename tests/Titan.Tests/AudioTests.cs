/*
 * Sound through the game's flow: the menu music starts once and gives way to the match music, which
 * stops when the match ends; a sound asked for twice in one frame plays once; Settings' music and
 * sound toggles set the mixer's volumes. Play holds the finger and match steps the other tests share.
 */
using System.Linq;
using System.Reflection;
using Titan.GameStates;
using Titan.Managers;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Titan.Tests
{
	static class Play
	{
		/* A finger on the active, interactable button of that name, as the host taps. */
		public static void Tap(string name)
		{
			Button button = PlayerLoop.RootGameObjects().SelectMany(g => g.GetComponentsInChildren<Button>()).First(b => b.name == name && b.IsInteractable());
			Program.Press(button);
			Scene.Frames(1);
		}

		/* From Home: the level's pre-match dialog, Play, the level-type intro, then a finger launches the ball. */
		public static void StartLevel(int id)
		{
			PlayerManager.Instance.CurrentPlayer.Energy = Titan.Ui.EnergyController.MaxEnergy;
			LevelManager.Instance.LoadLevel(id);
			Scene.Frames(30);
			Tap("btn_play");
			Scene.Frames(240);
			foreach (var (x, phase) in new[] { (540f, TouchPhase.Began), (700f, TouchPhase.Moved), (700f, TouchPhase.Ended) })
			{
				Input.touches = new[] { new Touch { fingerId = 0, position = new Vector2(x, 300), phase = phase } };
				Scene.Frames(1);
			}
			Input.touches = new Touch[0];
		}

		/* The level's goal is met; the ending runs until the post-match dialog opens. */
		public static void Win()
		{
			((MatchLogicController)MatchGameState.Instance.LogicController).SetWinCondition();
			for (int n = 0; n < 600 && GameManager.Instance.CurrentDialogState == null; n++)
				Scene.Frames(1);
		}
	}

	[Collection("engine")]
	public class AudioTests
	{
		static AudioManager.GlobalAudioObjects Sounds { get { return AudioManager.Instance.globalAudioObjects; } }

		static AudioSource[] Playing(bool music)
		{
			return AudioManager.Instance.GetComponentsInChildren<AudioSource>(true).Where(s => s.loop == music && s.isPlaying).ToArray();
		}

		[Fact]
		public void TheMenuMusicStartsOnceAndTheMatchMusicStopsAtTheEndOfTheMatch()
		{
			GameManager game = Scene.AtHome();
			AudioSource menu = Assert.Single(Playing(true));
			Assert.True(Sounds.mainMenuMusicAO.IsMusicPlaying());

			LevelManager.Instance.LoadLevel(2);
			Scene.Frames(30);
			Play.Tap("btn_goToMainMenu");
			Scene.Frames(30);
			Assert.Equal(GameStateEnum.Home, game.CurrentGameStateEnum);
			Assert.Same(menu, Assert.Single(Playing(true)));

			Play.StartLevel(2);
			Assert.NotSame(menu, Assert.Single(Playing(true)));
			Assert.True(Sounds.matchMusicAO.IsMusicPlaying());
			Assert.False(Sounds.mainMenuMusicAO.IsMusicPlaying());

			Play.Win();
			Assert.Empty(Playing(true));
			Assert.False(Sounds.matchMusicAO.IsMusicPlaying());
			Play.Tap("btn_goHome");
			Scene.Frames(30);
			Assert.Equal(GameStateEnum.Home, game.CurrentGameStateEnum);
			Assert.Single(Playing(true));
			Assert.True(Sounds.mainMenuMusicAO.IsMusicPlaying());
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void ASoundAskedForTwiceInAFramePlaysOnceAndAgainTheNextFrame()
		{
			Scene.AtHome();
			Scene.Frames(90);
			int before = Playing(false).Length;
			Sounds.coinAO.Play(0.5f);
			Sounds.coinAO.Play();
			AudioSource coin = Assert.Single(Playing(false).Skip(before));
			Assert.Equal(0.5f, coin.volume);
			Assert.Equal(before + 1, Playing(false).Length);

			Scene.Frames(1);
			Sounds.coinAO.Play();
			Assert.Equal(before + 2, Playing(false).Length);
		}

		[Fact]
		public void SettingsMusicAndSoundTogglesSetTheMixerVolumesAndARestartKeepsThem()
		{
			GameManager game = Scene.AtHome();
			AudioMixer mixer = (AudioMixer)typeof(AudioManager).GetField("mainAudioMixer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AudioManager.Instance);
			float Volume(string name) { Assert.True(mixer.GetFloat(name, out float db)); return db; }
			AllOn();
			game.OpenDialog(DialogStateEnum.DialogState_Settings);
			Scene.Frames(2);
			try
			{
				Play.Tap("btn_Music");
				Assert.Equal(-80f, Volume("MusicVolume"));
				Play.Tap("btn_Music");
				Assert.Equal(0f, Volume("MusicVolume"));
				Play.Tap("btn_SoundFX");
				Assert.Equal(-80f, Volume("SfxVolume"));
				Assert.Equal(0f, Volume("MusicVolume"));
				Play.Tap("btn_Music");

				/* A restart starts with a fresh mixer; Home's Start applies the player's choices again. */
				mixer.SetFloat("MusicVolume", 0f);
				mixer.SetFloat("SfxVolume", 0f);
				((HomeUiController)HomeGameState.Instance.UiController).SetupMusicAndSFXOnStart();
				Assert.Equal(-80f, Volume("MusicVolume"));
				Assert.Equal(-80f, Volume("SfxVolume"));
			}
			finally
			{
				AllOn();
			}
		}

		/* Music and sound on at full volume, whatever earlier tests left. */
		static void AllOn()
		{
			PlayerManager.Instance.CurrentPlayer.AudioMusicEnabled = PlayerManager.Instance.CurrentPlayer.AudioSFXEnabled = true;
			AudioManager.Instance.MusicVolume = AudioManager.Instance.EffectVolume = 1f;
			((HomeUiController)HomeGameState.Instance.UiController).SetupMusicAndSFXOnStart();
		}
	}
}
