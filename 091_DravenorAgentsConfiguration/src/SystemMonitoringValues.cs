/*
 * Holds the shared in-memory state for system monitoring. This is three unbounded blocking queues
 * for UX entries, counter samples and process activity samples, a map of monitored processes keyed
 * by process id, and a map from session number to Guid. It also exposes two events that callers
 * raise through the On methods. Construction also builds a name-to-path map of executables from
 * three sources in a fixed order. Each later source skips any name already present, so the first
 * source to supply a name wins.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using Microsoft.Win32;
using Dravenor.Agents.Processes;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration
{
    public class SystemMonitoringValues
    {
        public SystemMonitoringValues()
        {
            // The path map is filled only during construction; nothing in this class changes it
            // later, although the dictionary itself is exposed and callers can modify it.
            LoadWellKnownProcessesPath();
        }

        private Action _processSamplingUpdated;
        private Action _globalSamplingUpdated;

        public event Action ProcessSamplingUpdated
        {
            // Lock-free subscribe: build a combined delegate from the current field, then swap it
            // in only if the field still holds that same value. If another thread changed it
            // meanwhile, the loop retries with the fresh value, so no concurrent subscription is
            // lost.
            add
            {
                Action _oldHandler;
                Action _newHandler;

                do
                {
                    _oldHandler = _processSamplingUpdated;
                    _newHandler = (Action)Delegate.Combine(_oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref _processSamplingUpdated, _newHandler, _oldHandler) != _oldHandler);
            }
            remove
            {
                Action _oldHandler;
                Action _newHandler;

                do
                {
                    _oldHandler = _processSamplingUpdated;
                    // Removing a handler that was never added returns the list unchanged, and
                    // removing the last one leaves the field null, which the On methods tolerate.
                    _newHandler = (Action)Delegate.Remove(_oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref _processSamplingUpdated, _newHandler, _oldHandler) != _oldHandler);
            }
        }

        public event Action GlobalSamplingUpdated
        {
            // Same compare-and-swap retry loop as the process sampling event, applied to the
            // global sampling delegate.
            add
            {
                Action _oldHandler;
                Action _newHandler;

                do
                {
                    _oldHandler = _globalSamplingUpdated;
                    _newHandler = (Action)Delegate.Combine(_oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref _globalSamplingUpdated, _newHandler, _oldHandler) != _oldHandler);
            }
            remove
            {
                Action _oldHandler;
                Action _newHandler;

                do
                {
                    _oldHandler = _globalSamplingUpdated;
                    _newHandler = (Action)Delegate.Remove(_oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref _globalSamplingUpdated, _newHandler, _oldHandler) != _oldHandler);
            }
        }

        // We keep that local backup on the computer in case we can't upload the data for long periods of time
        private readonly BlockingCollection<StrongBox<LocalUxMonitoringEntry?>> _monitoringUxEntries = new BlockingCollection<StrongBox<LocalUxMonitoringEntry?>>();
        /// <summary>
        /// Created without a bounded capacity, so adding to any of these queues never blocks; only
        /// consumers waiting on an empty queue do.
        /// </summary>
        public BlockingCollection<StrongBox<LocalUxMonitoringEntry?>> LocalUxMonitoringEntryQueue => _monitoringUxEntries;

        private readonly BlockingCollection<StrongBox<CounterSampleData>> _monitoringEntries = new BlockingCollection<StrongBox<CounterSampleData>>();
        public BlockingCollection<StrongBox<CounterSampleData>> LocalSystemMonitoringEntryQueue => _monitoringEntries;

        private readonly BlockingCollection<StrongBox<LocalActivityMonitoringSample?>> _monitoringProcessEntries = new BlockingCollection<StrongBox<LocalActivityMonitoringSample?>>();
        public BlockingCollection<StrongBox<LocalActivityMonitoringSample?>> ProcessInfoQueue => _monitoringProcessEntries;

        private readonly ConcurrentDictionary<uint, MonitoredProcessEntry> _processesEntries = new ConcurrentDictionary<uint, MonitoredProcessEntry>();
        public ConcurrentDictionary<uint, MonitoredProcessEntry> MonitoredProcessesEntries => _processesEntries;

        /// <summary>
        /// The lookup uses only processData.Id. When that id is not tracked, TryGetValue leaves the
        /// default value in entry, and that is what is returned.
        /// </summary>
        public MonitoredProcessEntry GetRelatedMonitoredProcessEntry(ProcessData processData)
        {
            MonitoredProcessesEntries.TryGetValue(processData.Id, out MonitoredProcessEntry entry);
            return entry;
        }

        private readonly ConcurrentDictionary<int, Guid> _monitoredSessions = new ConcurrentDictionary<int, Guid>();
        public ConcurrentDictionary<int, Guid> MonitoredSessions => _monitoredSessions;

        public void OnProcessSamplingUpdated()
        {
            // Reading the field once into a local means a concurrent unsubscribe cannot null it
            // between the check and the call.
            Action handler = _processSamplingUpdated;
            handler?.Invoke();
        }

        public void OnGlobalSamplingUpdated()
        {
            Action handler = _globalSamplingUpdated;
            handler?.Invoke();
        }


        private readonly Dictionary<string, string> _wellKnownProcessesPath = new Dictionary<string, string>();
        public Dictionary<string, string> WellKnownProcessesPath => _wellKnownProcessesPath;

        private void LoadWellKnownProcessesPath()
        {
            // These two entries are added first, so the directory and registry scans, which skip
            // existing names, can never replace them.
            _wellKnownProcessesPath.Add(XmlProcessAppInfoSerializer.LocalProcessName, string.Format("{0}\\ulsysmonhelper.exe", Environment.SystemDirectory));
            _wellKnownProcessesPath.Add(XmlProcessAppInfoSerializer.Win32ProcessName, string.Format("{0}\\dllhost.exe", Environment.SystemDirectory));

            LoadProcessPathsFromDirectory();
            LoadProcessPathsFromObjectNameHint();
        }

        private void LoadProcessPathsFromDirectory()
        {
            // The search is the top-level System32 directory only. Keys are file names without the
            // extension, for example "notepad" maps to "<SystemDirectory>\notepad.exe".
            // Mono on Linux has no system directory (SystemDirectory is ""): nothing to add there.
            if (!Directory.Exists(Environment.SystemDirectory)) return;
            var files = Directory.GetFiles(Environment.SystemDirectory, "*.Exe");

            foreach (var file in files)
            {
                string name = Path.GetFileNameWithoutExtension(file);
                // Names already present are kept, so a service whose executable is also in the
                // system directory keeps the system directory path.
                if (name != null && _wellKnownProcessesPath.ContainsKey(name) == false)
                    _wellKnownProcessesPath.Add(name, string.Format("{0}\\{1}.exe", Environment.SystemDirectory, name));
            }
        }

        private void LoadProcessPathsFromObjectNameHint()
        {
            // A missing or unreadable Services key arrives here as null and simply ends the scan.
            using (RegistryKey rootKey = OpenKeySafely(() => Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services", false)))
            {
                if (rootKey == null)
                    return;

                string[] names = rootKey.GetSubKeyNames();

                for (int i = 0; i < names.Length; i++)
                {
                    // Each service key is opened on its own, so one that cannot be opened is
                    // skipped without stopping the loop.
                    using (RegistryKey currentKey = OpenKeySafely(() => rootKey.OpenSubKey(names[i], false)))
                    {
                        if (currentKey == null)
                            continue;

                        try
                        {
                            string path = currentKey.GetValue("ImagePath", string.Empty).ToString();

                            if (string.IsNullOrEmpty(path))
                                continue;

                            // Environment variables in the image path are expanded before any
                            // quotes are removed. For example, %SystemRoot% becomes the Windows
                            // directory.
                            path = MiscUtils.UnquoteString(Environment.ExpandEnvironmentVariables(path));

                            // This comparison is case-sensitive, so only paths ending in lowercase
                            // ".exe" are kept. A path with arguments after the executable is also
                            // dropped.
                            if (path.EndsWith(".exe") == false)
                                continue;

                            string name = Path.GetFileNameWithoutExtension(path);

                            if (_wellKnownProcessesPath.ContainsKey(name))
                                continue;

                            _wellKnownProcessesPath.Add(name, path);
                            continue;

                        }
                        catch (Exception)
                        {
                            // Any failure while reading or parsing one service's value skips just
                            // that service.
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the given open call and turns any exception into a null result, so callers handle
        /// denied access the same way as a missing key.
        /// </summary>
        private static RegistryKey OpenKeySafely(Func<RegistryKey> openKey)
        {
            RegistryKey key = null;

            try
            {
                key = openKey();
            }
            catch
            {
            }

            return key;
        }
    }
}
