/*
 * Four boolean buyer flags on a singleton model whose attribute names the /app_user_info path.
 */
namespace CalvaVio
{
  [SingletonRemoteGet("/app_user_info")]
  public class AppUserInfo : SingletonModel
  {
    public bool StoreBuyer { get; set; }

    public bool AppStoreBuyer { get; set; }

    public bool PlayStoreBuyer { get; set; }

    public bool CouponStoreBuyer { get; set; }
  }
}
