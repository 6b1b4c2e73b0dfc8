/*
 * Helpers that build request URLs and comma-joined id and tag lists, sorted so the same set always
 * yields the same string.
 */
using System;
using System.Collections.Generic;

namespace CalvaVio
{
  public static class RequestUtils
  {
    public static String MergeUrls(String baseUrl, String url)
    {
      // Exactly one slash joins the two parts; for example, "a/" and "/b" give "a/b".
      return baseUrl.TrimEnd('/') + "/" + url.TrimStart('/');
    }

    public static String GetIdsString(List<int> ids)
    {
      List<int> sortData = new List<int>(ids);
      sortData.Sort();

      String joinedIds = String.Join(",", sortData);

      // The output always starts with "0,"; an empty list gives "0,0", and [3,1] gives "0,1,3".
      return sortData.Count == 0 ? "0,0" : "0," + joinedIds;
    }

    public static String GetTagsString(List<String> tags)
    {
      List<String> sortData = new List<String>(tags);
      sortData.Sort();

      return String.Join(",", sortData);
    }

    public static String AppendUrlParameter(String url, String name, String param)
    {
      // A null or empty value adds no parameter.
      if (String.IsNullOrEmpty(param))
      {
        return url;
      }

      String urlParameter = name + "=" + Uri.EscapeDataString(param);
      // Any existing "?" switches the separator to "&".
      return url + (url.Contains("?") ? "&" : "?") + urlParameter;
    }
  }
}
