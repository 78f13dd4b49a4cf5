using System;

namespace BluetoothWrappers
{
    /// <summary>
    /// Synchronisation service (IrMC sync or phonebook access) with the mode it supports.
    /// </summary>
    internal class BluetoothSyncService : BluetoothGenericService
    {
        public enum SyncServiceMode
        {
            None,
            SyncBackup,
            SyncRestore,
            PBAP
        }

        private SyncServiceMode _supportedSyncMode;

        public BluetoothSyncService(Guid guid, SyncServiceMode supportedSyncMode)
            : base(guid)
        {
            _supportedSyncMode = supportedSyncMode;
        }

        public SyncServiceMode SupportedSyncMode
        {
            get
            { return _supportedSyncMode; }
        }
    }
}
