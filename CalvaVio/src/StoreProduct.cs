using System;

namespace CalvaVio
{
  /// <summary>
  /// A store's offer for one content locker.
  /// </summary>
  public class StoreProduct
  {
    public String Price;
  }
}
