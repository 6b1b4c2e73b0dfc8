/*
 * Plays short sounds through one SoundPool of up to eight streams, keyed by file path. Load loads
 * a path once and remembers its sound id, Play loads on demand and records the stream it started,
 * and Unload stops that stream before freeing the sound.
 */
using System.Collections.Generic;
using Android.Media;
using Java.IO;

namespace CalvaVio.Android
{
	public class AndroidSoundPlayerService : ISoundPlayerService
	{
		private readonly SoundPool soundPool = new SoundPool(8, Stream.Music, 0);

		private readonly IDictionary<string, int> soundIds = new Dictionary<string, int>();

		/// <summary>
		/// The stream of each sound's last play, which Stop takes.
		/// </summary>
		private readonly IDictionary<string, int> streamIds = new Dictionary<string, int>();

		public void Load(string path)
		{
			if (!soundIds.ContainsKey(path))
			{
				soundIds[path] = soundPool.Load(path, 1);
			}
		}

		public void Play(string path)
		{
			Load(path);
			streamIds[path] = soundPool.Play(soundIds[path], 1, 1, 0, 0, 1);
		}

		public void Unload(string path)
		{
			if (soundIds.ContainsKey(path))
			{
				if (streamIds.ContainsKey(path))
				{
					soundPool.Stop(streamIds[path]);
					streamIds.Remove(path);
				}
				soundPool.Unload(soundIds[path]);
				soundIds.Remove(path);
			}
		}
	}
}
