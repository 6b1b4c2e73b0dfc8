/*
 * Lockable model with an optional tag list, matched either exactly or by regular expression.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CalvaVio
{
  public abstract class TaggableLockableModel : LockableModel
  {
    public List<string> Tags { get; set; }

    public bool HasTag(String tag)
    {
      return Tags != null && Tags.Contains(tag);
    }

    public bool HasTag(Regex regex)
    {
      // Null Tags means no tag matches; the loop returns on the first tag the regex matches.
      if (Tags == null)
      {
        return false;
      }

      foreach (String tag in Tags)
      {
        if (regex.IsMatch(tag))
        {
          return true;
        }
      }

      return false;
    }
  }
}
