/*
 * Immutable done and total counts, together with their ratio.
 */
namespace CalvaVio
{
  public class DownloadProgress
  {
    public readonly long Done;
    public readonly long Total;

    public float Ratio
    {
      get
      {
        // A zero total yields 0 rather than NaN or infinity; for example, 50 of 200 gives 0.25.
        if (Total == 0)
        {
          return 0;
        }

        return (float) Done/Total;
      }
    }

    public DownloadProgress(long done, long total)
    {
      Done = done;
      Total = total;
    }
  }
}
