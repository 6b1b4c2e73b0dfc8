/*
 * Concrete model whose Id is a plain settable property, which equality and hashing use.
 */
namespace CalvaVio
{
  public class IdentityModel : BaseModel
  {
    public override int Id { get; set; }
  }
}
