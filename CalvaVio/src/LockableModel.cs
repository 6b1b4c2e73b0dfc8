/*
 * Model with an optional locker: no locker means free, while locked needs a locker whose Locked
 * flag is set.
 */
namespace CalvaVio
{
  public abstract class LockableModel : IdentityModel
  {
    public ContentLocker ContentLocker { get; set; }

    public bool IsFree
    {
      get { return ContentLocker == null; }
    }

    public bool IsLocked
    {
      get { return ContentLocker != null && ContentLocker.Locked; }
    }
  }
}
