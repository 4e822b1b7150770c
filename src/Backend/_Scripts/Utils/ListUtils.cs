/*
 * Copies the last n items of a list, in their original order, into a new array.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Utils
{
  public class ListUtils {
    public static T[] GetLast<T>(List<T> list, int n) {
      if(list == null) throw new ArgumentNullException(nameof(list));
      if(n < 0) throw new ArgumentOutOfRangeException(nameof(n), "n must be 0 or greater");
      // An n of at least the count returns the whole list; for example, five items and n=2 copy
      // indexes 3 and 4.
      if(n >= list.Count) return list.ToArray();
      var len = list.Count;
      var a = new T[n];
      var start = len - n;
      for (int i = 0; i < n; i++) {
        a[i] = list[start + i];
      }

      return a;  
    }
  }
}
