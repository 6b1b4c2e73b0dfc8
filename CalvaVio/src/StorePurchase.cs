/*
 * Purchase records sent to the content service: each store's subclass carries its own proof and
 * posts to its own path, and PurchaseException reports store errors raised while buying.
 */
using System;

namespace CalvaVio
{
  public abstract class StorePurchase
  {
    public String ProductId { get; set; }
  }

  [RemotePost("/play_store_purchases", typeof(object))]
  public class PlayStorePurchase : StorePurchase
  {
    public String PurchaseToken { get; set; }
    public String PurchaseData { get; set; }
    public String DataSignature { get; set; }
  }

  [RemotePost("/app_store_purchases", typeof(object))]
  public class AppStorePurchase : StorePurchase
  {
    public String Receipt { get; set; }
  }

  public class PurchaseException : Exception
  {
    public PurchaseException(String message) : base(message)
    {
    }
  }
}
