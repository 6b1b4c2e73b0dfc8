/*
 * Download progress counts tagged with the single file they belong to.
 */
namespace CalvaVio
{
  public class FileDownloadProgress : DownloadProgress
  {
    public readonly BasicFile File;

    public FileDownloadProgress(long done, long total, BasicFile file) : base(done, total)
    {
      File = file;
    }
  }
}
