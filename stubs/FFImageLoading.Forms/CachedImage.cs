// Stand-in for FFImageLoading.Forms' CachedImage, which is not served here: a plain Xamarin.Forms
// Image with the members that the project's XAML and code use.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
	public class CachedImage : Image
	{
		public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create("DownsampleToViewSize", typeof(bool), typeof(CachedImage), false);

		public bool DownsampleToViewSize
		{
			get { return (bool)GetValue(DownsampleToViewSizeProperty); }
			set { SetValue(DownsampleToViewSizeProperty, value); }
		}
	}
}
