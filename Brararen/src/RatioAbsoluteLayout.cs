/*
 * Measures an AbsoluteLayout so that its height follows its width: the content height is the inner
 * width multiplied by Ratio, and the vertical padding is then added back.
 */
using Xamarin.Forms;

namespace Brararen
{
    public class RatioAbsoluteLayout: AbsoluteLayout
    {
        public static readonly BindableProperty RatioProperty = BindableProperty.Create("Ratio", typeof(double), typeof(RatioAbsoluteLayout), 0.0, BindingMode.OneWay);
        
        public double Ratio
        {
            get { return (double)base.GetValue(RatioProperty); }
            set { base.SetValue(RatioProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Ratios up to 0.01, or an unbounded width, use the base measurement; otherwise
            // heightConstraint is not consulted. With width 300, padding 10 on every side and
            // Ratio 0.5, the height is (300−20)×0.5+20 = 160.
            if (Ratio > 0.01 && ! double.IsInfinity(widthConstraint))
            {
                double hPadding = base.Padding.Left + base.Padding.Right;
                double newHeight = (widthConstraint - hPadding) * Ratio + base.Padding.Top + base.Padding.Bottom;
                return new SizeRequest(new Size(widthConstraint, newHeight));            
            }
            else
            {
                return base.OnMeasure(widthConstraint, heightConstraint);
            }
        }
    }
}
