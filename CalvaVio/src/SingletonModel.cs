/*
 * Id is always 0, so instances of one type compare equal.
 */
namespace CalvaVio
{
  public abstract class SingletonModel : BaseModel
  {
    public override int Id
    {
      get { return 0; }
      set { }
    }
  }
}
