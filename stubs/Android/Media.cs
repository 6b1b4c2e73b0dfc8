// Stand-in for Android.Media: a media player that plays a file by the clock, its duration read from
// the file (WAV: data size by byte rate; MP4: the movie header), and a sound pool. Both print what
// the device would do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;

namespace Android.Media
{
	/// <summary>
	/// MediaPlayer reads only a WAV or MP4 header for duration and size, then counts position from
	/// Host.Clock while playing; a timer posts completion to the looper the player was made on.
	/// SoundPool only records paths and prints.
	/// </summary>
	public enum Stream
	{
		Music = 3
	}

	public enum MediaTrackType
	{
		Unknown = 0,
		Video = 1,
		Audio = 2
	}

	public class MediaPlayer : Java.Lang.Object
	{
		public interface IOnCompletionListener : Android.Runtime.IJavaObject
		{
			void OnCompletion(MediaPlayer mp);
		}

		public class TrackInfo : Java.Lang.Object
		{
			public MediaTrackType TrackType { get; internal set; }
		}

		private readonly Handler eventHandler = new Handler(Looper.MyLooper() ?? Looper.MainLooper);
		private IOnCompletionListener completionListener;
		private Timer completionTimer;
		private string path;
		private bool video;
		private int position;
		private long startedAt;

		public int Duration { get; private set; }
		public int VideoWidth { get; private set; }
		public int VideoHeight { get; private set; }
		public bool IsPlaying { get; private set; }

		public int CurrentPosition
		{
			get { return IsPlaying ? (int)Math.Min(Duration, position + Host.Clock.ElapsedMilliseconds - startedAt) : position; }
		}

		public void SetOnCompletionListener(IOnCompletionListener listener)
		{
			completionListener = listener;
		}

		public void SetDataSource(string path)
		{
			if (!File.Exists(path))
			{
				throw new Java.IO.IOException("setDataSource failed: " + path);
			}
			this.path = path;
		}

		public void Prepare()
		{
			var bytes = File.ReadAllBytes(path);
			var text = Encoding.ASCII.GetString(bytes);
			var mvhd = text.IndexOf("mvhd", StringComparison.Ordinal);
			if (mvhd >= 0)
			{
				// MP4 movie header (version 0): timescale and duration follow two 32-bit dates.
				Duration = (int)(readUInt(bytes, mvhd + 20) * 1000L / readUInt(bytes, mvhd + 16));
				video = text.Contains("vide");
				var tkhd = text.IndexOf("tkhd", StringComparison.Ordinal);
				VideoWidth = video && tkhd >= 0 ? (int)(readUInt(bytes, tkhd + 80) >> 16) : 0;
				VideoHeight = video && tkhd >= 0 ? (int)(readUInt(bytes, tkhd + 84) >> 16) : 0;
			}
			else
			{
				// WAV: bytes per second in the format chunk, the length of the data chunk.
				var byteRate = BitConverter.ToInt32(bytes, text.IndexOf("fmt ", StringComparison.Ordinal) + 16);
				Duration = (int)(BitConverter.ToInt32(bytes, text.IndexOf("data", StringComparison.Ordinal) + 4) * 1000L / byteRate);
				video = false;
			}
			position = 0;
			Host.Print("media player: prepared " + Path.GetFileName(path) + " (" + Duration + " ms" + (video ? ", video" : "") + ")");
		}

		public void Start()
		{
			if (IsPlaying)
			{
				return;
			}
			startedAt = Host.Clock.ElapsedMilliseconds;
			IsPlaying = true;
			scheduleCompletion();
			Host.Print("media player: playing " + Path.GetFileName(path) + " from " + position + " ms");
		}

		public void Pause()
		{
			position = CurrentPosition;
			IsPlaying = false;
			completionTimer?.Dispose();
			Host.Print("media player: paused at " + position + " ms");
		}

		public void SeekTo(int msec)
		{
			var playing = IsPlaying;
			position = Math.Max(0, Math.Min(Duration, msec));
			startedAt = Host.Clock.ElapsedMilliseconds;
			if (playing)
			{
				scheduleCompletion();
			}
			Host.Print("media player: seek to " + position + " ms");
		}

		public void Stop()
		{
			position = CurrentPosition;
			IsPlaying = false;
			completionTimer?.Dispose();
			Host.Print("media player: stopped");
		}

		public void Reset()
		{
			IsPlaying = false;
			completionTimer?.Dispose();
			path = null;
			position = 0;
			Duration = VideoWidth = VideoHeight = 0;
		}

		/// <summary>
		/// The player stays usable after Release here, while Android's player throws
		/// IllegalStateException on later calls.
		/// </summary>
		public void Release()
		{
			Reset();
			Host.Print("media player: released");
		}

		public void SetSurface(Surface surface)
		{
			Host.Print(surface == null ? "media player: surface detached" : "media player: drawing on a surface");
		}

		/// <summary>
		/// An audio track is always listed, plus one video track when the file looked like video,
		/// whatever the file holds; Android lists its real tracks.
		/// </summary>
		public TrackInfo[] GetTrackInfo()
		{
			var tracks = new List<TrackInfo> { new TrackInfo { TrackType = MediaTrackType.Audio } };
			if (video)
			{
				tracks.Add(new TrackInfo { TrackType = MediaTrackType.Video });
			}
			return tracks.ToArray();
		}

		/// <summary>
		/// At the end the player stops by itself and tells its listener on the thread it was made on.
		/// </summary>
		private void scheduleCompletion()
		{
			completionTimer?.Dispose();
			var timer = null as Timer;
			timer = new Timer(state => eventHandler.Post(() =>
			{
				if (completionTimer != timer || !IsPlaying)
				{
					return;
				}
				position = Duration;
				IsPlaying = false;
				Host.Print("media player: completed " + Path.GetFileName(path));
				completionListener?.OnCompletion(this);
			}), null, Math.Max(0, Duration - position), Timeout.Infinite);
			completionTimer = timer;
		}

		private static uint readUInt(byte[] bytes, int offset)
		{
			return (uint)(bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3]);
		}
	}

	public class SoundPool : Java.Lang.Object
	{
		private readonly List<string> sounds = new List<string>();

		public SoundPool(int maxStreams, Stream streamType, int srcQuality)
		{
		}

		public int Load(string path, int priority)
		{
			sounds.Add(path);
			Host.Print("sound pool: loaded " + Path.GetFileName(path));
			return sounds.Count;
		}

		/// <summary>
		/// The sound ID comes back as the stream ID here, where Android returns a fresh stream ID
		/// for each play.
		/// </summary>
		public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
		{
			Host.Print("sound pool: playing " + Path.GetFileName(sounds[soundID - 1]));
			return soundID;
		}

		/// <summary>
		/// Does nothing here; Android stops the playing stream.
		/// </summary>
		public void Stop(int streamID)
		{
		}

		public bool Unload(int soundID)
		{
			Host.Print("sound pool: unloaded " + Path.GetFileName(sounds[soundID - 1]));
			return true;
		}
	}
}
