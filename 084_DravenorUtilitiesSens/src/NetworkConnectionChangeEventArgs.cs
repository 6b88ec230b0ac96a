/*
 * Carries one network change in a single event argument: whether a connection exists, its name and
 * its connection type flags. Until the properties are set, the three values stay at their defaults
 * of false, null and no flags.
 */
using System;

namespace Dravenor.Utilities.Sens
{
  public class NetworkConnectionChangeEventArgs : EventArgs
  {
    private bool isConnected;
    private string connectionName;
    private Sens.NetworkConnectionType connectionType;
    public NetworkConnectionChangeEventArgs()
    {
    }
    public bool IsConnected
    {
      get
      {
        return isConnected;
      }
      set
      {
        isConnected = value;
      }
    }
    public string ConnectionName
    {
      get
      {
        return connectionName;
      }
      set
      {
        connectionName = value;
      }
    }
    public Sens.NetworkConnectionType ConnectionType
    {
      get
      {
        return connectionType;
      }
      set
      {
        connectionType = value;
      }
    }
  }
}
