/*
 * Runs a MediaPlayer on a dedicated looper thread started with the service, so every player call
 * happens on that thread in the order its messages arrive. Clients bound through LocalBinder get
 * the thread's PlayerHandler and send it integer message ids to start a path, stop, seek, pause,
 * update progress or change the video surface. The handler publishes state, progress and video
 * size through the MediaPlayerInitService subjects. A started item reschedules a progress message
 * every 100 ms until it is paused or stopped, and completion posts a stop. Destroying the service
 * quits the looper, after which the player is released.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;
using System;
using Java.Lang;
using Java.IO;
using Object = Java.Lang.Object;

namespace CalvaVio.Android
{
	[Service]
	public class MediaPlayerNativeService : Service
	{
		public static readonly int QUIT_MSG_ID = 1;
		public static readonly int START_MSG_ID = 2;
		public static readonly int STOP_MSG_ID = 3;
		public static readonly int SEEK_MSG_ID = 4;
		public static readonly int PAUSE_MSG_ID = 5;
		public static readonly int PROGRESS_MSG_ID = 6;
		public static readonly int SET_SURFACE_MSG_ID = 7;
		public static readonly int UNSET_SURFACE_MSG_ID = 8;

		private readonly LocalBinder binder;
		private readonly HandlerThread handlerThread;

		private static readonly int PROGRESS_DELAY = 100;

		public MediaPlayerNativeService()
		{
			handlerThread = new HandlerThread(this);
			binder = new LocalBinder(handlerThread);
		}

		public override void OnCreate()
		{
			base.OnCreate();
			handlerThread.Start();
		}

		public override void OnDestroy()
		{
			// Quitting through a message lets the messages already queued run first; Run releases
			// the player once Loop returns.
			handlerThread.Handler.SendEmptyMessage(QUIT_MSG_ID);
			base.OnDestroy();
		}

		public override IBinder OnBind(Intent intent)
		{
			return binder;
		}

		public class PlayerHandler : Handler
		{
			public bool Paused
			{
				get { return paused; }
				private set { paused = value; }
			}

			public bool Started
			{
				get { return started; }
				private set { started = value; }
			}

			public int LastDuration
			{
				get { return lastDuration; }
				private set { lastDuration = value; }
			}

			public float LastProgress
			{
				get { return lastProgress; }
				private set { lastProgress = value; }
			}

			public bool IsPlayingVideo
			{
				get
				{
					// Track info is asked only of a started player, so an idle one reports no
					// video.
					if (!Started)
					{
						return false;
					}
					foreach (var trackInfo in mediaPlayer.GetTrackInfo())
					{
						if(trackInfo.TrackType == MediaTrackType.Video)
						{
							return true;
						}
					}
					return false;
				}
			}

			private volatile bool started;
			/// <summary>
			/// Starts paused, so a handler that has played nothing reports paused.
			/// </summary>
			private volatile bool paused = true;
			private volatile int lastDuration;
			private volatile float lastProgress;

			private readonly MediaPlayer mediaPlayer;
			private readonly PowerManager.WakeLock wakeLock;

			private readonly MediaPlayerInitService initService;

			public PlayerHandler(MediaPlayer mediaPlayer, PowerManager.WakeLock wakeLock)
			{
				this.mediaPlayer = mediaPlayer;
				this.wakeLock = wakeLock;

				// The init service whose subjects this handler publishes to comes from the
				// injector.
				initService = SelnenoInjector.GetService<MediaPlayerInitService>();
			}

			public override void HandleMessage(Message msg)
			{
				base.HandleMessage(msg);

				if (msg.What == QUIT_MSG_ID)
				{
					Looper.MyLooper().Quit();
				}
				else if (msg.What == START_MSG_ID)
				{
					// Passing false stops a running item without publishing a stop, so replacing
					// an item does not look like one that ended.
					stopPlayer(false);

					try
					{
						if (!wakeLock.IsHeld)
						{
							// The wake lock is held only while something plays; the stop and pause
							// paths release it.
							wakeLock.Acquire();
						}

						var path = (msg.Obj as Java.Lang.String).ToString();

						mediaPlayer.Reset();
						mediaPlayer.SetDataSource(path);
						// Prepare blocks this thread, so no other message is handled until the
						// file is loaded.
						mediaPlayer.Prepare();
						mediaPlayer.Start();

						Started = true;
						Paused = false;

						initService.StateSubject.OnNext(new MediaPlayerState(Started, Paused, true));
						initService.SizeSubject.OnNext(new MediaPlayerSize(mediaPlayer.VideoWidth, mediaPlayer.VideoHeight));

						// Starts the progress loop that the progress branch keeps rescheduling.
						SendEmptyMessageDelayed(PROGRESS_MSG_ID, PROGRESS_DELAY);
					}
					catch (IOException)
					{
						// A failed load leaves the player stopped and publishes the stop, so the
						// playlist moves on.
						if (wakeLock.IsHeld)
						{
							wakeLock.Release();
						}
						initService.StateSubject.OnNext(new MediaPlayerState(false, true, true));
					}
				}
				else if (msg.What == STOP_MSG_ID)
				{
					stopPlayer(true);
				}
				else if (msg.What == SEEK_MSG_ID)
				{
					if (!Started)
					{
						return;
					}

					var progress = (msg.Obj as Float).FloatValue();
					// Progress is a fraction; e.g. 0.25 of a 240000 ms duration seeks to 60000 ms.
					var seekPosition = (int) (mediaPlayer.Duration * progress);

					mediaPlayer.SeekTo(seekPosition);

					// An immediate progress message reports the new position without waiting for
					// the next tick.
					SendEmptyMessage(PROGRESS_MSG_ID);
				}
				else if (msg.What == PAUSE_MSG_ID)
				{
					if (!Started)
					{
						return;
					}

					// The flag is the requested state: true pauses, false resumes.
					var paused = (msg.Obj as Java.Lang.Boolean).BooleanValue();

					if (paused)
					{
						mediaPlayer.Pause();
						Paused = true;
						if (wakeLock.IsHeld)
						{
							wakeLock.Release();
						}
					}
					else
					{
						if (!wakeLock.IsHeld)
						{
							wakeLock.Acquire();
						}

						mediaPlayer.Start();
						Paused = false;
					}

					initService.StateSubject.OnNext(new MediaPlayerState(Started, Paused, false));
					// After a resume this restarts the updates; after a pause it yields one more
					// update and then the loop ends, since the progress branch reschedules only
					// while not paused.
					SendEmptyMessageDelayed(PROGRESS_MSG_ID, PROGRESS_DELAY);
				}
				else if (msg.What == PROGRESS_MSG_ID)
				{
					if (!Started)
					{
						return;
					}

					LastDuration = mediaPlayer.Duration;
					// The position as a fraction of the duration, e.g. 30000 of 120000 ms gives
					// 0.25.
					LastProgress = (float) mediaPlayer.CurrentPosition / LastDuration;

					initService.ProgressSubject.OnNext(new MediaPlayerProgress(mediaPlayer.CurrentPosition, mediaPlayer.Duration));

					if (!Paused)
					{
						SendEmptyMessageDelayed(PROGRESS_MSG_ID, PROGRESS_DELAY);
					}
				}
				else if (msg.What == SET_SURFACE_MSG_ID)
				{
					var surface = msg.Obj as Surface;

					mediaPlayer.SetSurface(surface);

					// A started item's size is republished so the renderer can fit the new
					// surface.
					if (started)
					{
						initService.SizeSubject.OnNext(new MediaPlayerSize(mediaPlayer.VideoWidth, mediaPlayer.VideoHeight));
					}
				}
				else if (msg.What == UNSET_SURFACE_MSG_ID)
				{
					mediaPlayer.SetSurface(null);
				}
			}

			private void stopPlayer(bool canSendState)
			{
				// Stop and the stop state only happen for a started item, also one that has just
				// completed, so stopping an idle player publishes nothing.
				if (mediaPlayer.IsPlaying || Started)
				{
					// Stop and Reset leave the player idle; the start branch resets it again
					// before setting the next source.
					mediaPlayer.Stop();
					mediaPlayer.Reset();
					if (canSendState)
					{
						initService.StateSubject.OnNext(new MediaPlayerState(false, true, true));
					}
				}

				Paused = true;
				Started = false;

				if (wakeLock.IsHeld)
				{
					wakeLock.Release();
				}
			}
		}

		public class HandlerThread : Java.Lang.Thread
		{
			private readonly System.Threading.ManualResetEventSlim handlerCreated = new System.Threading.ManualResetEventSlim();
			private PlayerHandler handler;

			/// <summary>
			/// Waits until Run has made the handler, so a service bound before that still gets it.
			/// </summary>
			public PlayerHandler Handler
			{
				get { handlerCreated.Wait(); return handler; }
				private set { handler = value; handlerCreated.Set(); }
			}

			private readonly Context context;

			public HandlerThread(Context context)
			{
				this.context = context;
			}

			public override void Run()
			{
				// Prepare gives this thread a looper before the handler is made, so the handler's
				// messages run here.
				Looper.Prepare();


				var mediaPlayer = new MediaPlayer();

				var manager = (PowerManager) context.GetSystemService(Context.PowerService);
				// The screen-bright wake lock keeps the screen on while media plays.
				var wakeLock = manager.NewWakeLock(WakeLockFlags.ScreenBright, "MediaPlayer");

				Handler = new PlayerHandler(mediaPlayer, wakeLock);

				// An ended item is turned into a stop message, so it goes through the same stop
				// branch as any other stop.
				mediaPlayer.SetOnCompletionListener(new CompletionListener(Handler));

				Looper.Loop();

				// Loop returns only after the quit message; the handler is cleared before the
				// player is released.
				Handler = null;

				mediaPlayer.Release();

				if (wakeLock.IsHeld)
				{
					wakeLock.Release();
				}
			}
		}

		public class LocalBinder : Binder
		{
			private readonly HandlerThread handlerThread;

			public PlayerHandler Handler
			{
				get { return handlerThread.Handler; }
			}

			public LocalBinder(HandlerThread handlerThread)
			{
				this.handlerThread = handlerThread;
			}
		}

		public class CompletionListener : Object, MediaPlayer.IOnCompletionListener
		{
			private readonly PlayerHandler handler;

			public CompletionListener(PlayerHandler handler)
			{
				this.handler = handler;
			}

			public void OnCompletion(MediaPlayer mediaPlayer)
			{
				// The stop publishes the stop state, which the playlist subscription uses to
				// advance.
				handler.SendEmptyMessage(STOP_MSG_ID);
			}
		}
	}
}
