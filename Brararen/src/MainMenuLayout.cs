/*
 * Arranges the menu's children by an attached Position value. One Circle3 item is centered at the
 * top, with a center item and a bottom-center item below it in three vertical bands. Circle1,
 * Circle2, Circle4 and Circle5 fan out to either side of Circle3. Bottom-left and bottom-right
 * items align under Circle1 and Circle5. Later passes read coordinates recorded by earlier ones,
 * so the loop order matters, and children left at Default fill the whole area.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Brararen
{
    public class MainMenuLayout: Layout<View>
    {
        public static readonly BindableProperty PositionProperty =
            BindableProperty.CreateAttached("Position", typeof(MainMenuPosition), typeof(MainMenuLayout), MainMenuPosition.Default);

        public static MainMenuPosition GetPosition(BindableObject bindable)
        {
            return (MainMenuPosition)bindable.GetValue(PositionProperty);
        }

        public static void SetPosition(BindableObject bindable, MainMenuPosition value)
        {
            bindable.SetValue(PositionProperty, value);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            double xPadding = 25;
            double yPadding = 10;

            // Each query is lazy and reruns its filter when enumerated. Several children may share
            // a position and are then placed from the same anchor.
            var circle1 = this.Children.Where(v => GetPosition(v) == MainMenuPosition.Circle1);
            var circle2 = this.Children.Where(v => GetPosition(v) == MainMenuPosition.Circle2);
            var circle3 = this.Children.Where(v => GetPosition(v) == MainMenuPosition.Circle3);
            var circle4 = this.Children.Where(v => GetPosition(v) == MainMenuPosition.Circle4);
            var circle5 = this.Children.Where(v => GetPosition(v) == MainMenuPosition.Circle5);
            var center = this.Children.Where(v => GetPosition(v) == MainMenuPosition.Center);
            var bottomCenter = this.Children.Where(v => GetPosition(v) == MainMenuPosition.BottomCenter);
            var bottomLeft = this.Children.Where(v => GetPosition(v) == MainMenuPosition.BottomLeft);
            var bottomRight = this.Children.Where(v => GetPosition(v) == MainMenuPosition.BottomRight);

            //total available height
            double maxHeight = height - (2 * xPadding);

            // center section badge ( yPadding*2+height/2)
            double centerBandHeight = ((maxHeight) * 0.5) + (2 * yPadding);

            // center section preview 65% of the remaining height
            double topBandHeight = (maxHeight - centerBandHeight) * 0.65;

            // center section controls - bottom
            double bottomBandHeight = (maxHeight) - centerBandHeight - topBandHeight;

            // Seeded so the first Circle3 item overwrites them. With no Circle3 child they stay at
            // width, 0 and 0, and the side circles treat almost the full width as free.
            double circle3Left = width;
            double circle3Right = 0;
            double circle3Bottom = 0;
            double bottomCenterY = 0;

            // With height 600, maxHeight is 550, the center band 295, the top band (550 - 295) *
            // 0.65 = 165.75 and the bottom band 89.25. Circle3 is centered horizontally and within
            // the top band, which starts 25 below y.
            foreach (var item in circle3)
            {
                var request = item.Measure(double.PositiveInfinity, topBandHeight).Request;
                item.Layout(new Rectangle(
                    x + (width / 2) - (request.Width / 2),
                    y + xPadding + (topBandHeight / 2) - (request.Height / 2),
                    request.Width,
                    request.Height));

                // Union of all Circle3 bounds, used as the anchor for the four side circles.
                circle3Left = Math.Min(circle3Left, item.X);
                circle3Right = Math.Max(circle3Right, item.X + item.Width);
                circle3Bottom = Math.Max(circle3Bottom, item.Y + item.Height);
            }

            foreach (var item in center)
            {
                var request = item.Measure(double.PositiveInfinity, centerBandHeight).Request;
                // Measured against the whole band but laid out 2 * yPadding shorter and shifted
                // down by yPadding, leaving a 10-unit margin at each end of the requested height.
                item.Layout(new Rectangle(
                    x + (width / 2) - (request.Width / 2),
                    y + xPadding + topBandHeight + (centerBandHeight / 2) - (request.Height / 2) + yPadding,
                    request.Width,
                    request.Height - (2 * yPadding)));
            }

            foreach (var item in bottomCenter)
            {
                var request = item.Measure(double.PositiveInfinity, bottomBandHeight).Request;
                item.Layout(new Rectangle(
                    x + (width / 2) - (request.Width / 2),
                    y + xPadding + topBandHeight + centerBandHeight + (bottomBandHeight / 2) - (request.Height / 2),
                    request.Width,
                    request.Height));

                // Only the last BottomCenter item's vertical center is kept. BottomLeft and
                // BottomRight align to it, and it stays 0 when there is no such item.
                bottomCenterY = item.Y + item.Height / 2;
            }


            // Example: width 400 with Circle3 spanning 150 to 250 gives 125 free on each side, so
            // each side circle is measured with a width limit of (125 - 20) / 2 = 52.5.
            var leftFreeWidth = circle3Left - xPadding;
            var rightFreeWidth = width - circle3Right - xPadding;
            double circle1CenterX = 0;
            double circle5CenterX = 0;

            foreach (var item in circle1)
            {
                var request = item.Measure((leftFreeWidth - (2 * yPadding)) / 2, double.PositiveInfinity).Request;
                item.Layout(new Rectangle(
                    x + xPadding,
                    y + circle3Bottom,
                    request.Width,
                    request.Height));

                // Recorded for BottomLeft; only the last Circle1 item counts.
                circle1CenterX = item.X + item.Width / 2;
            }
            foreach (var item in circle2)
            {
                var request = item.Measure((leftFreeWidth - (2 * yPadding)) / 2, double.PositiveInfinity).Request;
                // Circle2 ends yPadding left of Circle3, with its top at half of circle3Bottom,
                // above Circle1's row; Circle4 mirrors this on the right.
                item.Layout(new Rectangle(
                    circle3Left - yPadding - request.Width,
                    y + (circle3Bottom / 2),
                    request.Width,
                    request.Height));
            }
            foreach (var item in circle4)
            {
                var request = item.Measure((rightFreeWidth - (2 * yPadding)) / 2, double.PositiveInfinity).Request;
                item.Layout(new Rectangle(
                    circle3Right + yPadding,
                    y + (circle3Bottom / 2),
                    request.Width,
                    request.Height));
            }
            foreach (var item in circle5)
            {
                var request = item.Measure((rightFreeWidth - (2 * yPadding)) / 2, double.PositiveInfinity).Request;
                item.Layout(new Rectangle(
                    x + width - xPadding - request.Width,
                    y + circle3Bottom,
                    request.Width,
                    request.Height));
                circle5CenterX = item.X + item.Width / 2;
            }

            // bottom controls



            foreach (var item in bottomLeft)
            {
                // Measured without limits and centered on Circle1's horizontal center and the
                // bottom-center line. If Circle1 or BottomCenter is absent, that coordinate is 0.
                var request = item.Measure(double.PositiveInfinity, double.PositiveInfinity).Request;
                item.Layout(new Rectangle(circle1CenterX - (request.Width / 2), bottomCenterY - (request.Height / 2), request.Width, request.Height));
            }

            // bottom area
            foreach (var item in bottomRight)
            {
                var request = item.Measure(double.PositiveInfinity, double.PositiveInfinity).Request;
                item.Layout(new Rectangle(circle5CenterX - (request.Width / 2), bottomCenterY - (request.Height / 2), request.Width, request.Height));
            }

            // Default children are not measured and receive the whole rectangle passed in.
            foreach (var item in this.Children.Where(v => GetPosition(v) == MainMenuPosition.Default))
            {
                item.Layout(new Rectangle(x, y, width, height));
            }
        }
    }
}
