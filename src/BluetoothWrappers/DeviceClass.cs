using System;

namespace BluetoothWrappers
{
    /// <summary>
    /// Bluetooth class of device: minor class in bits 2-7, major class in bits 8-12, service
    /// classes above. Each minor value holds its major class bits as well.
    /// </summary>
    [Flags]
    public enum DeviceClass
    {
        Computer = 0x0100,
        LaptopComputer = 0x010C,
        PdaComputer = 0x0114,

        Phone = 0x0200,
        SmartPhone = 0x020C,

        AccessPointAvailable = 0x0300,

        AudioVideoUnclassified = 0x0400,
        AudioVideoHeadset = 0x0404,
        AudioVideoHandsFree = 0x0408,
        AudioVideoMicrophone = 0x0410,
        AudioVideoHeadphones = 0x0418,
        AudioVideoVideoCamera = 0x0434,
        AudioVideoVideoConferencing = 0x0440,

        Peripheral = 0x0500,
        PeripheralJoystick = 0x0504,
        PeripheralKeyboard = 0x0540,
        PeripheralPointingDevice = 0x0580,

        Imaging = 0x0600,
        ImagingDisplay = 0x0610,
        ImagingCamera = 0x0620,
        ImagingScanner = 0x0640,
        ImagingPrinter = 0x0680,

        /// <summary>
        /// The whole major class field.
        /// </summary>
        Uncategorized = 0x1F00,

        /// <summary>
        /// Major and minor class bits.
        /// </summary>
        MaskDeviceClass = 0x1FFC
    }
}
