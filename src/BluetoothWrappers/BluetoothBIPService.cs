/*
 * Defines a generic service tied to the imaging responder GUID, with no behavior of its own.
 */
namespace BluetoothWrappers
{
    internal class BluetoothBIPService : BluetoothGenericService
    {
        public BluetoothBIPService() :  base(Defines.BT_GUID_IMAGINGRESPONDER)
        {        
        }
    }
}
