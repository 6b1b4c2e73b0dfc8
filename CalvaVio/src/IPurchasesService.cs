using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CalvaVio
{
	/// <summary>
	/// rozhraní pro spolupráci s internetovými obchody mobilních platforem
	/// </summary>
	public interface IPurchasesService
	{
		/// <summary>
		/// stahá informace zaměřené na obchod o položkách v seznamu ContentLocker který poskytuje server
		/// návratový slovník [ContentLocker, StoreProduct]
		/// </summary>
		Task<Dictionary<ContentLocker, StoreProduct>> GetStoreProducts(List<ContentLocker> contentLockers);

		/// <summary>
		/// započne proces platby za produkt
		/// </summary>
		Task<StorePurchase> StartPurchase(ContentLocker contentLocker);

		/// <summary>
		/// dokončí proces platby za produkt
		/// </summary>
		Task FinishPurchase(StorePurchase purchase);

		/// <summary>
		/// stahne informace o platbách které patří pod platný Apple ID účet
		/// </summary>
		Task<List<StorePurchase>> RestorePurchases();
	}
}
