using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using BluetoothWrappers;
using Xunit;

namespace btmsrvview.Tests
{
    public class LocalDeviceTests
    {
        [Fact]
        public void RadioRemovalIsSeenOnDeviceRemovalOnly()
        {
            string deviceFile = Path.GetTempFileName();
            File.WriteAllLines(deviceFile, new[] { "radio 0x1C010C Local PC" });
            Environment.SetEnvironmentVariable("BTMSTACK_DEVICE_FILE", deviceFile);

            LocalDevice localDevice = LocalDevice.getLocalDevice();
            localDevice.refreshDeviceInfo();
            List<string> changed = new List<string>();
            // Subscribed after the first refresh, so only changes caused by the device-change
            // calls below are recorded.
            localDevice.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            Assert.True(localDevice.Available);
            Assert.Equal("Local PC", localDevice.Name);
            Assert.Equal(DeviceClass.LaptopComputer, localDevice.DeviceClass & DeviceClass.MaskDeviceClass);

            // With the radio line gone, LocalDevice keeps its stored values until a device-change
            // code makes it refresh: the first code must not, the second must.
            File.WriteAllText(deviceFile, "");
            localDevice.handleDeviceChangeState((IntPtr)0x0007, IntPtr.Zero);
            Assert.Empty(changed);
            Assert.True(localDevice.Available);

            localDevice.handleDeviceChangeState((IntPtr)0x8004, IntPtr.Zero);
            Assert.Contains("Available", changed);
            Assert.Contains("Name", changed);
            Assert.False(localDevice.Available);
            File.Delete(deviceFile);
        }

        [Fact]
        public void RadioThatComesUpLateIsStoredThoughAHandlerThrows()
        {
            string deviceFile = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("BTMSTACK_DEVICE_FILE", deviceFile);
            LocalDevice localDevice = LocalDevice.getLocalDevice();
            localDevice.refreshDeviceInfo();
            // GetTempFileName leaves an empty file, so no radio yet.
            Assert.False(localDevice.Available);

            File.WriteAllLines(deviceFile, new[] { "radio 0x1C010C Local PC" });
            PropertyChangedEventHandler throwOnName = (sender, e) =>
            {
                if (e.PropertyName == "Name")
                {
                    throw new InvalidOperationException("not the UI thread");
                }
            };
            localDevice.PropertyChanged += throwOnName;
            // The Name handler's exception reaches the caller, yet the asserts below need the new
            // values stored, so LocalDevice must store them before raising events.
            Assert.Throws<InvalidOperationException>(() => localDevice.refreshDeviceInfo());
            localDevice.PropertyChanged -= throwOnName;

            Assert.True(localDevice.Available);
            Assert.Equal("Local PC", localDevice.Name);
            File.Delete(deviceFile);
        }

        [Fact]
        public void DeviceClassMasksGiveMajorAndMinorClass()
        {
            DeviceClass reported = (DeviceClass)0x5A020C;

            Assert.Equal(DeviceClass.SmartPhone, reported & DeviceClass.MaskDeviceClass);
            // Uncategorized acts as the mask that keeps the major class only, so headphones or
            // printer reduce to their major class's value.
            Assert.Equal(DeviceClass.Phone, reported & DeviceClass.Uncategorized);
            Assert.Equal(DeviceClass.AudioVideoUnclassified, DeviceClass.AudioVideoHeadphones & DeviceClass.Uncategorized);
            Assert.Equal(DeviceClass.Imaging, DeviceClass.ImagingPrinter & DeviceClass.Uncategorized);
        }
    }
}
