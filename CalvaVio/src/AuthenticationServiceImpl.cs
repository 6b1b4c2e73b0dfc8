/*
 * Stores the current Credentials in a volatile field, so writes on one thread are visible to reads
 * on others.
 */
namespace CalvaVio
{
  public class AuthenticationServiceImpl : IAuthenticationService
  {
    private volatile Credentials credentials;

    public Credentials Credentials
    {
      get { return credentials; }
      set { credentials = value; }
    }
  }
}
