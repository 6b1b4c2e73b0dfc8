/*
 * Code-behind for the calendar view; InitializeComponent builds its XAML content.
 */
using Xamarin.Forms;

namespace Brararen
{
	public partial class CalendarView : ContentView
	{
		public CalendarView()
		{
			InitializeComponent();
		}
	}
}
