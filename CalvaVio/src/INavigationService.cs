using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalvaVio
{
	/// <summary>
	/// rozhraní pro knihonu která řídí přechody mezi obrazovkami aplikace
	/// </summary>
	public interface INavigationService
	{
		/// <summary>
		/// počáteční nastavení navigace
		/// </summary>
		/// <param name="rootViewModel">ViewModel pro rootové view</param>
		NavigationPage Init(BaseViewModel rootViewModel);

		/// <summary>
		/// přechod na další obrazovku v zásobníku
		/// </summary>
		/// <param name="viewModel">ViewModel pro další obrazovku</param>
		/// <param name="animated">je požadován přechod s animací</param>
		Task Push(BaseViewModel viewModel, bool animated = true);

		/// <summary>
		/// návrat na předchozí obrazovku
		/// </summary>
		/// <param name="animated">je požadován přechod s animací</param>
		Task<BaseViewModel> Pop(bool animated = true);

		/// <summary>
		/// může dojít k navrácení na předchozí obrazovku
		/// </summary>
		bool CanPop();
	}
}
