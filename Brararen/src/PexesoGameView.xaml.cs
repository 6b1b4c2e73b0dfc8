/*
 * Hosts the pexeso board beside a slide-in menu that rests mostly off to the right, with only its
 * open button showing. Tapping the button toggles the menu, and tapping the overlay closes it;
 * each change runs a 250 ms slide and an overlay fade together. The two flags are shared by the
 * animations and layout, so layout leaves the menu alone mid-slide and re-pins it afterwards.
 */
using Xamarin.Forms;
using System.Threading.Tasks;
using CalvaVio;

namespace Brararen
{
    public partial class PexesoGameView : AbsoluteLayout
    {
        /// <summary>
        /// While true, LayoutChildren keeps its hands off TranslationX so layout passes cannot undo
        /// a running slide.
        /// </summary>
        private bool slideMenuTranslating = false;
        private bool slideMenuOpened = false;

        public PexesoBoardView PexesoBoard
        {
            get
            {
                return pexesoBoard;
            }
        }

        public PexesoGameView()
        {
            InitializeComponent();

            var tapToOpenSlideMenuRecognizer = new TapGestureRecognizer();
            tapToOpenSlideMenuRecognizer.Tapped += async (sender, e) =>
            {
                if (!slideMenuOpened)
                {
                    await openSlideMenu();
                }
                else
                {
                    await closeSlideMenu();
                }
            };

            openSlideMenuButton.GestureRecognizers.Add(tapToOpenSlideMenuRecognizer);

            var tapToCloseSlideMenuRecognizer = new TapGestureRecognizer();
            tapToCloseSlideMenuRecognizer.Tapped += async (sender, e) =>
            {
                await closeSlideMenu();
            };

            slideMenuOverlay.GestureRecognizers.Add(tapToCloseSlideMenuRecognizer);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);

            // The closed offset leaves the button's width on screen; a 300-wide menu with a
            // 50-wide button shifts 250 right.
            if (!slideMenuTranslating)
            {
                slideMenu.TranslationX = slideMenuOpened ? 0 : (slideMenu.Width - openSlideMenuButton.Width);
            }
        }

        private async Task openSlideMenu()
        {
            slideMenuTranslating = true;
            slideMenuOverlay.Opacity = 0;
            slideMenuOverlay.IsVisible = true;

            await Task.WhenAll(
                slideMenu.TranslateTo(0, 0, 250),
                slideMenuOverlay.FadeTo(1, 250));

            slideMenuOpened = true;
            slideMenuTranslating = false;

            // Requests a layout pass so the offset for the new state is applied, for example after
            // a resize during the slide.
            InvalidateLayout();
        }

        private async Task closeSlideMenu()
        {
            slideMenuTranslating = true;
            slideMenuOverlay.Opacity = 1;
            slideMenuOverlay.IsVisible = true;

            await Task.WhenAll(
                slideMenu.TranslateTo(slideMenu.Width - openSlideMenuButton.Width, 0, 250),
                slideMenuOverlay.FadeTo(0, 250));

            // Hidden once faded out, so the overlay no longer takes taps.
            slideMenuOverlay.IsVisible = false;
            slideMenuTranslating = false;
            slideMenuOpened = false;

            InvalidateLayout();
        }
    }
}
