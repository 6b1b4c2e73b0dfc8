/*
 * Binds an activity to MediaPlayerNativeService and holds the player handler that the binding
 * hands back, together with the state, progress and size subjects the handler publishes to. Video
 * views register the surface their texture provides. The target view's surface is sent to the
 * handler by whichever happens last: the target is set, its surface is registered, or the service
 * connects. PlayerHandler is set only once Init has bound the service and the connection has come
 * up, and it is null again after disconnection, so readers must allow for null.
 */
using System;
using Java.Lang;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Object = Java.Lang.Object;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace CalvaVio.Android
{
	public class MediaPlayerInitService
	{
		private MediaPlayerVideoView targetView;
		private Activity activity;

		private readonly ServiceConnection serviceConnection;
		public MediaPlayerNativeService.PlayerHandler PlayerHandler { get; private set; }

		public MediaPlayerVideoView TargetView
		{
			get { return targetView; }
			set
			{
				targetView = value;

				if (value == null)
				{
					// Clearing the target detaches any surface from the player.
					PlayerHandler?.SendEmptyMessage(MediaPlayerNativeService.UNSET_SURFACE_MSG_ID);
					return;
				}

				// A view whose surface has not arrived yet is only remembered; RegisterVideoView
				// sends its surface later.
				if (registeredVideoViews.ContainsKey(value))
				{
					PlayerHandler?.SendMessage(PlayerHandler.ObtainMessage(MediaPlayerNativeService.SET_SURFACE_MSG_ID, registeredVideoViews[value]));
				}
			}
		}

		/// <summary>
		/// Behavior subjects replay their latest value to every new subscriber, which is why the
		/// playlist subscription skips one value.
		/// </summary>
		public readonly ISubject<MediaPlayerState> StateSubject = new BehaviorSubject<MediaPlayerState>(new MediaPlayerState(false, true, false));
		public readonly ISubject<MediaPlayerProgress> ProgressSubject = new BehaviorSubject<MediaPlayerProgress>(new MediaPlayerProgress(0, 1));
		public readonly ISubject<MediaPlayerSize> SizeSubject = new BehaviorSubject<MediaPlayerSize>(new MediaPlayerSize(0, 0));

		private readonly IDictionary<MediaPlayerVideoView, Surface> registeredVideoViews = new Dictionary<MediaPlayerVideoView, Surface>();

		public MediaPlayerInitService()
		{
			serviceConnection = new ServiceConnection(this);
		}

		public void Init(Activity activity)
		{
			// Unbinding any earlier activity first keeps at most one binding alive.
			Deinit();
			this.activity = activity;
			// AutoCreate creates the service if needed; PlayerHandler is set later, in
			// OnServiceConnected.
			activity.BindService(new Intent(activity, typeof(MediaPlayerNativeService)), serviceConnection, Bind.AutoCreate);
		}

		public void Deinit()
		{
			if (activity != null)
			{
				activity.UnbindService(serviceConnection);
				activity = null;
			}
		}

		public bool HasRegisteredVideoView(MediaPlayerVideoView view)
		{
			return registeredVideoViews.ContainsKey(view);
		}

		public Surface GetRegisteredSurface(MediaPlayerVideoView view)
		{
			return registeredVideoViews[view];
		}

		public void RegisterVideoView(MediaPlayerVideoView view, Surface surface)
		{
			// Registering the same view again replaces its surface.
			registeredVideoViews[view] = surface;
			// If the handler is not connected yet, OnServiceConnected sends the surface instead.
			if (TargetView == view && PlayerHandler != null)
			{
				PlayerHandler.SendMessage(PlayerHandler.ObtainMessage(MediaPlayerNativeService.SET_SURFACE_MSG_ID, registeredVideoViews[view]));
			}
		}

		public void UnregisterVideoView(MediaPlayerVideoView view)
		{
			if (registeredVideoViews.ContainsKey(view))
			{
				registeredVideoViews.Remove(view);
				// Only the target's surface is detached from the player; removing another view
				// leaves playback alone.
				if (TargetView == view && PlayerHandler != null)
				{
					PlayerHandler.SendEmptyMessage(MediaPlayerNativeService.UNSET_SURFACE_MSG_ID);
				}
			}
		}

		private class ServiceConnection : Object, IServiceConnection
		{
			private readonly MediaPlayerInitService mediaPlayerInitService;

			public ServiceConnection(MediaPlayerInitService mediaPlayerInitService)
			{
				this.mediaPlayerInitService = mediaPlayerInitService;
			}

			public void OnServiceConnected(ComponentName name, IBinder service)
			{
				// The binder waits for the handler thread to make its handler; it is null only once
				// the service has quit.
				mediaPlayerInitService.PlayerHandler = (service as MediaPlayerNativeService.LocalBinder).Handler;

				if (mediaPlayerInitService.TargetView != null && mediaPlayerInitService.HasRegisteredVideoView(mediaPlayerInitService.TargetView))
				{
					mediaPlayerInitService.PlayerHandler.SendMessage(mediaPlayerInitService.PlayerHandler
						.ObtainMessage(MediaPlayerNativeService.SET_SURFACE_MSG_ID, mediaPlayerInitService
						.GetRegisteredSurface(mediaPlayerInitService.TargetView)));
				}
			}

			public void OnServiceDisconnected(ComponentName name)
			{
				// After disconnection every caller sees a null handler and skips its messages.
				mediaPlayerInitService.PlayerHandler = null;
			}
		}
	}

	public class MediaPlayerSize
	{
		public readonly int Width;
		public readonly int Height;

		public MediaPlayerSize(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}
}
