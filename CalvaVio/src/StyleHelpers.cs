/*
 * XAML markup extensions: LayoutBounds builds a Rectangle from X, Y, W and H, and SizedObject
 * returns its Phone or Tablet value depending on the injected device info service.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaVio
{
	public class LayoutBounds : IMarkupExtension
	{	
		public double X { get; set; }
		public double Y { get; set; }
		public double W { get; set; }
		public double H { get; set; }

		/// <summary>
		/// Sets X and Y together but reads back only X; XY = 0.5 with WH = 1 yields Rectangle(0.5,
		/// 0.5, 1, 1).
		/// </summary>
		public double XY {
			get {
				return X;
			}
			set {
				X = Y = value;
			}
		}

		public double WH {
			get {
				return W;
			}
			set {
				W = H = value;
			}
		}

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			return new Rectangle(X, Y, W, H);
		}
	}

	public class SizedObject<T> : IMarkupExtension
	{
		private readonly IDeviceInfoService deviceInfoService;

		public T Phone { get; set; }
		public T Tablet { get; set; }

		public SizedObject()
		{
			// The service is resolved when the extension is constructed, so it must be registered
			// before any XAML using it is loaded.
			this.deviceInfoService = SelnenoInjector.GetService<IDeviceInfoService>();
		}

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			return this.deviceInfoService.IsPhone ? this.Phone : this.Tablet;
		}
	}

	/// <summary>
	/// These subclasses fix the type argument of SizedObject.
	/// </summary>
	public class SizedDouble : SizedObject<double>
	{
	}

	public class SizedString : SizedObject<String>
	{
	}

	public class SizedRectagle : SizedObject<Rectangle>
	{
	}

	public class SizedLayoutBounds : SizedObject<Rectangle>
	{
	}
}
