/* Stand-in for UnityEngine's AudioSource and AudioClip and UnityEngine.Audio's AudioMixer: nothing is heard; a source knows what it plays and for how long, a mixer remembers its floats. */
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		[SerializeField] float seconds = 1f;
		public float length { get { return seconds; } }
	}

	public class AudioSource : Behaviour
	{
		float startedAt = -1f, pausedAt = -1f;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float pitch { get; set; } = 1f;
		public float volume { get; set; } = 1f;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		public bool isPlaying
		{
			get { return startedAt >= 0f && pausedAt < 0f && (loop || clip != null && Time.realtimeSinceStartup < startedAt + clip.length / System.Math.Max(pitch, 0.01f)); }
		}
		public void Play()
		{
			startedAt = Time.realtimeSinceStartup;
			pausedAt = -1f;
		}
		public void Stop() { startedAt = pausedAt = -1f; }
		public void Pause()
		{
			if (startedAt >= 0f && pausedAt < 0f)
				pausedAt = Time.realtimeSinceStartup;
		}
		public void UnPause()
		{
			if (pausedAt >= 0f)
				startedAt += Time.realtimeSinceStartup - pausedAt;
			pausedAt = -1f;
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		/// <summary>
		/// Any name is stored and true is returned, where Unity returns false for a name that is
		/// not an exposed parameter of the mixer.
		/// </summary>
		public bool SetFloat(string name, float value)
		{
			floats[name] = value;
			return true;
		}
		public bool GetFloat(string name, out float value) { return floats.TryGetValue(name, out value); }
	}

	public class AudioMixerGroup : Object { }
}
