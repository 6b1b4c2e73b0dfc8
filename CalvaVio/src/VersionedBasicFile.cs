/*
 * Treats the versions as one file: any downloaded version counts, its path is returned, and
 * deletion clears every version.
 */
using System.Collections.Generic;
using System.Linq;

namespace CalvaVio
{
  /// <summary>
  /// The versions of one file by name: "small", "medium", "default".
  /// </summary>
  public class VersionedBasicFile : Dictionary<string, BasicFile>
  {
    public bool HasDownloaded
    {
      get { return Values.Any(file => file != null && file.IsLocalFileUpToDate); }
    }

    public string LocalFilePath
    {
      // Enumeration order decides which downloaded version wins; "" means none is downloaded.
      get { return Values.FirstOrDefault(file => file != null && file.IsLocalFileUpToDate)?.LocalFilePath ?? ""; }
    }

    public void DeleteLocal()
    {
      foreach (var file in Values.Where(file => file != null))
      {
        file.DeleteLocal();
      }
    }
  }
}
