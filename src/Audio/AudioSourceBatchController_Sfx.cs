/*
 * Plays sound effects on a pool of AudioSources of its own, routed to the mixer's sound-effect
 * group: a free source if there is one, otherwise the one whose turn it is.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Titan.Audio
{
	public class AudioSourceBatchController_Sfx : MonoBehaviour
	{
		[SerializeField]
		private AudioMixerGroup outputAudioMixerGroup;

		[SerializeField]
		private int numberOfAudioSources = 8;

		private AudioSource[] audioSources;
		private int nextAudioSource;

		internal static AudioSource[] CreateAudioSources(GameObject owner, int count, AudioMixerGroup group)
		{
			AudioSource[] sources = new AudioSource[System.Math.Max(1, count)];
			for (int i = 0; i < sources.Length; i++)
			{
				sources[i] = owner.AddComponent<AudioSource>();
				sources[i].outputAudioMixerGroup = group;
			}
			return sources;
		}

		public AudioSource PlayAudioClip(AudioClip clip, bool loop, float pitch, float volume)
		{
			if (audioSources == null)
			{
				audioSources = CreateAudioSources(gameObject, numberOfAudioSources, outputAudioMixerGroup);
			}

			AudioSource source = null;
			for (int i = 0; i < audioSources.Length && source == null; i++)
			{
				if (!audioSources[i].isPlaying)
				{
					source = audioSources[i];
				}
			}
			if (source == null)
			{
				source = audioSources[nextAudioSource];
				nextAudioSource = (nextAudioSource + 1) % audioSources.Length;
			}

			source.clip = clip;
			source.loop = loop;
			source.pitch = pitch;
			source.volume = volume;
			source.Play();
			return source;
		}
	}
}
