/*
 * Gives one place for the service GUIDs that BluetoothServiceFactory.createService compares with
 * == to pick a service class, and for the codes that LocalDevice.handleDeviceChangeState tests in
 * a WM_DEVICECHANGE wParam.
 */
using System;

namespace BluetoothWrappers
{
    /// <summary>
    /// Service class GUIDs (the Bluetooth 16-bit service class UUIDs on the Bluetooth base UUID)
    /// and the Windows values that the window's device notification uses.
    /// </summary>
    internal static class Defines
    {
        /// <summary>
        /// Only the first group differs between entries and holds the 16-bit value, here 0x1104;
        /// Guid parsing ignores case, so these lower-case strings equal the same GUID written in
        /// capitals.
        /// </summary>
        public static readonly Guid BT_GUID_IRMCSYNC = new Guid("00001104-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BT_GUID_OBEXOBJECTPUSH = new Guid("00001105-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BT_GUID_OBEXFILETRANSFER = new Guid("00001106-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BT_GUID_HEADSET = new Guid("00001108-0000-1000-8000-00805f9b34fb");
        /// <summary>
        /// Source and sink both lead to BluetoothA2DPService, which is handed the GUID to tell them
        /// apart; the video pair below works the same way with BluetoothVDPService.
        /// </summary>
        public static readonly Guid BT_GUID_AUDIOSOURCE = new Guid("0000110a-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BT_GUID_AUDIOSINK = new Guid("0000110b-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BT_GUID_DIRECTPRINTING = new Guid("00001118-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BT_GUID_IMAGINGRESPONDER = new Guid("0000111b-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BT_GUID_HANDSFREE = new Guid("0000111e-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BT_GUID_HUMANINTERFACEDEVICESERVICE = new Guid("00001124-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BT_GUID_HCRPRINT = new Guid("00001126-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BT_GUID_PHONEBOOKACCESSPSE = new Guid("0000112f-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BT_GUID_VIDEOSOURCE = new Guid("00001303-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BT_GUID_VIDEOSINK = new Guid("00001304-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Device interface class of Bluetooth radios.
        /// </summary>
        public static readonly Guid BT_GUID_BLUETOOTH_USB_DEVICE = new Guid("0850302a-b344-4fda-9be9-90576b8d46f0");

        /// <summary>
        /// These are the Win32 values for a DEV_BROADCAST_DEVICEINTERFACE filter given to
        /// RegisterDeviceNotification with a window handle as recipient.
        /// </summary>
        public const int DBT_DEVTYP_DEVICEINTERFACE = 0x0005;
        /// <summary>
        /// LocalDevice refreshes on either of these two codes and ignores any other.
        /// </summary>
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x0000;
        public const int WM_DEVICECHANGE = 0x0219;
        public const int WM_CLOSE = 0x0010;
    }
}
