/*
 * Progress counts across a set of files, with per-file membership checks.
 */
using System.Linq;

namespace CalvaVio
{
  public class FilesDownloadProgress : DownloadProgress
  {
    public readonly BasicFile[] Files;

    public FilesDownloadProgress(long done, long total, BasicFile[] files) : base(done, total)
    {
      Files = files;
    }

    public bool HasFile(BasicFile file)
    {
      return Files.Contains(file);
    }

    /// <summary>
    /// A file counts as completed when it is in the set and its local copy reports up to date,
    /// whatever Done says.
    /// </summary>
    public bool HasCompletedFile(BasicFile file)
    {
      return HasFile(file) && file.IsLocalFileUpToDate;
    }
  }
}
