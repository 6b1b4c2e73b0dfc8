/*
 * A locker model carrying store product ids and a lock flag; StoreProduct is left out of JSON
 * serialization.
 */
using System;
using Newtonsoft.Json;

namespace CalvaVio
{
  public class ContentLocker : IdentityModel
  {
    private static readonly String STORE_PRODUCT_KEY = "StoreProduct";

    public String AppStoreId;
    public String PlayStoreId;
    public bool Locked;
    public bool RelatedContentGroups;
    public bool RelatedContentLockers;

    [JsonIgnore]
    public StoreProduct StoreProduct;
  }
}
