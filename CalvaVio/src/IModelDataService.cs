/*
 * Declares generic reads and writes of per-model values keyed by string. Reads take a default
 * value.
 */
namespace CalvaVio
{
	public interface IModelDataService
	{
		T GetModelData<T, TModel> (TModel model, string key, T defVal) where TModel: BaseModel;
		void SetModelData<T, TModel>(TModel model, string key, T data) where TModel : BaseModel;
	}
}
