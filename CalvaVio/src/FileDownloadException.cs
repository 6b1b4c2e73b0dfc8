/*
 * Wraps a download failure with its file and cause; IsCanceled is true when the cause is an
 * OperationCanceledException.
 */
using System;

namespace CalvaVio
{
  public class FileDownloadException : Exception
  {
    public readonly BasicFile File;
    public readonly Exception Cause;

    public bool IsCanceled
    {
      get { return Cause is OperationCanceledException; }
    }

    public FileDownloadException(BasicFile file, Exception cause)
    {
      File = file;
      Cause = cause;
    }
  }
}
