using System.Collections.Generic;

namespace PeldaRia.Utils
{
  public static class IdGenerator
  {
    /// <summary>
    /// Generates ids from 1, 2, ..., n, n+1.
    /// Fills holes in reservedIds first, then incrementing to the end.
    /// </summary>
    /// <param name="reservedIds">Reserved ids to not collide against this collection.</param>
    /// <param name="minId">Use this as starting number</param>
    /// <returns>New id.</returns>
    public static int GenerateId(ICollection<int> reservedIds, int minId = 1)
    {
      // Only ids in [minId, minId+Count) can be free holes. If every slot is taken, minId+Count is
      // returned. For example, {1,2,4} gives 3 and {1,2,3} gives 4.
      var max = reservedIds.Count;

      var arr = new bool[max];

      foreach (var id in reservedIds)
      {
        var ai = id - minId;

        // Ids outside the window cannot block any candidate inside it. A duplicate leaves a slot
        // free: {1,1} gives 2.
        if (ai < 0 || ai >= max) continue;

        arr[ai] = true;
      }

      for (var i = 0; i < max; i++)
      {
        if (arr[i]) continue;

        return i + minId;
      }

      return max + minId;
    }
  }
}
