/*
 * Serializable exception type with no behaviour of its own; each constructor forwards its
 * arguments to Exception.
 */
using System;

namespace Obrotro.Wem.DBSync.Common;


[Serializable]
public class DBSyncException : Exception
{
    public DBSyncException() { }
    public DBSyncException(string message) : base(message) { }
    public DBSyncException(string message, Exception innerException) : base(message, innerException) { }
}
