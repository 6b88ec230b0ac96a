/*
 * Merges time ranges into a start-ordered sequence of non-overlapping ranges, produced lazily as
 * the caller enumerates; each following range that starts before the current end is folded in,
 * extending the end when it reaches further.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
  public interface ILocalDataUploader : IBaseWorker
  {
    bool UploadLocalData(out string message);
  }

  public partial class LocalDataUploader : BaseScheduledWorker, ILocalDataUploader
  {
    #region Normalization Methods

    private IEnumerable<Tuple<DateTime, DateTime>> NormalizeDateRanges(IEnumerable<Tuple<DateTime, DateTime>> values)
    {
      using (IEnumerator<Tuple<DateTime, DateTime>> entry = values.OrderBy(value => value.Item1).GetEnumerator())
      {
        bool hasNext = entry.MoveNext();

        while (hasNext)
        {
          DateTime startUtc = entry.Current.Item1;
          DateTime endUtc = entry.Current.Item2;

          // Assigning hasNext here keeps the element that stopped the merge as the start of the
          // next group; the strict < leaves touching ranges apart, so (1,5),(3,8),(8,9) gives
          // (1,8),(8,9).
          while ((hasNext = entry.MoveNext()) && entry.Current.Item1 < endUtc)
          {
            if (entry.Current.Item2 > endUtc)
            {
              endUtc = entry.Current.Item2;
            }
          }

          yield return Tuple.Create(startUtc, endUtc);
        }
      }
    }

    #endregion
  }
}
