/*
 * Gives a label a custom font family that follows its bold and italic attributes, using a
 * per-platform font name. It also widens its measured size. The family is picked once at
 * construction and again whenever FontAttributes changes.
 */
using Xamarin.Forms;

namespace Brararen
{	
	public class FontLabel : Label
	{
		public static readonly string FONT_NORMAL = "Blogger_Sans";
		public static readonly string FONT_BOLD = "Blogger_Sans-Bold";

		public FontLabel ()
		{	
			updateFontFamily();
		}

		/// <summary>
		/// Only a FontAttributes change re-picks the family. Any other property change leaves it as
		/// is.
		/// </summary>
		protected override void OnPropertyChanged (string propertyName = null)
		{
			base.OnPropertyChanged (propertyName);

			if (propertyName == FontAttributesProperty.PropertyName) {
				updateFontFamily();
			}
		}

		/// <summary>
		/// Scales only the width, of both the requested and the minimum size, by 1.2. A 100-wide
		/// request becomes 120 wide, and the height stays the same.
		/// </summary>
		protected override SizeRequest OnMeasure (double widthConstraint, double heightConstraint)
		{	
			var scale = 1.2;
			var request = base.OnMeasure (widthConstraint, heightConstraint);
			var size = request.Request;
			size.Width *= scale;
			request.Request = size;

			var minSize = request.Minimum;
			minSize.Width *= scale;
			request.Minimum = minSize;

			return request;
		}

		/// <summary>
		/// Bold combined with Italic uses the bold font, and Italic alone uses the normal font.
		/// Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
		/// Android gets a file#family name and Windows Phone gets an empty string.
		/// </summary>
		private void updateFontFamily() {
			if (this.FontAttributes == (FontAttributes.Bold | FontAttributes.Italic)) {
				this.FontFamily = Device.OnPlatform(FONT_BOLD, "Blogger_Sans-Bold.otf#" + FONT_BOLD , "");
			} 
			else if (this.FontAttributes == FontAttributes.Bold) {
				this.FontFamily = Device.OnPlatform(FONT_BOLD, "Blogger_Sans-Bold.otf#" + FONT_BOLD , "");
			} 
			else if (this.FontAttributes == FontAttributes.Italic) {
				this.FontFamily = Device.OnPlatform(FONT_NORMAL, "Blogger_Sans.otf#" + FONT_NORMAL , "");
			} else {
				this.FontFamily = Device.OnPlatform(FONT_NORMAL, "Blogger_Sans.otf#" + FONT_NORMAL , "");
			}
		}
	}
}
