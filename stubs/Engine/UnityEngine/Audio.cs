// Stand-in for Unity's audio: clips, sources that play in simulated time (no sound) through a mixer group, and the mixer's exposed parameters.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		// A blank clip stands for a minute of sound unless told otherwise.
		public float length { get; set; } = 60f;
	}

	// Plays nothing: it only tracks whether the clip would still be playing, on Time.time.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public AudioMixerGroup outputAudioMixerGroup;

		// Stand-in only: the volume heard, after the mixer group's (0 when muted).
		public float effectiveVolume
		{
			get { return mute ? 0f : volume * (outputAudioMixerGroup != null ? outputAudioMixerGroup.gain : 1f); }
		}

		bool playing;
		bool paused;
		float startTime;
		float pausedAt;

		public bool isPlaying
		{
			get
			{
				if (!playing) return false;
				if (loop || clip == null) return true;
				if (Time.time - startTime >= clip.length)
					playing = false;
				return playing;
			}
		}

		public float time
		{
			get
			{
				if (paused) return pausedAt;
				if (!isPlaying || clip == null) return 0f;
				float t = Time.time - startTime;
				return loop && clip.length > 0f ? Mathf.Repeat(t, clip.length) : t;
			}
			set { startTime = Time.time - value; pausedAt = value; }
		}

		public void Play()
		{
			playing = clip != null;
			paused = false;
			startTime = Time.time;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
		}

		public void Pause()
		{
			if (!isPlaying) return;
			pausedAt = time;
			playing = false;
			paused = true;
		}

		public void UnPause()
		{
			if (!paused) return;
			paused = false;
			playing = true;
			startTime = Time.time - pausedAt;
		}

		// A one-shot does not change what the source itself is playing.
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer;
		// Stand-in only: the exposed parameter (in dB) that is this group's volume, and the group it feeds into.
		public string volumeParameter;
		public AudioMixerGroup parent;

		// This group's volume times those it feeds into, as a linear factor (0 dB is 1).
		public float gain
		{
			get
			{
				float dB;
				float own = audioMixer != null && volumeParameter != null && audioMixer.GetFloat(volumeParameter, out dB) ? Mathf.Pow(10f, dB / 20f) : 1f;
				return own * (parent != null ? parent.gain : 1f);
			}
		}
	}

	// Keeps the exposed parameters the scripts set.
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return parameters.TryGetValue(name, out value);
		}
	}
}
