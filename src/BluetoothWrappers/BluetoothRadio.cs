namespace BluetoothWrappers
{
    /// <summary>
    /// Sizes and indexes of the radio's address bytes.
    /// </summary>
    internal static class BluetoothRadio
    {
        public const int BT_ADDRESS_LEN = 6;

        public enum BYTE_ARRAY_INDEX
        {
            START = 0,
            END = BT_ADDRESS_LEN - 1
        }
    }
}
