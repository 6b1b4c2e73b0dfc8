namespace CalvaVio
{
	public class MediaPlayerState
	{
		public readonly bool IsStarted;
		public readonly bool IsPaused;
		/// <summary>
		/// True when the state starts or ends an item rather than pausing or resuming it.
		/// </summary>
		public readonly bool IsItemChanged;
		public readonly IPlayableModel Model;

		public MediaPlayerState(bool isStarted, bool isPaused, bool isItemChanged, IPlayableModel model = null)
		{
			IsStarted = isStarted;
			IsPaused = isPaused;
			IsItemChanged = isItemChanged;
			Model = model;
		}

		public MediaPlayerState WithModel(IPlayableModel model)
		{
			return new MediaPlayerState(IsStarted, IsPaused, IsItemChanged, model);
		}
	}

	public class MediaPlayerProgress
	{
		/// <summary>
		/// Position and duration in milliseconds.
		/// </summary>
		public readonly int Position;
		public readonly int Duration;
		public readonly IPlayableModel Model;

		/// <summary>
		/// The played fraction, 0 while the duration is unknown.
		/// </summary>
		public float Progress
		{
			get { return Duration > 0 ? (float)Position / Duration : 0; }
		}

		public MediaPlayerProgress(int position, int duration, IPlayableModel model = null)
		{
			Position = position;
			Duration = duration;
			Model = model;
		}

		public MediaPlayerProgress WithModel(IPlayableModel model)
		{
			return new MediaPlayerProgress(Position, Duration, model);
		}
	}
}
