using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using BTMDevMonSrv;

namespace BluetoothWrappers
{
    /// <summary>
    /// The remote device whose services are shown, read through the local radio.
    /// </summary>
    internal class RemoteDevice
    {
        private CBTLocalRadioClass _localRadio = new CBTLocalRadioClass();
        private BluetoothAddress _remoteDeviceAddress;
        private string _name;
        private DeviceClass _deviceClass;
        private ObservableCollection<BluetoothGenericService> _services = new ObservableCollection<BluetoothGenericService>();

        public RemoteDevice(BluetoothAddress remoteDeviceAddress)
        {
            _remoteDeviceAddress = remoteDeviceAddress;
            _name = _localRadio.GetRemoteDeviceName(remoteDeviceAddress.AsLong);
            _deviceClass = (DeviceClass)_localRadio.GetRemoteDeviceClass(remoteDeviceAddress.AsLong);
        }

        public BluetoothAddress RemoteDeviceAddress
        {
            get
            { return _remoteDeviceAddress; }
        }

        public string Name
        {
            get
            { return _name; }
        }

        public DeviceClass DeviceClass
        {
            get
            { return _deviceClass; }
        }

        /// <summary>
        /// Bound on the UI thread, so it is only changed through the application's Dispatcher.
        /// </summary>
        public ObservableCollection<BluetoothGenericService> Services
        {
            get
            { return _services; }
        }

        /// <summary>
        /// Adds the service where the device has a record of it, unless an equal one is listed.
        /// </summary>
        /// <returns>True if the device has the service</returns>
        public bool addServiceIfSupported(Guid serviceGuid)
        {
            uint port;
            if (!_localRadio.FindServiceRecord(_remoteDeviceAddress.AsLong, serviceGuid.ToString(), out port))
            {
                return false;
            }

            BluetoothGenericService service = BluetoothServiceFactory.createService(serviceGuid);
            service.Port = port;

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
            delegate()
            {
                if (!_services.Contains(service))
                {
                    _services.Add(service);
                }
            }));
            return true;
        }
    }
}
