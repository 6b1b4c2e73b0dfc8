/*
 * Enumerates two animation choices. Custom is the first member, with the value zero.
 */
using Xamarin.Forms;

namespace CalvaVio
{
	public enum ChildContainerAnimation
	{
		Custom,
		Fade
	}
}
