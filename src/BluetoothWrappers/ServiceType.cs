/*
 * Declares the ServiceType values FTP, Audio and Misc, numbered zero to two.
 */
using System;

using BTMDevMonSrv;
using BTMAudioSrv;

using BTMShell;


namespace BluetoothWrappers
{
#region Enum Services
public enum ServiceType
{
/// <summary>
/// Zero, so an unassigned or default(ServiceType) value reads as FTP.
/// </summary>
FTP,
Audio,
Misc
}
#endregion
}
