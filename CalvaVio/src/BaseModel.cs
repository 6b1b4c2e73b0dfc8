/*
 * Base for models compared by exact runtime type and Id, storing extra per-instance values through
 * a model data service taken from the injector in the constructor.
 */
using System;
using Newtonsoft.Json;

namespace CalvaVio
{
  public abstract class BaseModel : IEquatable<BaseModel>
  {
    [JsonIgnore]
    protected readonly IModelDataService ModelDataService;

    public abstract Int32 Id { get; set; }

    protected BaseModel()
    {
      ModelDataService = SelnenoInjector.GetService<IModelDataService>();
    }

    public override Int32 GetHashCode()
    {
      // Hashes a string like "Credentials:0", so models that compare equal also hash alike.
      return (GetType().Name + ":" + Id).GetHashCode();
    }

    public bool Equals(BaseModel other)
    {
      // A subclass instance with the same Id is unequal, because the runtime types must match
      // exactly.
      return other != null && other.GetType() == GetType() && other.Id == Id;
    }

    public override bool Equals(Object obj)
    {
      return obj != null && obj.GetType() == GetType() && ((BaseModel) obj).Id == Id;
    }

    public void PutData<T>(String key, T data)
    {
      ModelDataService.SetModelData(this, key, data);
    }

    public T GetData<T>(String key, T defVal = default(T))
    {
      return ModelDataService.GetModelData<T, BaseModel>(this, key, defVal);
    }
  }
}
