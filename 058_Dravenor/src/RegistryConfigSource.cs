/*
 * Reads and writes named values under one HKEY_LOCAL_MACHINE subkey, either on this machine's name
 * or via the empty machine name. Items builds a fresh list of name/value pairs on each read, while
 * Add, Update and Remove all go through one helper that opens the key writable and applies a
 * single change. A missing subkey yields an empty list when reading and makes writes do nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Dravenor.Utilities.Configuration;
using Dravenor.Utilities.Configuration.Registry;

internal sealed class RegistryConfigSource : IServiceConfigurationSource<RegistryEntry>
{
    private readonly string _path;
    private readonly string _machineName;
    private List<RegistryEntry> _registryItems;

    public RegistryConfigSource(bool isRemote, string path)
    {
        // OpenRemoteBaseKey treats an empty machine name as the local machine.
        _machineName = isRemote ? Environment.MachineName : "";
        _path = path;
    }

    public void Add(RegistryEntry item)
    {
        if (item == null) throw new ArgumentNullException(nameof(item));
        InternalAddUpdateRemove(RegistryOperation.Add, item);
    }

    public void Update(RegistryEntry item)
    {
        if (item == null) throw new ArgumentNullException(nameof(item));
        InternalAddUpdateRemove(RegistryOperation.Update, item);
    }

    public void Remove(RegistryEntry item)
    {
        if (item == null) throw new ArgumentNullException(nameof(item));
        InternalAddUpdateRemove(RegistryOperation.Remove, item);
    }

    public IEnumerable<RegistryEntry> Items
    {
        get
        {
            // Rebuilt on every read, so the result reflects the registry at that moment rather
            // than a cached copy.
            _registryItems = new List<RegistryEntry>();
            try
            {
                var reg = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, _machineName);
                using (var regKey = reg.OpenSubKey(_path))
                {
                    var regValueNames = regKey?.GetValueNames();
                    if (regValueNames != null)
                    {
                        foreach (var registryKeyName in regValueNames)
                        {
                            _registryItems.Add(new RegistryEntry()
                            {
                                Key = registryKeyName,
                                Value = regKey.GetValue(registryKeyName, string.Empty).ToString()
                            });
                        }
                    }
                }

                return _registryItems;
            }
            catch (Exception)
            {
                // Any failure, such as access being denied, gives null rather than an empty list,
                // so callers must tell the two apart.
                return null;
            }
        }
    }

    private void InternalAddUpdateRemove(RegistryOperation operation, RegistryEntry entry)
    {
        var reg = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, _machineName);
        using (var regKey = reg.OpenSubKey(_path, writable: true))
        {
            // A missing subkey makes the change a silent no-op rather than creating the key.
            if (regKey == null) return;
            switch (operation)
            {
                case RegistryOperation.Add:
                case RegistryOperation.Update:
                    {
                        // Add and Update behave identically: SetValue creates the value or
                        // overwrites an existing one with the entry's data type.
                        regKey.SetValue(entry.Key, entry.Value, entry.DataType);
                        return;
                    }
                case RegistryOperation.Remove:
                    // DeleteValue throws ArgumentException if the named value does not exist.
                    regKey.DeleteValue(entry.Key);
                    return;
            }
        }
    }

    private enum RegistryOperation
    {
        Add = 0,
        Update = 1,
        Remove = 2
    }
}
