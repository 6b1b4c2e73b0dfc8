/*
 * Reports screen and window facts about the Android device from the given context. The narrower
 * side of the display, converted to density-independent units, decides phone versus tablet; window
 * flags decide translucency; system dimension resources give the bar heights. Pixel values pass
 * through toDp, which divides by the display density.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.App;
using System.Linq;

namespace CalvaVio.Android
{
	public class AndroidDeviceInfoService : IDeviceInfoService
	{
		private readonly Context context;

		public bool IsPhone
		{
			// MinScreenWidth is in pixels, so it is converted first; e.g. 1080 px at density 3
			// gives 360 dp, which counts as a phone.
			get { return toDp(MinScreenWidth) < 600; }
		}

		public bool IsTablet
		{
			get { return !IsPhone; }
		}

		public bool IsSimulator
		{
			get { return false; }
		}

		public bool HasTranslucentStatusBar
		{
			get
			{
				// A context that is not an Activity has no window to ask, so translucency is
				// assumed.
				var translucentStatus = true;
				if (context is Activity)
				{
					var flags = (context as Activity).Window.Attributes.Flags;
					translucentStatus = flags.HasFlag(WindowManagerFlags.TranslucentStatus);
				}

				return translucentStatus;
			}
		}

		public bool HasTranslucentNavigationBar
		{
			get
			{
				var translucentNavigation = true;
				if (context is Activity)
				{
					var flags = (context as Activity).Window.Attributes.Flags;
					translucentNavigation = flags.HasFlag(WindowManagerFlags.TranslucentNavigation);
				}

				// A device with a permanent menu key reports no translucent navigation bar even
				// when the flag is set.
				return !ViewConfiguration.Get(context).HasPermanentMenuKey & translucentNavigation;
			}
		}

		public double MinScreenWidth
		{
			// Taking the smaller of width and height gives the same result in portrait and
			// landscape.
			get { return Math.Min(context.Resources.DisplayMetrics.WidthPixels, context.Resources.DisplayMetrics.HeightPixels); }
		}

		public double StatusBarHeight
		{
			get
			{
				var id = context.Resources.GetIdentifier("status_bar_height", "dimen", "android");
				// An identifier of 0 means the resource was not found, and the height is then 0.
				return id > 0 ? toDp(context.Resources.GetDimension(id)) : 0;
			}
		}

		public double NavigationBarHeight
		{
			get
			{
				var id = context.Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
				return id > 0 ? toDp(context.Resources.GetDimension(id)) : 0;
			}
		}

		public AndroidDeviceInfoService(Context context)
		{
			this.context = context;
		}

		private double toDp(double pixels)
		{
			return pixels / context.Resources.DisplayMetrics.Density;
		}
	}
}
