/*
 * Checks that BluetoothAddress gives a 48-bit value as colon text and bytes most significant
 * first, and as boxed bytes least significant first, as the stack hands addresses over; equality
 * and hash follow the value.
 */
using System.Linq;
using BluetoothWrappers;
using Xunit;

namespace btmsrvview.Tests
{
    public class BluetoothAddressTests
    {
        [Fact]
        public void AddressFromLongGivesTextBytesMostSignificantFirstAndObjectsLeastSignificantFirst()
        {
            BluetoothAddress address = new BluetoothAddress(0x001122334455L);

            Assert.Equal("00:11:22:33:44:55", address.ToString());
            Assert.Equal(new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 }, address.AsByteArray);
            Assert.Equal(new object[] { (byte)0x55, (byte)0x44, (byte)0x33, (byte)0x22, (byte)0x11, (byte)0x00 }, address.AsObjectArray);
        }

        [Fact]
        public void AddressHandedBackByTheStackEqualsTheOneHandedToIt()
        {
            BluetoothAddress address = new BluetoothAddress(0x001122334455L);
            // The object array is least significant first, so the byte-array constructor must read
            // bytes in that order, the reverse of AsByteArray.
            BluetoothAddress fromStack = new BluetoothAddress(address.AsObjectArray.Cast<byte>().ToArray());

            Assert.Equal(0x001122334455L, fromStack.AsLong);
            Assert.Equal("00:11:22:33:44:55", fromStack.ToString());
            Assert.True(fromStack.Equals(address));
            Assert.Equal(address.GetHashCode(), fromStack.GetHashCode());
        }

        [Fact]
        public void AddressEqualsNoOtherAddressNorOtherObject()
        {
            BluetoothAddress address = new BluetoothAddress(0x001122334455L);

            Assert.False(address.Equals(new BluetoothAddress(0x001122334456L)));
            Assert.False(address.Equals(null));
            // Text equal to ToString still does not make the two equal.
            Assert.False(address.Equals("00:11:22:33:44:55"));
        }
    }
}
