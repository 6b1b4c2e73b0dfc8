using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalvaVio
{
	/// <summary>
	/// Tells each call whether to use the cache, the network, or the default rule.
	/// </summary>
	public enum RestCaching
	{
		/// <summary>
		/// výchozí cachování
		/// </summary>
		Default,

		/// <summary>
		/// vyžaduje data z cache
		/// </summary>
		ForceLocal,

		/// <summary>
		/// vyžaduje data z internetu
		/// </summary>
		ForceNetwork
	}

	/// <summary>
	/// rozhraní pro stahování a odevzdávání na/ze serveru
	/// </summary>
	public interface IRestService
	{
		/// <summary>
		/// načítyaná a vrací model
		/// </summary>
		/// <typeparam name="T">Cílový typ modelu</typeparam>
		/// <param name="caching">requirement for caching condition of the model</param>
		Task<T> GetModel<T>(RestCaching caching = RestCaching.Default) where T : BaseModel;

		/// <summary>
		/// načítyaná a vrací model
		/// </summary>
		/// <typeparam name="T">Cílový typ modelu</typeparam>
		/// <param name="id">id modelu</param>
		/// <param name="caching">requirement for caching condition of the model</param>
		Task<T> GetModel<T>(int id, RestCaching caching = RestCaching.Default) where T : BaseModel;

		/// <summary>
		/// načítá a vrací pole modelů které se nacházejí ve sbírce určeného typu
		/// </summary>
		/// <typeparam name="T">Cílový typ sbírky modelů</typeparam>
		/// <param name="ids">seznam id položek</param>
		/// <param name="caching">requirement for caching condition of the model</param>
		Task<List<T>> GetModels<T>(List<int> ids, RestCaching caching = RestCaching.Default) where T : BaseModel;

		/// <summary>
		/// načítá a vrací pole modelů základních informací které se nacházejí ve sbírce určeného typu a odpovídají n-zapůsobení danými tagy
		/// </summary>
		/// <typeparam name="T">Cílový typ sbírky modelů</typeparam>
		/// <param name="tags">seznam tagů</param>
		/// <param name="caching">requirement for caching condition of the model</param>
		Task<List<T>> GetModelStubs<T>(List<string> tags, RestCaching caching = RestCaching.Default) where T : BaseModel;

		/// <summary>
		/// odesílá a vrací model
		/// </summary>
		/// <returns>The model.</returns>
		/// <param name="model">odesílný model</param>
		/// <typeparam name="T">typ odesílaného modelu</typeparam>
		/// <typeparam name="TResult">typ přijatého modelu</typeparam>
		Task<TResult> PostModel<T, TResult>(T model);

		/// <summary>
		/// Odešle a obdrží pole modelů
		/// </summary>
		/// <param name="models">seznam modelů</param>
		/// <typeparam name="T">Parametr modelů odesílané</typeparam>
		/// <typeparam name="TResult">Parametr modelů přijaté</typeparam>
		Task<TResult> PostModels<T, TResult>(List<T> models);

		/// <summary>
		/// Saves a model without sending it, so it is available later when reading with ForceLocal.
		/// </summary>
		Task StoreModel<T>(T model) where T : BaseModel;
	}
}
