/*
 * Describes a served file and tracks its downloaded copy: the served Hash is compared with the
 * stored LocalHash, and the stored file name is resolved to a path in the large-file folder named
 * files. DeleteLocal removes the copy and forgets both stored values.
 */
using System;
using Newtonsoft.Json;

namespace CalvaVio
{
  /// <summary>
  /// A file served by the content service. The local copy's name and hash are kept per file
  /// through PutData/GetData, so they outlast a restart.
  /// </summary>
  public class BasicFile : IdentityModel
  {
    public static readonly String FILES_DIR_NAME = "files";

    public String Url { get; set; }
    public String Hash { get; set; }
    public String Extension { get; set; }

    [JsonIgnore]
    public String LocalHash
    {
      get { return GetData<String>("LocalHash"); }
      set { PutData("LocalHash", value); }
    }

    [JsonIgnore]
    public String LocalFileName
    {
      get { return GetData<String>("LocalFileName"); }
      set { PutData("LocalFileName", value); }
    }

    [JsonIgnore]
    public String LocalFilePath
    {
      get
      {
        var fileName = LocalFileName;
        // An empty or missing name means there is no copy, so null comes back instead of a folder
        // path.
        return String.IsNullOrEmpty(fileName) ? null : SelnenoInjector.GetService<ILocalPathService>().GetFilePath(PathType.LargeFile, FILES_DIR_NAME, fileName);
      }
    }

    [JsonIgnore]
    public bool IsLocalFileUpToDate
    {
      get
      {
        var path = LocalFilePath;
        // All three must hold; with Hash "a" and LocalHash "a" but the file gone, the result is
        // false.
        return path != null && LocalHash == Hash && SelnenoInjector.GetService<IFileManager>().FileExists(path);
      }
    }

    public void DeleteLocal()
    {
      var path = LocalFilePath;
      if (path != null && SelnenoInjector.GetService<IFileManager>().FileExists(path))
      {
        SelnenoInjector.GetService<IFileManager>().DeleteFile(path);
      }
      // Both values are cleared even when no file was found, so a later check reports not up to
      // date.
      LocalHash = null;
      LocalFileName = null;
    }
  }
}
