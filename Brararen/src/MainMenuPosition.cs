/*
 * Declares ten values: Default, Center, Circle1 to Circle5, and three bottom placements.
 */
namespace Brararen
{
    using Xamarin.Forms;

    public enum MainMenuPosition
    {
		Default,
		Center,
		Circle1,
		Circle2,
		Circle3,
		Circle4,
		Circle5,
		BottomLeft,
		BottomRight,
		BottomCenter
    }
}
