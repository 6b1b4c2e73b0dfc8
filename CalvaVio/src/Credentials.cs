/*
 * A singleton model, with Id always 0, that carries an auth token.
 */
namespace CalvaVio
{
  public class Credentials : SingletonModel
  {
    public string Token { get; set; }
    
  }
}
