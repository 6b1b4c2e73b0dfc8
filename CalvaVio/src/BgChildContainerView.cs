/*
 * Draws an image stretched over the whole container behind the other children, and lays those
 * children out inside an inset whose edges are fractions of the container's width and height.
 * Setting AspectPadding or BackgroundSource goes through OnPropertyChanged. It copies a new source
 * into the private image and invalidates layout, so LayoutChildren runs again.
 */
using Xamarin.Forms;

namespace CalvaVio
{
	public class BgChildContainerView : ChildContainerView
	{
		public static readonly BindableProperty AspectPaddingProperty = BindableProperty.Create("AspectPadding", typeof (Thickness), typeof (BgChildContainerView), default(Thickness), BindingMode.OneWay, null);

		[TypeConverter(typeof (ThicknessTypeConverter))]
		public Thickness AspectPadding
		{
			get { return (Thickness) GetValue(AspectPaddingProperty); }
			set { SetValue(AspectPaddingProperty, value); }
		}

		public static readonly BindableProperty BackgroundSourceProperty = BindableProperty.Create("BackgroundSource", typeof (FileImageSource), typeof (BgChildContainerView), null, BindingMode.OneWay, null);

		[TypeConverter(typeof (FileImageSourceConverter))]
		public FileImageSource BackgroundSource
		{
			get { return (FileImageSource) GetValue(BackgroundSourceProperty); }
			set { SetValue(BackgroundSourceProperty, value); }
		}

		/// <summary>
		/// The constructor adds this image to Children, and LayoutChildren finds it by reference to
		/// give it the full bounds.
		/// </summary>
		private readonly Image backgroundImage = new Image {Aspect = Aspect.Fill};

		public BgChildContainerView()
		{
			Children.Add(backgroundImage);
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			foreach (var child in Children)
			{
				if (child == backgroundImage)
				{
					child.Layout(new Rectangle(x, y, width, height));
					continue;
				}
				// AspectPadding holds fractions rather than units. For example, Left 0.1 with
				// width 200 gives a 20-unit left inset. If Left plus Right is above 1, the child's
				// width comes out negative.
				var aspectPaddingFix = new Thickness(AspectPadding.Left*width, AspectPadding.Top*height, AspectPadding.Right*width, AspectPadding.Bottom*height);
				child.Layout(new Rectangle(x + aspectPaddingFix.Left, y + aspectPaddingFix.Top, width - aspectPaddingFix.Left - aspectPaddingFix.Right, height - aspectPaddingFix.Top - aspectPaddingFix.Bottom));
			}
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == AspectPaddingProperty.PropertyName)
			{
				InvalidateLayout();
			}
			else if (propertyName == BackgroundSourceProperty.PropertyName)
			{
				// Only this private image shows the source, so it has to be copied here whenever
				// the property changes.
				backgroundImage.Source = BackgroundSource;
				InvalidateLayout();
			}
		}
	}
}
