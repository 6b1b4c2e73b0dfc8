/*
 * Does the same as the child-container variant: the background image fills the bounds, and the
 * other children sit in a fractional inset. It also measures itself by scaling the largest child
 * back up through that inset. WidthRatio or HeightRatio can override one side to keep a fixed
 * aspect. Changes to the padding or to a ratio invalidate both measure and layout. A new
 * background source only updates the image.
 */
using System;
using Xamarin.Forms;

namespace CalvaVio
{
	public class BgContainerView : Layout<View>
	{
		public static readonly BindableProperty AspectPaddingProperty = BindableProperty.Create("AspectPadding", typeof (Thickness), typeof (BgContainerView), default(Thickness), BindingMode.OneWay, null);

		[TypeConverter(typeof (ThicknessTypeConverter))]
		public Thickness AspectPadding
		{
			get { return (Thickness) GetValue(AspectPaddingProperty); }
			set { SetValue(AspectPaddingProperty, value); }
		}

		public static readonly BindableProperty BackgroundSourceProperty = BindableProperty.Create("BackgroundSource", typeof (FileImageSource), typeof (BgContainerView), null, BindingMode.OneWay, null);

		[TypeConverter(typeof (FileImageSourceConverter))]
		public FileImageSource BackgroundSource
		{
			get { return (FileImageSource) GetValue(BackgroundSourceProperty); }
			set { SetValue(BackgroundSourceProperty, value); }
		}

		/// <summary>
		/// The default of -1 turns the ratio off, because OnMeasure applies it only when it is zero
		/// or more.
		/// </summary>
		public static readonly BindableProperty WidthRatioProperty = BindableProperty.Create("WidthRatio", typeof (double), typeof (BgContainerView), -1.0, BindingMode.OneWay, null);

		public double WidthRatio
		{
			get { return (double) GetValue(WidthRatioProperty); }
			set { SetValue(WidthRatioProperty, value); }
		}

		public static readonly BindableProperty HeightRatioProperty = BindableProperty.Create("HeightRatio", typeof (double), typeof (BgContainerView), -1.0, BindingMode.OneWay, null);

		public double HeightRatio
		{
			get { return (double) GetValue(HeightRatioProperty); }
			set { SetValue(HeightRatioProperty, value); }
		}

		/// <summary>
		/// The constructor adds it, and both LayoutChildren and OnMeasure find it by reference. It
		/// is skipped when measuring, so the background never affects the requested size.
		/// </summary>
		private readonly Image backgroundImage = new Image {Aspect = Aspect.Fill};

		public BgContainerView()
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
				var aspectPaddingFix = new Thickness(AspectPadding.Left*width, AspectPadding.Top*height, AspectPadding.Right*width, AspectPadding.Bottom*height);
				child.Layout(new Rectangle(x + aspectPaddingFix.Left, y + aspectPaddingFix.Top, width - aspectPaddingFix.Left - aspectPaddingFix.Right, height - aspectPaddingFix.Top - aspectPaddingFix.Bottom));
			}
		}

		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			var desiredWidth = 0.0;
			var desiredHeight = 0.0;
			// These insets are only used when the matching constraint is finite. An infinite
			// constraint keeps an infinite inner constraint instead.
			var padding = new Thickness(AspectPadding.Left*widthConstraint, AspectPadding.Top*heightConstraint, AspectPadding.Right*widthConstraint, AspectPadding.Bottom*heightConstraint);

			var hConstraint = Double.PositiveInfinity;
			if (!Double.IsInfinity(widthConstraint))
			{
				hConstraint = widthConstraint - padding.Left - padding.Right;
			}
			var vConstraint = Double.PositiveInfinity;
			if (!Double.IsInfinity(heightConstraint))
			{
				vConstraint = heightConstraint - padding.Top - padding.Bottom;
			}

			foreach (var child in Children)
			{
				if (child == backgroundImage)
				{
					continue;
				}
				// The size is the largest width and the largest height over all the foreground
				// children, each measured against the inner area.
				var request = child.Measure(hConstraint, vConstraint).Request;

				desiredWidth = Math.Max(desiredWidth, request.Width);
				desiredHeight = Math.Max(desiredHeight, request.Height);
			}

			// Dividing by 1 minus the padding fractions turns the child size into the container
			// size. For example, a child 160 wide with Left and Right at 0.1 gives 160 / 0.8 =
			// 200, and 20% of 200 is the 40 units of inset.
			desiredWidth = -desiredWidth/(AspectPadding.Left + AspectPadding.Right - 1);
			desiredHeight = -desiredHeight/(AspectPadding.Top + AspectPadding.Bottom - 1);

			if (!Double.IsInfinity(widthConstraint))
			{
				// The result is clamped to any finite constraint before a ratio is applied.
				desiredWidth = Math.Min(widthConstraint, desiredWidth);
			}
			if (!Double.IsInfinity(heightConstraint))
			{
				desiredHeight = Math.Min(heightConstraint, desiredHeight);
			}

			// WidthRatio wins when both ratios are set. For example, heightConstraint 300 with
			// WidthRatio 1.5 gives width 450. This width is not clamped to widthConstraint.
			if (WidthRatio >= 0)
			{
				desiredWidth = (Double.IsInfinity(heightConstraint) ? desiredHeight : heightConstraint)*WidthRatio;
			}
			else if (HeightRatio >= 0)
			{
				// HeightRatio is used only when WidthRatio is negative. The height comes from the
				// width constraint, or from the measured width if that constraint is infinite.
				desiredHeight = (Double.IsInfinity(widthConstraint) ? desiredWidth : widthConstraint)*HeightRatio;
			}

			return new SizeRequest(new Size(desiredWidth, desiredHeight));
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == AspectPaddingProperty.PropertyName || propertyName == WidthRatioProperty.PropertyName || propertyName == HeightRatioProperty.PropertyName)
			{
				InvalidateMeasure();
				InvalidateLayout();
			}
			else if (propertyName == BackgroundSourceProperty.PropertyName)
			{
				// Measure does not depend on the image, so no invalidation is needed here.
				backgroundImage.Source = BackgroundSource;
			}
		}
	}
}
