using System;
using System.Windows;
using System.Globalization;

namespace BluetoothWrappers
{
    /// <summary>
    /// This class stores the various internal representations of a Bluetooth address
    /// and responds to requests for all 3 formats via properties.
    /// </summary>
    public class BluetoothAddress
    {
        /// <summary>
        /// Separator used when building the text form from a number or byte array, and the default
        /// for parsing.
        /// </summary>
        const char BT_ADDR_SEPARATOR = ':';

        /// <summary>
        /// The three forms below are kept consistent by every constructor; the object array is
        /// built lazily from the byte form.
        /// </summary>
        private long _longAddr;
        private byte[] _byteAddr;
        private string _strAddr;
        private object[] _objArray;

        /// <summary>
        /// Creates a BluetoothAddress object.  The address is provided
        /// as a string which is broken down into the correct internal
        /// representations.
        /// </summary>
        /// <param name="strAddress">
        /// The string should be 17 characters with each hex byte
        /// separated with a ":".  For example, "hh:hh:hh:hh:hh:hh"
        /// </param>
        public BluetoothAddress(string strAddress)
        {
            this.initFromString(strAddress, BT_ADDR_SEPARATOR);
        }

        /// <summary>
        /// Creates a BluetoothAddress object.  The address is provided
        /// as a string which is broken down into the correct internal
        /// representations.  The separator to be used is also supplied.
        /// </summary>
        /// <param name="strAddress">The string that holds the address.</param>
        /// <param name="separator">The separator to break the string on.</param>
        public BluetoothAddress(string strAddress, char separator)
        {
            this.initFromString(strAddress, separator);
        }

        /// <summary>
        /// Creates a BluetoothAddress Object from the long value of the radio address
        /// </summary>
        /// <param name="longAddr">Long value address</param>
        public BluetoothAddress(long longAddr)
        {
            this._longAddr = longAddr;
            // The byte array holds the most significant byte at index 0, so index END gets the
            // lowest byte of the long.
            this._byteAddr = new byte[BluetoothRadio.BT_ADDRESS_LEN];
            this._byteAddr[(int)BluetoothRadio.BYTE_ARRAY_INDEX.END] = (byte)this._longAddr;
            // The string is built from the last byte backwards, prepending each byte and a
            // separator.
            this._strAddr = this._byteAddr[(int)BluetoothRadio.BYTE_ARRAY_INDEX.END].ToString("X2", CultureInfo.InvariantCulture);
            for (int index = (int)BluetoothRadio.BYTE_ARRAY_INDEX.START;
                    index < BluetoothRadio.BT_ADDRESS_LEN - 1; index++)
            {
              // Index 0 of the loop takes bits 8-15 into the second-to-last slot; with a six-byte
              // address, 0x001122334455 gives bytes 00,11,22,33,44,55 and "00:11:22:33:44:55".
              // Bits above 48 are dropped.
              this._byteAddr[BluetoothRadio.BT_ADDRESS_LEN - index - 2] = (byte)(this._longAddr >> ((1 + index) * 8));
              this._strAddr = this._byteAddr[BluetoothRadio.BT_ADDRESS_LEN - index - 2].ToString("X2", CultureInfo.InvariantCulture) + BT_ADDR_SEPARATOR + this._strAddr;
            }
        }

        /// <summary>
        /// Creates a BluetoothAddress Object from a byte array (from the native code).
        /// </summary>
        /// <param name="remoteDeviceAddress">The byte array of size BluetoothRadio.BT_ADDRESS_LEN.</param>
        public BluetoothAddress(byte[] remoteDeviceAddress)
        {
            this.initFromByteArray(remoteDeviceAddress);
        }

        /// <summary>
        /// Creates a BluetoothAddress Object from the underlaying .NET array
        /// structure.  This is required because an array of bytes (cast as a byte[])
        /// is sometimes passed as a <code>System.Array</code> object.
        /// </summary>
        public BluetoothAddress(System.Array remoteDeviceAddress)
        {
            // Values are copied one by one because the array may hold boxed bytes; GetValue throws
            // if an element cannot be unboxed as a byte.
            this._byteAddr = new byte[BluetoothRadio.BT_ADDRESS_LEN];

            // Only the first BT_ADDRESS_LEN elements are read; a longer array is accepted.
            if (remoteDeviceAddress.Length < BluetoothRadio.BT_ADDRESS_LEN)
            {
                throw new ArgumentException((string)(Application.Current.FindResource("BT_STR_INVALID_BT_ADDRESS_EXCEPTION")));
            }
            for (int i = 0; i < BluetoothRadio.BT_ADDRESS_LEN; i++)
            {
                this._byteAddr[i] = (byte)(remoteDeviceAddress.GetValue(i));
            }

            this.initFromByteArray(this._byteAddr);
        }


        /// <summary>
        /// Over-ridden ToString() method to return the address as a colon-separated
        /// string.
        /// </summary>
        /// <returns>The string representation of this address.</returns>
        public override string ToString()
        {
            return this._strAddr;
        }

        /// <summary>
        /// Over-ridden GetHashCode() method an override the default one.
        /// </summary>
        /// <returns>Returns the lower 32-bits of the address.</returns>
        public override int GetHashCode()
        {
            // Truncates to the low 32 bits, so addresses that differ only in the top bytes share a
            // hash code; Equals still compares the full long.
            return (int)this._longAddr;
        }

        /// <summary>
        /// This method is over-ridden to compare the encapsulated Bluetooth Address for equality.
        /// </summary>
        /// <param name="compareTo"></param>
        /// <returns>True if equal, false otherwise.</returns>
        public override bool Equals(System.Object compareTo)
        {
            // Check for Null
            if (compareTo == null)
            {
                return false;
            }

            // Equality depends only on the long value, not on the string, so "aa:..." and "AA:..."
            // compare equal.
            if ((compareTo is BluetoothAddress) &&
                (((BluetoothAddress)compareTo).AsLong == this._longAddr))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns the address as a single long value.
        /// </summary>
        public long AsLong
        {
            get
            {
                return this._longAddr;
            }
        }

        /// <summary>
        /// Returns the address as an array of bytes.
        /// </summary>
        public byte[] AsByteArray
        {
            get
            {
                // The internal array is returned without copying, so a caller that writes to it
                // changes this address's byte form but not its long or string form.
                return this._byteAddr;
            }
        }

        /// <summary>
        /// Returns the address as an array of objects.  This object type can
        /// be easily passed to COM-wrapped unmanaged code.
        /// </summary>
        public object[] AsObjectArray
        {
            get
            {
                if (this._objArray == null)
                {
                    this._objArray = new object[BluetoothRadio.BT_ADDRESS_LEN];
                    // Fills the object array in reverse, so index 0 holds the last byte of the
                    // byte array (least significant first).
                    for (int i = BluetoothRadio.BT_ADDRESS_LEN; i > 0; i--)
                    {
                        this._objArray[i - 1] = this._byteAddr[BluetoothRadio.BT_ADDRESS_LEN - i];
                    }
                }
                return this._objArray;
            }
        }

        // Creates a Bluetooth Address from an array of bytes
        private void initFromByteArray(byte[] remoteDeviceAddress)
        {
            // The caller's array is kept by reference, not copied.
            this._byteAddr = remoteDeviceAddress;

            this._strAddr = this._byteAddr[(int)BluetoothRadio.BYTE_ARRAY_INDEX.END].ToString("X2", CultureInfo.InvariantCulture);
            // The array comes least significant byte first, as AsObjectArray hands it to the stack.
            // The END byte is shifted by 40 while the loop shifts by byte index; the two only
            // agree on placement if END equals BT_ADDRESS_LEN - 1 and that length is six. The text
            // starts from the END byte, so it reads most significant first like the other forms.
            this._longAddr = ((long)this._byteAddr[(int)BluetoothRadio.BYTE_ARRAY_INDEX.END]) << 40;

            for (int index = (int)BluetoothRadio.BYTE_ARRAY_INDEX.START;
                    index < BluetoothRadio.BT_ADDRESS_LEN - 1; index++)
            {
                this._longAddr += ((long)this._byteAddr[BluetoothRadio.BT_ADDRESS_LEN - index - 2]) << 8 * (BluetoothRadio.BT_ADDRESS_LEN - index - 2);
                this._strAddr = this._strAddr + BT_ADDR_SEPARATOR + this._byteAddr[BluetoothRadio.BT_ADDRESS_LEN - index - 2].ToString("X2", CultureInfo.InvariantCulture);
            }
        }

        // Creates a Bluetooth Address from a string
        private void initFromString(string strAddress, char separator)
        {
            // Exactly 17 characters is six two-digit hex bytes with five separators.
            if (strAddress.Length != 17)
            {
                throw new ArgumentException((string)(Application.Current.FindResource("BT_STR_INVALID_BT_ADDRESS_EXCEPTION")));
            }

            string[] bytes = strAddress.Split(separator);

            // The split must yield exactly BT_ADDRESS_LEN parts; a wrong separator leaves one part
            // and is rejected here.
            if (bytes.Length != BluetoothRadio.BT_ADDRESS_LEN)
            {
                throw new ArgumentException((string)(Application.Current.FindResource("BT_STR_INVALID_BT_ADDRESS_EXCEPTION")));
            }

            this._byteAddr = new byte[BluetoothRadio.BT_ADDRESS_LEN];

            for (int i = (int)BluetoothRadio.BYTE_ARRAY_INDEX.START;
                    i < BluetoothRadio.BT_ADDRESS_LEN; i++)
            {
                // byte.Parse throws FormatException on non-hex text and OverflowException on
                // values above FF.
                this._byteAddr[i] = byte.Parse(bytes[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                // Byte i lands at bit 8*(LEN-i-1), so the first text byte is the most significant;
                // "00:00:00:00:01:02" gives 0x0102.
                this._longAddr += ((long)this._byteAddr[i]) << 8 * (BluetoothRadio.BT_ADDRESS_LEN - i - 1);
            }

            // The input text is kept as given, so its case and separator are preserved in
            // ToString.
            this._strAddr = strAddress;
        }
    }
}
