/*
 * Sets the main page to whatever the injected navigation service builds from the given root view
 * model.
 */
using Xamarin.Forms;

namespace CalvaVio
{
	public abstract class SelnenoApplication : Application
	{
		protected void InitializeNavigation(BaseViewModel rootViewModel)
		{
			var navigation = SelnenoInjector.GetService<INavigationService>();

			this.MainPage = navigation.Init(rootViewModel);
		}
	}
}
