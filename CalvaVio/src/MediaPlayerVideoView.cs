using Xamarin.Forms;

namespace CalvaVio
{
	/// <summary>
	/// The place where the media player draws video; its platform renderer owns the surface.
	/// </summary>
	public class MediaPlayerVideoView : View
	{
	}
}
