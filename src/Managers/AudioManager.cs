/*
 * Holds the scene's single AudioManager, which routes music and sound effects to their batch
 * controllers and sets volumes on an AudioMixer. Each volume property takes a value from 0 to 1,
 * maps it linearly to -80..0 dB, caches the dB value and writes it to the exposed mixer parameter.
 * The getters convert the cached value back and never read the mixer. AdsManager calls PauseMusic
 * and ResumeMusic around ads.
 */
using System;
using Titan.Audio;
using UnityEngine;
using UnityEngine.Audio;

namespace Titan.Managers
{
	public class AudioManager : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Awake, so Instance is null until this component has awoken, and callers that
		/// run earlier get null.
		/// </summary>
		private static AudioManager instance;

		public static AudioManager Instance
		{
			get
			{
				return instance;
			}
		}

		[SerializeField]
		private AudioMixer mainAudioMixer;

		[SerializeField]
		private AudioSourceBatchController_Music musicBatchController;

		[SerializeField]
		private AudioSourceBatchController_Sfx soundEffectBatchController;

		#region Fields

		/// <summary>
		/// Cached dB levels. They start at 0f, so each getter reports 1 until its setter runs,
		/// whatever the mixer holds.
		/// </summary>
		private float masterVolume;
		private float musicVolume;
		private float effectVolume;

		private const float MINVALUE = -80f;
		private const float MAXVALUE = 0f;

		#endregion

		#region ExposedAudioMixerProperties

		/// <summary>
		/// These must match the mixer's exposed parameter names; AudioMixer.SetFloat returns false
		/// and changes nothing when a name is not found.
		/// </summary>
		private const string MASTER_VOLUME_PROPERTY = "MasterVolume";
		private const string MUSIC_VOLUME_PROPERTY = "MusicVolume";
		private const string EFFECT_VOLUME_PROPERTY = "SfxVolume";

		#endregion

		public GlobalAudioObjects globalAudioObjects;

		/// <summary>
		/// Registers the single instance of this class.
		/// </summary>
		private void Awake()
		{
			// A second AudioManager throws here, and the first registration stays in place.
			if (instance != null)
			{
				throw new InvalidOperationException("There can only be one instance of the AudioManager class!");
			}

			instance = this;
		}
		
		#region Properties

		public float MasterVolume
		{
			get
			{
				return DbToNormalizedVolume(this.masterVolume);
			}
			set
			{
				this.masterVolume = NormalizedVolumeToDb(value);
				this.mainAudioMixer.SetFloat(MASTER_VOLUME_PROPERTY,
					this.masterVolume);
			}
		}

		public void PauseMusic()
		{
			musicBatchController.PauseAll();
		}

		public void ResumeMusic()
		{
			musicBatchController.UnPauseAll();
		}

		public float MusicVolume
		{
			get
			{
				return DbToNormalizedVolume(this.musicVolume);
			}
			set
			{
				this.musicVolume = NormalizedVolumeToDb(value);
				this.mainAudioMixer.SetFloat(MUSIC_VOLUME_PROPERTY,
					this.musicVolume);
			}
		}

		public float EffectVolume
		{
			get
			{
				return DbToNormalizedVolume(this.effectVolume);
			}
			set
			{
				this.effectVolume = NormalizedVolumeToDb(value);
				this.mainAudioMixer.SetFloat(EFFECT_VOLUME_PROPERTY,
					this.effectVolume);
			}
		}

		#endregion

		public AudioSourceBatchController_Music.MusicController PlayMusic(AudioObject audioObject)
		{
			return musicBatchController.PlayAudioClip(audioObject);
		}

		public void PlaySoundEffect(AudioClip audioClip, float pitch, float volume)
		{
			soundEffectBatchController.PlayAudioClip(audioClip, false, pitch, volume);
		}

		private float NormalizedVolumeToDb(float normalizedVolume)
		{
			// Mathf.Lerp clamps its factor, so 0.5 gives -40 dB, 1.5 gives 0 dB and -1 gives -80
			// dB.
			return Mathf.Lerp(MINVALUE, MAXVALUE, normalizedVolume);
		}

		private float DbToNormalizedVolume(float dbVolume)
		{
			// InverseLerp also clamps, so -40 dB returns 0.5, and the round trip holds for inputs
			// from 0 to 1.
			return (Mathf.InverseLerp(MINVALUE, MAXVALUE, dbVolume));
		}

		[Serializable]
		public class GlobalAudioObjects
		{
			// Background Music
			public AudioObject mainMenuMusicAO;    // To main menu and any other UI management
			public AudioObject matchMusicAO;       // To the playing board, gameplay, and etc.

			// Sound Effects
			public AudioObject coinAO;
			public AudioObject gemAO;
			public AudioObject buttonSound_Low;
			public AudioObject buttonSound_High;
		}
	}
}
