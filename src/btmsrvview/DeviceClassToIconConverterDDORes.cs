/*
 * A one-way WPF value converter that turns a Bluetooth device class value into an icon taken from
 * a system icon library. The constructor tries three libraries in a fixed order and records which
 * one loaded, because each library needs its own table of icon indices. Convert splits the value
 * into major and minor class, looks up an index in the table for the loaded library, and falls
 * back to the Source of an Image passed as the converter parameter. The converter owns the icon
 * loader and releases it when disposed.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace btmsrvview
{
    public sealed class DeviceClassToIconConverterDDORes : IValueConverter,IDisposable
    {
        #region IValueConverter Members
        /// <summary>
        /// Records which library loaded; Convert uses it to pick the matching index table, since
        /// the same index means a different icon in each library.
        /// </summary>
        private enum IconDllType
        {
            DDORes = 0,
            BthProps,
            Shell32
        }

        public DeviceClassToIconConverterDDORes()
        {
            // The fallback order is DDORes.dll, then Bthprops.cpl, then Shell32.dll, moving on
            // only when the loader constructor throws ArgumentException. If Shell32.dll also
            // throws, the exception leaves this constructor.
            try
            {
                iconLoader = new SystemIconLoader("DDORes.dll");
                _iconDllType = IconDllType.DDORes;
            }
            catch (ArgumentException)
            {
                try
                {
                    iconLoader = new SystemIconLoader("Bthprops.cpl");
                    _iconDllType = IconDllType.BthProps;
                }
                catch (ArgumentException)
                {
                    iconLoader = new SystemIconLoader("Shell32.dll");
                    _iconDllType = IconDllType.Shell32;
                }
            }
        }

        /// <summary>
        /// Owned by this converter: Dispose(true) disposes it, and it is reused for every Convert
        /// call.
        /// </summary>
        private SystemIconLoader iconLoader;
        private IconDllType _iconDllType;
        private bool _disposed;

        /// <summary>
        /// value must unbox to DeviceClass, so a null value throws. The result is an ImageSource,
        /// or null when no branch applies and no parameter was given.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Masking keeps only the device class bits of the value before any comparison is made.
            BluetoothWrappers.DeviceClass deviceClass =
                (BluetoothWrappers.DeviceClass)value & BluetoothWrappers.DeviceClass.MaskDeviceClass;
            // Uncategorized is used here as the mask that isolates the major class. The outer
            // switches compare this major class, and the inner switches compare the full masked
            // class to find specific minor types.
            BluetoothWrappers.DeviceClass majorDeviceClass = deviceClass & BluetoothWrappers.DeviceClass.Uncategorized;

            System.Windows.Media.ImageSource icon = null;

            // These three blocks are separate ifs rather than else-ifs, but _iconDllType holds one
            // value, so exactly one table runs.
            if (_iconDllType == IconDllType.DDORes)
            {
                switch (majorDeviceClass)
                {
                    case BluetoothWrappers.DeviceClass.Computer:
                        switch (deviceClass)
                        {
                            case BluetoothWrappers.DeviceClass.LaptopComputer:
                                icon = iconLoader.LoadIcon(12);
                                break;
                            // PDA computers and smartphones share index 11 in this library.
                            case BluetoothWrappers.DeviceClass.PdaComputer:
                                icon = iconLoader.LoadIcon(11);
                                break;
                            default:
                                icon = iconLoader.LoadIcon(9);
                                break;
                        }
                        break;
                    case BluetoothWrappers.DeviceClass.Phone:
                        switch (deviceClass)
                        {
                            default:
                                icon = iconLoader.LoadIcon(8);
                                break;
                            case BluetoothWrappers.DeviceClass.SmartPhone:
                                icon = iconLoader.LoadIcon(11);
                                break;
                        }
                        break;
                    case BluetoothWrappers.DeviceClass.Imaging:
                        switch (deviceClass)
                        {
                            case BluetoothWrappers.DeviceClass.ImagingCamera:
                                icon = iconLoader.LoadIcon(76);
                                break;
                            case BluetoothWrappers.DeviceClass.ImagingPrinter:
                                icon = iconLoader.LoadIcon(49);
                                break;
                            case BluetoothWrappers.DeviceClass.ImagingScanner:
                                icon = iconLoader.LoadIcon(77);
                                break;
                            case BluetoothWrappers.DeviceClass.ImagingDisplay:
                                icon = iconLoader.LoadIcon(15);
                                break;
                            default:
                                icon = iconLoader.LoadIcon(74);
                                break;
                        }
                        break;
                    case BluetoothWrappers.DeviceClass.Peripheral:
                        switch (deviceClass)
                        {
                            case BluetoothWrappers.DeviceClass.PeripheralJoystick:
                                icon = iconLoader.LoadIcon(25);
                                break;
                            case BluetoothWrappers.DeviceClass.PeripheralKeyboard:
                                icon = iconLoader.LoadIcon(26);
                                break;
                            case BluetoothWrappers.DeviceClass.PeripheralPointingDevice:
                                icon = iconLoader.LoadIcon(27);
                                break;
                            default:
                                icon = iconLoader.LoadIcon(23);
                                break;
                        }
                        break;
                    // AudioVideoUnclassified serves as the major-class value for every audio/video
                    // device; the inner switch then separates headsets, microphones, cameras and
                    // the rest.
                    case BluetoothWrappers.DeviceClass.AudioVideoUnclassified:
                        switch (deviceClass)
                        {
                            case BluetoothWrappers.DeviceClass.AudioVideoHeadset:
                                icon = iconLoader.LoadIcon(6);
                                break;
                            case BluetoothWrappers.DeviceClass.AudioVideoHandsFree:
                                icon = iconLoader.LoadIcon(7);
                                break;
                            case BluetoothWrappers.DeviceClass.AudioVideoMicrophone:
                                icon = iconLoader.LoadIcon(3);
                                break;
                            case BluetoothWrappers.DeviceClass.AudioVideoHeadphones:
                                icon = iconLoader.LoadIcon(2);
                                break;
                            case BluetoothWrappers.DeviceClass.AudioVideoVideoCamera:
                                icon = iconLoader.LoadIcon(75);
                                break;
                            case BluetoothWrappers.DeviceClass.AudioVideoVideoConferencing:
                                icon = iconLoader.LoadIcon(78);
                                break;
                            default:
                                icon = iconLoader.LoadIcon(1);
                                break;
                        }
                        break;
                    // Any other major class, including AccessPointAvailable in this table, uses
                    // the parameter. It must be an Image, or the cast throws; if it is null, the
                    // result is null.
                    default:
                        if (parameter != null)
                            icon = ((Image)parameter).Source;
                        break;
                }
            }
            // Fewer minor classes have their own icon in this table. Joysticks, cameras,
            // microphones and video devices fall to their group defaults, and headsets and
            // headphones share index 19.
            if (_iconDllType == IconDllType.BthProps)
            {
                switch (majorDeviceClass)
                {
                    case BluetoothWrappers.DeviceClass.Computer:
                        switch (deviceClass)
                        {
                            default:
                                icon = iconLoader.LoadIcon(8);
                                break;
                            case BluetoothWrappers.DeviceClass.PdaComputer:
                                icon = iconLoader.LoadIcon(12);
                                break;
                        }
                        break;
                    case BluetoothWrappers.DeviceClass.Phone:
                        switch (deviceClass)
                        {
                            default:
                                icon = iconLoader.LoadIcon(7);
                                break;
                            case BluetoothWrappers.DeviceClass.SmartPhone:
                                icon = iconLoader.LoadIcon(12);
                                break;
                        }
                        break;
                    case BluetoothWrappers.DeviceClass.Imaging:
                        switch (deviceClass)
                        {
                            case BluetoothWrappers.DeviceClass.ImagingScanner:
                                icon = iconLoader.LoadIcon(14);
                                break;
                            case BluetoothWrappers.DeviceClass.ImagingDisplay:
                                icon = iconLoader.LoadIcon(9);
                                break;
                            case BluetoothWrappers.DeviceClass.ImagingPrinter:
                                icon = iconLoader.LoadIcon(13);
                                break;
                            default:
                                icon = iconLoader.LoadIcon(6);
                                break;
                        }
                        break;
                    case BluetoothWrappers.DeviceClass.Peripheral:
                        switch (deviceClass)
                        {
                            case BluetoothWrappers.DeviceClass.PeripheralKeyboard:
                                icon = iconLoader.LoadIcon(15);
                                break;
                            case BluetoothWrappers.DeviceClass.PeripheralPointingDevice:
                                icon = iconLoader.LoadIcon(16);
                                break;
                            default:
                                icon = iconLoader.LoadIcon(10);
                                break;
                        }
                        break;
                    case BluetoothWrappers.DeviceClass.AudioVideoUnclassified:
                        switch (deviceClass)
                        {
                            case BluetoothWrappers.DeviceClass.AudioVideoHeadset:
                                icon = iconLoader.LoadIcon(19);
                                break;
                            case BluetoothWrappers.DeviceClass.AudioVideoHandsFree:
                                icon = iconLoader.LoadIcon(18);
                                break;
                            case BluetoothWrappers.DeviceClass.AudioVideoHeadphones:
                                icon = iconLoader.LoadIcon(19);
                                break;
                            default:
                                icon = iconLoader.LoadIcon(17);
                                break;
                        }
                        break;
                    default:
                        if (parameter != null)
                            icon = ((Image)parameter).Source;
                        break;
                }
            }
            // The last fallback library. Computer and Peripheral each use one icon regardless of
            // minor class, and only this table gives AccessPointAvailable its own icon.
            if (_iconDllType == IconDllType.Shell32)
            {
                switch (majorDeviceClass)
                {
                    case BluetoothWrappers.DeviceClass.Computer:
                        icon = iconLoader.LoadIcon(15);
                        break;
                    case BluetoothWrappers.DeviceClass.Phone:
                        switch (deviceClass)
                        {
                            default:
                                icon = iconLoader.LoadIcon(196);
                                break;
                            case BluetoothWrappers.DeviceClass.SmartPhone:
                                icon = iconLoader.LoadIcon(200);
                                break;
                        }
                        break;
                    case BluetoothWrappers.DeviceClass.Imaging:
                        switch (deviceClass)
                        {
                            case BluetoothWrappers.DeviceClass.ImagingCamera:
                                icon = iconLoader.LoadIcon(139);
                                break;
                            case BluetoothWrappers.DeviceClass.ImagingPrinter:
                                icon = iconLoader.LoadIcon(16);
                                break;
                            case BluetoothWrappers.DeviceClass.ImagingScanner:
                                icon = iconLoader.LoadIcon(201);
                                break;
                            default:
                                icon = iconLoader.LoadIcon(202);
                                break;
                        }
                        break;
                    case BluetoothWrappers.DeviceClass.Peripheral:
                        icon = iconLoader.LoadIcon(163);
                        break;
                    case BluetoothWrappers.DeviceClass.AudioVideoUnclassified:
                        switch (deviceClass)
                        {
                            default:
                                icon = iconLoader.LoadIcon(168);
                                break;
                            case BluetoothWrappers.DeviceClass.AudioVideoVideoCamera:
                                icon = iconLoader.LoadIcon(203);
                                break;
                        }
                        break;
                    case BluetoothWrappers.DeviceClass.AccessPointAvailable:
                        icon = iconLoader.LoadIcon(108);
                        break;
                    default:
                        if (parameter != null)
                            icon = ((Image)parameter).Source;
                        break;
                }
            }
            return icon;

        }

        /// <summary>
        /// One-way only, so a two-way binding that writes back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// With disposing true, the loader is disposed; the finalizer passes false and skips it.
        /// _disposed makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    iconLoader.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            // After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        ~DeviceClassToIconConverterDDORes()
        {
            Dispose(false);
        }
    }
}
