/*
 * Derives directly from Exception, not from DBSyncException, so a catch for DBSyncException does
 * not catch it; each constructor only forwards its arguments.
 */
using System;

namespace Obrotro.Wem.DBSync.Common;

[Serializable]
public class DBSyncRetryException : Exception
{
    public DBSyncRetryException()
    {
    }

    public DBSyncRetryException(string message)
        : base(message)
    {
    }

    public DBSyncRetryException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
