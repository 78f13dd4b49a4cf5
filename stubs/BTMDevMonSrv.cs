// Stand-in for the Bluetooth stack's device monitor service (COM namespace BTMDevMonSrv): not the
// stack itself. The local radio, the remote devices and their service records are read from the
// device file (StackFile); a change of its device lines is reported as DeviceChanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BTMStack;

namespace BTMDevMonSrv
{
    public delegate void IBTLocalRadioEvents_DeviceChangedEventHandler(Array psaAddress, int bAdded, string bstrGuid);

    public class CBTLocalRadioClass
    {
        private static readonly object _lock = new object();
        private static FileSystemWatcher _watcher;
        private static HashSet<long> _devices;
        private static IBTLocalRadioEvents_DeviceChangedEventHandler _deviceChanged;

        public bool Available
        {
            get { return StackFile.Read("radio", 2).Count > 0; }
        }

        public string Name
        {
            get { return StackFile.Read("radio", 2).Select(r => r[1]).FirstOrDefault(); }
        }

        public uint DeviceClass
        {
            get { return StackFile.Read("radio", 2).Select(r => StackFile.ParseClass(r[0])).FirstOrDefault(); }
        }

        public bool IsServiceEnabled(string serviceGuid)
        {
            return !StackFile.Read("off", 1).Any(o => new Guid(o[0]) == new Guid(serviceGuid));
        }

        public string GetRemoteDeviceName(long address)
        {
            string[] device = StackFile.FindDevice(address);
            return device == null ? null : device[2];
        }

        public uint GetRemoteDeviceClass(long address)
        {
            string[] device = StackFile.FindDevice(address);
            return device == null ? 0 : StackFile.ParseClass(device[1]);
        }

        public bool FindServiceRecord(long address, string serviceGuid, out uint channel)
        {
            uint? found = StackFile.FindService(address, new Guid(serviceGuid));
            channel = found.GetValueOrDefault();
            return found.HasValue;
        }

        /// <summary>
        /// A remote device that came (bAdded 1) or went (bAdded 0); the file is watched from the
        /// first subscription on.
        /// </summary>
        public event IBTLocalRadioEvents_DeviceChangedEventHandler DeviceChanged
        {
            add
            {
                lock (_lock)
                {
                    if (_watcher == null)
                    {
                        _devices = readDevices();
                        _watcher = new FileSystemWatcher(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(StackFile.Path)),
                                                         System.IO.Path.GetFileName(StackFile.Path));
                        _watcher.Changed += onFileChanged;
                        _watcher.Created += onFileChanged;
                        _watcher.Deleted += onFileChanged;
                        _watcher.EnableRaisingEvents = true;
                    }
                    _deviceChanged += value;
                }
            }
            remove
            {
                lock (_lock)
                {
                    _deviceChanged -= value;
                }
            }
        }

        private static HashSet<long> readDevices()
        {
            return new HashSet<long>(StackFile.Read("device", 3).Select(d => StackFile.ToLong(d[0])));
        }

        private static void onFileChanged(object sender, FileSystemEventArgs e)
        {
            HashSet<long> devices;
            HashSet<long> before;
            try
            {
                devices = readDevices();
            }
            catch (IOException)
            {
                // Still being written: the next change event reads it again.
                return;
            }
            lock (_lock)
            {
                before = _devices;
                _devices = devices;
            }
            foreach (long gone in before.Except(devices))
            {
                _deviceChanged?.Invoke(StackFile.ToArray(gone), 0, "");
            }
            foreach (long came in devices.Except(before))
            {
                _deviceChanged?.Invoke(StackFile.ToArray(came), 1, "");
            }
        }
    }
}
