using System;
using System.Windows;
using BTMDevMonSrv;

namespace BluetoothWrappers
{
    /// <summary>
    /// Holds the remote device given on the command line and makes its services.
    /// </summary>
    internal static class BluetoothServiceFactory
    {
        private static readonly CBTLocalRadioClass _localRadio = new CBTLocalRadioClass();
        private static RemoteDevice _remoteDevice;

        /// <summary>
        /// Makes the remote device the first time and keeps it, and so its Services, after.
        /// Throws ArgumentException on an invalid address.
        /// </summary>
        public static void refreshRemoteDevice()
        {
            if (_remoteDevice == null)
            {
                _remoteDevice = new RemoteDevice(new BluetoothAddress(Application.Current.Properties["RemoteDeviceAddress"].ToString()));
            }
        }

        public static RemoteDevice getRemoteDevice()
        {
            return _remoteDevice;
        }

        /// <summary>
        /// The local radio's setting for that service.
        /// </summary>
        public static bool checkIsServiceEnable(Guid serviceGuid)
        {
            return _localRadio.IsServiceEnabled(serviceGuid.ToString());
        }

        /// <summary>
        /// Each service of the remote device reads its state again.
        /// </summary>
        public static void updateServicesState()
        {
            if (_remoteDevice == null)
            {
                return;
            }
            foreach (BluetoothGenericService service in _remoteDevice.Services)
            {
                service.updateServiceState();
            }
        }

        /// <summary>
        /// Makes the service class that handles that service GUID.
        /// </summary>
        public static BluetoothGenericService createService(Guid serviceGuid)
        {
            if (serviceGuid == Defines.BT_GUID_AUDIOSOURCE || serviceGuid == Defines.BT_GUID_AUDIOSINK)
            {
                return new BluetoothA2DPService(serviceGuid);
            }
            if (serviceGuid == Defines.BT_GUID_DIRECTPRINTING || serviceGuid == Defines.BT_GUID_HCRPRINT)
            {
                return new BluetoothBPPService();
            }
            if (serviceGuid == Defines.BT_GUID_IMAGINGRESPONDER)
            {
                return new BluetoothBIPService();
            }
            if (serviceGuid == Defines.BT_GUID_VIDEOSOURCE || serviceGuid == Defines.BT_GUID_VIDEOSINK)
            {
                return new BluetoothVDPService(serviceGuid);
            }
            if (serviceGuid == Defines.BT_GUID_IRMCSYNC)
            {
                return new BluetoothSyncService(serviceGuid, BluetoothSyncService.SyncServiceMode.SyncBackup);
            }
            if (serviceGuid == Defines.BT_GUID_PHONEBOOKACCESSPSE)
            {
                return new BluetoothSyncService(serviceGuid, BluetoothSyncService.SyncServiceMode.PBAP);
            }
            return new BluetoothGenericService(serviceGuid);
        }
    }
}
