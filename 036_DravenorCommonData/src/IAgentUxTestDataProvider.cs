/*
 * Declares get, create and delete calls for local test entries stored as
 * LocalSystemMonitoringEntry; reads and bulk deletes go by date range, single deletes by long id.
 */
using Dravenor.Vuem.Common.Libraries;

using System;
using System.Collections.Generic;

namespace Dravenor.Common.Data
{
    public interface IAgentUxTestDataProvider
    {
        IList<LocalSystemMonitoringEntry> GetLocalTestEntries(DateTime startDate, DateTime endDate);

        bool CreateLocalTestEntry(LocalSystemMonitoringEntry entry);

        bool DeleteLocalTestEntry(long entryId);

        bool DeleteLocalTestEntries(DateTime startDate, DateTime endDate);
    }
}
