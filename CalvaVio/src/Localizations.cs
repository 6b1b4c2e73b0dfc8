using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CalvaVio
{
  /// <summary>
  /// Localized values by language code; Default is the device language's entry, else the first.
  /// </summary>
  public class Localizations<T> : Dictionary<string, T>
  {
    public T Default
    {
      get
      {
        T value;
        return TryGetValue(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, out value) ? value : Values.FirstOrDefault();
      }
    }
  }
}
