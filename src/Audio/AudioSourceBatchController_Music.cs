/*
 * Plays the music: one looping track at a time, on a small pool of AudioSources of its own that
 * are routed to the mixer's music group. Starting a track stops the one playing.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Titan.Audio
{
	public class AudioSourceBatchController_Music : MonoBehaviour
	{
		public class MusicController
		{
			private readonly AudioSource audioSource;
			private AudioObject audioObject;

			internal MusicController(AudioSource audioSource)
			{
				this.audioSource = audioSource;
			}

			/// <summary>
			/// The track this controller plays, or null once stopped.
			/// </summary>
			public AudioObject AudioObject { get { return audioObject; } }

			internal void Play(AudioObject track)
			{
				audioObject = track;
				audioSource.clip = track.Clip;
				audioSource.volume = track.Volume;
				audioSource.pitch = track.Pitch;
				audioSource.loop = true;
				audioSource.Play();
			}

			public void Stop()
			{
				audioObject = null;
				audioSource.Stop();
			}

			internal void Pause()
			{
				audioSource.Pause();
			}

			internal void UnPause()
			{
				audioSource.UnPause();
			}
		}

		[SerializeField]
		private AudioMixerGroup outputAudioMixerGroup;

		[SerializeField]
		private int numberOfAudioSources = 2;

		private MusicController[] controllers;
		private int nextController;

		private MusicController[] Controllers
		{
			get
			{
				if (controllers == null)
				{
					AudioSource[] sources = AudioSourceBatchController_Sfx.CreateAudioSources(gameObject, numberOfAudioSources, outputAudioMixerGroup);
					controllers = new MusicController[sources.Length];
					for (int i = 0; i < sources.Length; i++)
					{
						controllers[i] = new MusicController(sources[i]);
					}
				}
				return controllers;
			}
		}

		public MusicController PlayAudioClip(AudioObject audioObject)
		{
			MusicController[] all = Controllers;
			for (int i = 0; i < all.Length; i++)
			{
				if (all[i].AudioObject != null)
				{
					all[i].Stop();
				}
			}

			MusicController controller = all[nextController];
			nextController = (nextController + 1) % all.Length;
			controller.Play(audioObject);
			return controller;
		}

		public void PauseAll()
		{
			foreach (MusicController controller in Controllers)
			{
				controller.Pause();
			}
		}

		public void UnPauseAll()
		{
			foreach (MusicController controller in Controllers)
			{
				controller.UnPause();
			}
		}
	}
}
