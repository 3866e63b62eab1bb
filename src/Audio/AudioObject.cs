/*
 * A sound asset: a clip with its volume and pitch. A sound effect plays through
 * AudioManager.PlaySoundEffect; one marked as music plays as the single music track through
 * AudioManager.PlayMusic and can be stopped and asked whether it still plays. An object asked to
 * play more than once in one frame plays once; GameManager calls ResetAudioObject every frame.
 */
using System.Collections.Generic;
using Titan.Managers;
using UnityEngine;

namespace Titan.Audio
{
	public class AudioObject : ScriptableObject
	{
		private static readonly HashSet<AudioObject> playedThisFrame = new HashSet<AudioObject>();

		[SerializeField]
		private AudioClip clip;

		[SerializeField]
		private float volume = 1f;

		[SerializeField]
		private float pitch = 1f;

		[SerializeField]
		private bool isMusic;

		private AudioSourceBatchController_Music.MusicController musicController;

		internal AudioClip Clip { get { return clip; } }
		internal float Volume { get { return volume; } }
		internal float Pitch { get { return pitch; } }

		public static void ResetAudioObject()
		{
			playedThisFrame.Clear();
		}

		public void Play()
		{
			Play(1f, 1f);
		}

		public void Play(float volumeFactor)
		{
			Play(volumeFactor, 1f);
		}

		/// <summary>
		/// The factors scale a sound effect's volume and pitch; music plays at its own values.
		/// </summary>
		public void Play(float volumeFactor, float pitchFactor)
		{
			if (AudioManager.Instance == null || !playedThisFrame.Add(this))
			{
				return;
			}

			if (isMusic)
			{
				musicController = AudioManager.Instance.PlayMusic(this);
			}
			else
			{
				AudioManager.Instance.PlaySoundEffect(clip, pitch * pitchFactor, volume * volumeFactor);
			}
		}

		public void Stop()
		{
			if (IsMusicPlaying())
			{
				musicController.Stop();
			}
			musicController = null;
		}

		public bool IsMusicPlaying()
		{
			return musicController != null && musicController.AudioObject == this;
		}
	}
}
