using System;
using System.Runtime.InteropServices;

namespace BluetoothWrappers
{
    /// <summary>
    /// Windows and Bluetooth stack functions called through platform invoke.
    /// </summary>
    internal static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int size;
            public int devicetype;
            public int reserved;
            public Guid classguid;
            public char name;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(IntPtr handle);

        [DllImport("kernel32.dll")]
        public static extern ushort GetUserDefaultUILanguage();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Export of the Bluetooth stack's shell library: the print formats that the remote device
        /// accepts, as a bit mask.
        /// </summary>
        [DllImport("BTMShell.dll", CharSet = CharSet.Unicode)]
        public static extern int MSBtGetBppSupportedFormats(string address, ref ushort formats);
    }
}
