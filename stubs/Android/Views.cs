// Stand-in for Android.Views, Android.Widget and Android.Graphics: a view tree that is attached to
// and detached from the window, with clicks, sizes and posted work, and the activity's window.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags
	{
		Fullscreen = 1024,
		TranslucentStatus = 67108864,
		TranslucentNavigation = 134217728
	}

	public class WindowManagerLayoutParams : Java.Lang.Object
	{
		public WindowManagerFlags Flags { get; set; }
	}

	public class Window : Java.Lang.Object
	{
		public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

		public void AddFlags(WindowManagerFlags flags)
		{
			Attributes.Flags |= flags;
			Host.Print("window: flags " + Attributes.Flags);
		}

		public void ClearFlags(WindowManagerFlags flags)
		{
			Attributes.Flags &= ~flags;
		}
	}

	public class ViewConfiguration : Java.Lang.Object
	{
		/// <summary>
		/// This is always false here; Android reports whether the device has a hardware menu key.
		/// </summary>
		public bool HasPermanentMenuKey { get { return false; } }

		public static ViewConfiguration Get(Context context)
		{
			return new ViewConfiguration();
		}
	}

	public class Surface : Java.Lang.Object
	{
		public Surface(Android.Graphics.SurfaceTexture surfaceTexture)
		{
		}

		public void Release()
		{
		}
	}

	public class View : Java.Lang.Object
	{
		private int width, height;

		public Context Context { get; }
		public ViewGroup Parent { get; internal set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public string ContentDescription { get; set; }
		internal bool IsAttachedToWindow { get; private set; }

		/// <summary>
		/// A view without a size of its own fills its parent.
		/// </summary>
		public int Width { get { return width > 0 || Parent == null ? width : Parent.Width; } }
		public int Height { get { return height > 0 || Parent == null ? height : Parent.Height; } }

		public event EventHandler Click;

		public View(Context context)
		{
			Context = context;
		}

		public void SetBackgroundColor(Android.Graphics.Color color)
		{
		}

		public bool PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
			return Click != null;
		}

		public bool Post(Action action)
		{
			// This runs on the main looper even before the view is attached; Android holds such
			// work until attachment.
			return new Handler(Looper.MainLooper).Post(action);
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			return new Handler(Looper.MainLooper).PostDelayed(action, delayMillis);
		}

		public void Layout(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		protected virtual void OnAttachedToWindow()
		{
		}

		protected virtual void OnDetachedFromWindow()
		{
		}

		internal virtual void DispatchAttachedToWindow()
		{
			IsAttachedToWindow = true;
			OnAttachedToWindow();
		}

		internal virtual void DispatchDetachedFromWindow()
		{
			OnDetachedFromWindow();
			IsAttachedToWindow = false;
		}
	}

	public class ViewGroup : View
	{
		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;

			public int Width { get; set; }
			public int Height { get; set; }

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}
		}

		private readonly List<View> children = new List<View>();

		public int ChildCount { get { return children.Count; } }

		public ViewGroup(Context context) : base(context)
		{
		}

		public View GetChildAt(int index)
		{
			return children[index];
		}

		public void AddView(View child)
		{
			// A child that already has a parent is added anyway; Android throws instead.
			children.Add(child);
			child.Parent = this;
			if (IsAttachedToWindow)
			{
				child.DispatchAttachedToWindow();
			}
		}

		internal override void DispatchAttachedToWindow()
		{
			base.DispatchAttachedToWindow();
			foreach (var child in children.ToArray())
			{
				child.DispatchAttachedToWindow();
			}
		}

		internal override void DispatchDetachedFromWindow()
		{
			foreach (var child in children.ToArray())
			{
				child.DispatchDetachedFromWindow();
			}
			base.DispatchDetachedFromWindow();
		}
	}

	/// <summary>
	/// Its surface texture becomes available when it is attached to the window and is destroyed when
	/// it is detached.
	/// </summary>
	public class TextureView : View
	{
		public class SurfaceTextureAvailableEventArgs : EventArgs
		{
			public Android.Graphics.SurfaceTexture Surface { get; internal set; }
		}

		public class SurfaceTextureDestroyedEventArgs : EventArgs
		{
			public Android.Graphics.SurfaceTexture Surface { get; internal set; }
		}

		private Android.Graphics.SurfaceTexture surfaceTexture;

		public event EventHandler<SurfaceTextureAvailableEventArgs> SurfaceTextureAvailable;
		public event EventHandler<SurfaceTextureDestroyedEventArgs> SurfaceTextureDestroyed;

		public TextureView(Context context) : base(context)
		{
		}

		internal override void DispatchAttachedToWindow()
		{
			base.DispatchAttachedToWindow();
			surfaceTexture = new Android.Graphics.SurfaceTexture();
			SurfaceTextureAvailable?.Invoke(this, new SurfaceTextureAvailableEventArgs { Surface = surfaceTexture });
		}

		internal override void DispatchDetachedFromWindow()
		{
			SurfaceTextureDestroyed?.Invoke(this, new SurfaceTextureDestroyedEventArgs { Surface = surfaceTexture });
			base.DispatchDetachedFromWindow();
		}
	}
}

namespace Android.Widget
{
	public enum LayoutRules
	{
		CenterInParent = 13
	}

	public class RelativeLayout : Android.Views.ViewGroup
	{
		public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			/// <summary>
			/// Views here are laid out by their size alone, so a rule changes nothing.
			/// </summary>
			public void AddRule(LayoutRules verb)
			{
			}
		}

		public RelativeLayout(Context context) : base(context)
		{
		}
	}

	public class Button : Android.Views.View
	{
		public string Text { get; set; }

		public Button(Context context) : base(context)
		{
		}
	}

	public class ImageButton : Android.Views.View
	{
		public ImageButton(Context context) : base(context)
		{
		}
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public static readonly Color Black = new Color();
	}

	public class SurfaceTexture : Java.Lang.Object
	{
	}
}
