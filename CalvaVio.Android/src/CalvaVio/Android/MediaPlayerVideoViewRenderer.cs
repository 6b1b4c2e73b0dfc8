/*
 * Renders a MediaPlayerVideoView as a black RelativeLayout holding one TextureView and sizes that
 * texture to the video's aspect ratio. The texture's surface is registered with
 * MediaPlayerInitService when it becomes available and unregistered when it is destroyed, and
 * element changes move the registration from the old element to the new one. While the renderer is
 * attached to a window, it follows the size subject and refits the texture on the main thread
 * whenever the video size changes.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;

[assembly: ExportRenderer(typeof(CalvaVio.MediaPlayerVideoView), typeof(CalvaVio.Android.MediaPlayerVideoViewRenderer))]

namespace CalvaVio.Android
{
	[Preserve(AllMembers = true)]
	public class MediaPlayerVideoViewRenderer : ViewRenderer<MediaPlayerVideoView, global::Android.Widget.RelativeLayout>
	{
		private readonly MediaPlayerInitService mediaPlayerInitService;

		private Surface surface;

		private IDisposable sizeSubscription;

		/// <summary>
		/// Starts at zero, which resizeVideoView treats as unknown and leaves the layout alone.
		/// </summary>
		private MediaPlayerSize mediaPlayerSize = new MediaPlayerSize(0, 0);

		public MediaPlayerVideoViewRenderer()
		{
			mediaPlayerInitService = SelnenoInjector.GetService<MediaPlayerInitService>();
		}

		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();

			// The size subject replays its latest value, so a view attached during playback is
			// fitted at once.
			sizeSubscription = mediaPlayerInitService.SizeSubject.ObserveOn(MainThreadScheduler.Default).Subscribe(size =>
			{
				mediaPlayerSize = size;

				if (Control != null)
				{
					resizeVideoView();
				}
			});
		}

		protected override void OnDetachedFromWindow()
		{
			sizeSubscription?.Dispose();
			base.OnDetachedFromWindow();
		}

		protected override void OnElementChanged(ElementChangedEventArgs<MediaPlayerVideoView> e)
		{
			base.OnElementChanged(e);

			if (Control == null)
			{
				SetNativeControl(new global::Android.Widget.RelativeLayout(Context));
				Control.SetBackgroundColor(global::Android.Graphics.Color.Black);

				var textureView = new TextureView(Context);

				var textureParams = new global::Android.Widget.RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				// Centering keeps the black bars even once the texture is shrunk to the video's
				// ratio.
				textureParams.AddRule(LayoutRules.CenterInParent);

				textureView.LayoutParameters = textureParams;
				Control.AddView(textureView);

				textureView.SurfaceTextureAvailable += (sender, evt) =>
				{
					surface = new Surface(evt.Surface);

					if (Element != null)
					{
						// Element can still be null if the texture comes up first;
						// OnElementChanged then registers the surface.
						mediaPlayerInitService.RegisterVideoView(Element, surface);
					}
				};

				textureView.SurfaceTextureDestroyed += (sender, evt) =>
				{
					surface?.Release();
					surface = null;

					if (Element != null)
					{
						mediaPlayerInitService.UnregisterVideoView(Element);
					}
				};

				resizeVideoView();
			}

			if (e.OldElement != null)
			{
				mediaPlayerInitService.UnregisterVideoView(e.OldElement);
			}

			// Only a surface that already exists is registered here; otherwise
			// SurfaceTextureAvailable does it.
			if (e.NewElement != null && surface != null)
			{
				mediaPlayerInitService.RegisterVideoView(e.NewElement, surface);
			}
		}

		private void resizeVideoView()
		{
			var videoWidth = mediaPlayerSize.Width;
			var videoHeight = mediaPlayerSize.Height;

			if (videoWidth == 0 || videoHeight == 0 || Control == null)
			{
				return;
			}

			// Posting runs the fit on the view's thread after its pending work, when its size may
			// be known.
			Control.Post(() =>
			{
				if (Control == null || Control.ChildCount == 0)
				{
					return;
				}

				var textureView = Control.GetChildAt(0) as TextureView;

				if (textureView == null)
				{
					return;
				}

				var viewWidth = Control.Width;
				var viewHeight = Control.Height;

				if (viewWidth <= 0 || viewHeight <= 0)
				{
					// The layout has not been measured yet, so the fit is retried every 10 ms
					// until it has a size.
					Control.PostDelayed(() =>
					{
						resizeVideoView();
					}, 10);
					return;
				}

				var viewRatio = (float) viewWidth / viewHeight;
				var videoRatio = (float) videoWidth / videoHeight;

				var textureParams = textureView.LayoutParameters;

				// A video wider than the view fills the width: 1920x1080 (ratio 1.78) in a
				// 1000x1000 view gives 1000x562. A narrower one fills the height: 1080x1920 (ratio
				// 0.5625) gives 562x1000.
				if (videoRatio > viewRatio)
				{
					textureParams.Width = viewWidth;
					textureParams.Height = (int) (viewWidth / videoRatio);
				}
				else
				{
					textureParams.Width = (int) (videoRatio * viewHeight);
					textureParams.Height = viewHeight;
				}

				textureView.LayoutParameters = textureParams;
			});
		}
	}
}
