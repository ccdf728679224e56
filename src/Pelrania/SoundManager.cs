using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// One playing sound. There is no audio output: the handle only keeps what would be heard,
	/// when and how long (a looping sound until stopped, a one-shot for a nominal length).
	/// </summary>
	public class SoundHandle
	{
		internal readonly string name_;
		internal bool isLoop_;
		internal float volume_ = 1.0f;
		internal float startTime_;
		internal float stopTime_ = float.MaxValue;

		internal SoundHandle(string name, float startTime)
		{
			name_ = name;
			startTime_ = startTime;
		}

		public SoundHandle Loop(bool isLoop = true)
		{
			isLoop_ = isLoop;
			return this;
		}

		public SoundHandle Volume(float volume)
		{
			volume_ = Mathf.Clamp01(volume);
			return this;
		}

		// A delayed sound counts as playing from the request on.
		internal bool IsPlaying(float now)
		{
			return now < stopTime_ && (isLoop_ || now < startTime_ + SoundManager.ONE_SHOT_LENGTH);
		}
	}

	/// <summary>
	/// Plays sounds by name and keeps the master volume level that the settings screen steps.
	/// The level is kept in PlayerPrefs like the other device settings.
	/// </summary>
	public static class SoundManager
	{
		public const float ONE_SHOT_LENGTH = 1.0f;	// 単発音の長さ（秒）
		public const int VOLUME_MAX = 10;
		private const string VolumeKey = "SoundVolume";

		private static readonly List<SoundHandle> handles_ = new List<SoundHandle>();
		private static int volume_ = -1;

		private static float Now { get { return Time.realtimeSinceStartup; } }

		// 全サウンドの準備: 再生状態を消し、音量設定を読み直す
		public static void LoadSoundFiles()
		{
			handles_.Clear();
			volume_ = -1;
			GetVolume();
		}

		public static SoundHandle Play(string name, GameObject owner = null, float delay = 0.0f)
		{
			Sweep();
			SoundHandle handle = new SoundHandle(name, Now + Mathf.Max(delay, 0.0f));
			handles_.Add(handle);
			return handle;
		}

		// Plays only if the sound is not already playing, so repeated calls do not stack it.
		public static SoundHandle PlaySolo(string name)
		{
			return GetPlaying(name) ?? Play(name);
		}

		public static void Stop(string name, float fadeTime = 0.0f)
		{
			foreach (SoundHandle handle in handles_) {
				if (handle.name_ == name) {
					StopHandle(handle, fadeTime);
				}
			}
			Sweep();
		}

		public static void StopAll(float fadeTime)
		{
			foreach (SoundHandle handle in handles_) {
				StopHandle(handle, fadeTime);
			}
			Sweep();
		}

		public static bool IsPlaying(string name)
		{
			return GetPlaying(name) != null;
		}

		// A sound that is not playing gets a detached handle, so volume changes on it are harmless.
		public static SoundHandle GetSoundHandle(string name)
		{
			return GetPlaying(name) ?? new SoundHandle(name, Now) { stopTime_ = Now };
		}

		public static int GetVolume()
		{
			if (volume_ < 0) {
				int level;
				volume_ = int.TryParse(PlayerPrefs.GetString(VolumeKey, VOLUME_MAX.ToString()), out level) ? Mathf.Clamp(level, 0, VOLUME_MAX) : VOLUME_MAX;
			}
			return volume_;
		}

		public static void IncreaseVolume()
		{
			SetVolume(GetVolume() + 1);
		}

		public static void DecreaseVolume()
		{
			SetVolume(GetVolume() - 1);
		}

		private static void SetVolume(int level)
		{
			volume_ = Mathf.Clamp(level, 0, VOLUME_MAX);
			PlayerPrefs.SetString(VolumeKey, volume_.ToString());
			PlayerPrefs.Save();
		}

		private static void StopHandle(SoundHandle handle, float fadeTime)
		{
			// A fading sound keeps playing until its fade has run out.
			handle.stopTime_ = Mathf.Min(handle.stopTime_, Now + Mathf.Max(fadeTime, 0.0f));
		}

		private static SoundHandle GetPlaying(string name)
		{
			Sweep();
			for (int i = handles_.Count - 1; i >= 0; i--) {
				if (handles_[i].name_ == name) {
					return handles_[i];
				}
			}
			return null;
		}

		private static void Sweep()
		{
			float now = Now;
			handles_.RemoveAll(handle => !handle.IsPlaying(now));
		}
	}
}
