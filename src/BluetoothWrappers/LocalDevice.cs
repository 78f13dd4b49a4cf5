/*
 * Keeps a copy of the local radio's name, availability and class of device, read from
 * CBTLocalRadioClass, and tells bound views through INotifyPropertyChanged when any of them
 * changes. The one instance reads the radio when first made and again on each refreshDeviceInfo
 * call, which handleDeviceChangeState makes on a device arrival or removal.
 */
using System;
using System.ComponentModel;
using BTMDevMonSrv;

namespace BluetoothWrappers
{
    /// <summary>
    /// The local Bluetooth radio, read through the stack's device monitor service.
    /// </summary>
    public class LocalDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// Made by the first getLocalDevice call and never replaced, so every caller shares one set
        /// of handlers.
        /// </summary>
        private static LocalDevice _instance;

        private CBTLocalRadioClass _localRadio = new CBTLocalRadioClass();
        private string _name;
        private bool _available;
        private DeviceClass _deviceClass;

        private LocalDevice()
        {
            // The fields start as null, false and 0, so this first read counts each differing
            // value as changed, but no handler can be attached yet to hear it.
            refreshDeviceInfo();
        }

        /// <summary>
        /// One shared instance over the local radio.
        /// </summary>
        public static LocalDevice getLocalDevice()
        {
            if (_instance == null)
            {
                _instance = new LocalDevice();
            }
            return _instance;
        }

        public string Name
        {
            get
            { return _name; }
        }

        public bool Available
        {
            get
            { return _available; }
        }

        public DeviceClass DeviceClass
        {
            get
            { return _deviceClass; }
        }

        /// <summary>
        /// Reads the radio again, stores every value, then raises PropertyChanged for each
        /// property that changed.
        /// </summary>
        public void refreshDeviceInfo()
        {
            string name = _localRadio.Name;
            bool available = _localRadio.Available;
            // The radio's value is cast as it is, so bits outside the named members stay in it and
            // it may equal no single DeviceClass member.
            DeviceClass deviceClass = (DeviceClass)_localRadio.DeviceClass;

            // Changes are measured before any field is written and events are raised after all
            // three are written, so a handler sees every property at its new value.
            bool nameChanged = _name != name;
            bool deviceClassChanged = _deviceClass != deviceClass;
            bool availableChanged = _available != available;
            _name = name;
            _deviceClass = deviceClass;
            _available = available;

            if (nameChanged)
            {
                NotifyPropertyChanged("Name");
            }
            if (deviceClassChanged)
            {
                NotifyPropertyChanged("DeviceClass");
            }
            if (availableChanged)
            {
                NotifyPropertyChanged("Available");
            }
        }

        /// <summary>
        /// Handles WM_DEVICECHANGE: a device arrival or removal may be the radio's.
        /// </summary>
        public void handleDeviceChangeState(IntPtr wParam, IntPtr lParam)
        {
            int deviceEvent = wParam.ToInt32();
            if (deviceEvent == Defines.DBT_DEVICEARRIVAL || deviceEvent == Defines.DBT_DEVICEREMOVECOMPLETE)
            {
                refreshDeviceInfo();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
