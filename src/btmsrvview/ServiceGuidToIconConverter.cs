/*
 * A multi-value converter that picks the bitmap for a remote service from its guid, using a second
 * value, the sync mode, only for the IrMC sync and phonebook access guids. Each call builds a new
 * BitmapImage from a relative URI, and Bluetooth.ico is the fallback for any guid or mode not
 * matched.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using BluetoothWrappers;

namespace btmsrvview
{
    public sealed class ServiceGuidToIconConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members
        object IMultiValueConverter.Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value[0] is parsed through ToString, so it must be a guid in a format the Guid
            // constructor accepts; otherwise a FormatException is thrown.
            Guid serviceGuid = new Guid(value[0].ToString());
            BluetoothSyncService.SyncServiceMode supportedSyncMode = BluetoothSyncService.SyncServiceMode.None;

            // value[1] is read only for these two guids and must unbox to SyncServiceMode. For any
            // other guid a one-element array is enough.
            if (serviceGuid.Equals(Defines.BT_GUID_IRMCSYNC) || serviceGuid.Equals(Defines.BT_GUID_PHONEBOOKACCESSPSE))
            {
                supportedSyncMode = (BluetoothSyncService.SyncServiceMode)value[1];
            }

            if (serviceGuid.Equals(Defines.BT_GUID_OBEXFILETRANSFER))
            {
                return new BitmapImage(new Uri("images/ftp.png", UriKind.Relative));
            }
            if (serviceGuid.Equals(Defines.BT_GUID_OBEXOBJECTPUSH))
            {
                return new BitmapImage(new Uri("images/opp.png", UriKind.Relative));
            }
            if (serviceGuid.Equals(Defines.BT_GUID_AUDIOSINK))
            {
                return new BitmapImage(new Uri("images/audiosink.png", UriKind.Relative));
            }
            if (serviceGuid.Equals(Defines.BT_GUID_AUDIOSOURCE))
            {
                return new BitmapImage(new Uri("images/audiosource.png", UriKind.Relative));
            }
            if (serviceGuid.Equals(Defines.BT_GUID_DIRECTPRINTING) || serviceGuid.Equals(Defines.BT_GUID_HCRPRINT))
            {
                return new BitmapImage(new Uri("images/bpp.png", UriKind.Relative));
            }
            if (serviceGuid.Equals(Defines.BT_GUID_VIDEOSINK))
            {
                return new BitmapImage(new Uri("images/videosink.png", UriKind.Relative));
            }
            if (serviceGuid.Equals(Defines.BT_GUID_VIDEOSOURCE))
            {
                return new BitmapImage(new Uri("images/videosource.png", UriKind.Relative));
            }
            if (serviceGuid.Equals(Defines.BT_GUID_HANDSFREE) || serviceGuid.Equals(Defines.BT_GUID_HEADSET))
            {
                return new BitmapImage(new Uri("images/headset.png", UriKind.Relative));
            }
            if (serviceGuid.Equals(Defines.BT_GUID_HUMANINTERFACEDEVICESERVICE))
            {
                return new BitmapImage(new Uri("images/hInterface.png", UriKind.Relative));
            }
            // IRMCSYNC and phonebook access show the sync icon for SyncBackup or PBAP, and
            // IRMCSYNC the restore icon for SyncRestore. Any other mode falls through to the
            // default.
            if (serviceGuid.Equals(Defines.BT_GUID_IRMCSYNC) || serviceGuid.Equals(Defines.BT_GUID_PHONEBOOKACCESSPSE))
            {
                if (supportedSyncMode == BluetoothSyncService.SyncServiceMode.SyncBackup ||
                    supportedSyncMode == BluetoothSyncService.SyncServiceMode.PBAP)
                {
                    return new BitmapImage(new Uri("images/irmsync.png", UriKind.Relative));
                }
            }
            if (serviceGuid.Equals(Defines.BT_GUID_IRMCSYNC))
            {
                if (supportedSyncMode == BluetoothSyncService.SyncServiceMode.SyncRestore)
                {
                    return new BitmapImage(new Uri("images/irmsync_restore.png", UriKind.Relative));
                }
            }

            // Reached for every guid not listed above and for sync guids whose mode matched no
            // branch, for example phonebook access with SyncRestore, or either sync guid with
            // None.
            return new BitmapImage(new Uri("Bluetooth.ico", UriKind.Relative));
        }

        /// <summary>
        /// One-way only; converting back always throws NotSupportedException.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
