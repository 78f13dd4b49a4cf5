using System;
using System.Runtime.InteropServices;
using System.Windows;
using BTMAudioSrv;
using BTMShell;
using Microsoft.Win32;

namespace BluetoothWrappers
{
    /// <summary>
    /// Class binds BTMSrvView to Bluetooth Audio Service which is used to control A2DP, VDP, HF and HS/ Headset profiles.
    /// </summary>
    class BluetoothAudioServiceBinder
    {
        #region Initialization region

        // Creating Bluetooth audio service
        private static readonly CBTMediaServiceClass _service = new CBTMediaServiceClass();
        // Creating Bluetooth run dll helper
        private static readonly CBTRunDllHelperClass _runDllHelper = new CBTRunDllHelperClass();
        /// <summary>
        /// Bluetooth audio service binder instance
        /// </summary>
        private static BluetoothAudioServiceBinder _instance;
        /// <summary>
        /// Audio service handle
        /// </summary>
        private IntPtr _audioSrvHandle;
        /// <summary>
        /// Currently connected remote device
        /// </summary>
        private RemoteDevice _remoteDevice;
        #endregion

        #region Event definitions
        /// <summary>
        /// Defines handler for connected event
        /// </summary>
        /// <param name="btAddress">Remote device address</param>
        public delegate void ConnectedEventHandler(BluetoothAddress btAddress);

        /// <summary>
        /// Defines handler for disconnected event
        /// </summary>
        /// <param name="btAddress">Remote device address</param>
        public delegate void DisconnectedEventHandler(BluetoothAddress btAddress);

        /// <summary>
        /// Defines handler for connection failed event
        /// </summary>
        /// <param name="btAddress">Remote device address</param>
        public delegate void ConnectionFailEventHandler(BluetoothAddress btAddress);

        /// <summary>
        /// These are private backing events. The public add and remove accessors below forward to
        /// them, so only this class can raise them.
        /// </summary>
        private event ConnectedEventHandler A2DPConnectedEvent;
        private event DisconnectedEventHandler A2DPDisconnectedEvent;
        private event ConnectionFailEventHandler A2DPConnectionFailedEvent;

        private event ConnectedEventHandler HFConnectedEvent;
        private event DisconnectedEventHandler HFDisconnectedEvent;
        private event ConnectionFailEventHandler HFConnectionFailedEvent;

        private event ConnectedEventHandler HeadSetConnectedEvent;
        private event DisconnectedEventHandler HeadSetDisconnectedEvent;
        private event ConnectionFailEventHandler HeadSetConnectionFailedEvent;

        private event ConnectedEventHandler VDPConnectedEvent;
        private event DisconnectedEventHandler VDPDisconnectedEvent;
        private event ConnectionFailEventHandler VDPConnectionFailedEvent;

        /// <summary>
        /// A2DP device connected event
        /// </summary>
        public event ConnectedEventHandler A2DPConnected
        {
            add { A2DPConnectedEvent += value; }
            remove { A2DPConnectedEvent -= value; }
        }

        /// <summary>
        /// A2DP device disconnected event
        /// </summary>
        public event DisconnectedEventHandler A2DPDisconnected
        {
            add { A2DPDisconnectedEvent += value; }
            remove { A2DPDisconnectedEvent -= value; }
        }

        /// <summary>
        /// A2DP device connection failed event
        /// </summary>
        public event ConnectionFailEventHandler A2DPConnectionFailed
        {
            add { A2DPConnectionFailedEvent += value; }
            remove { A2DPConnectionFailedEvent -= value; }
        }

        /// <summary>
        /// HF device connected event
        /// </summary>
        public event ConnectedEventHandler HFConnected
        {
            add { HFConnectedEvent += value; }
            remove { HFConnectedEvent -= value; }
        }

        /// <summary>
        /// HF device disconnected event
        /// </summary>
        public event DisconnectedEventHandler HFDisconnected
        {
            add { HFDisconnectedEvent += value; }
            remove { HFDisconnectedEvent -= value; }
        }

        /// <summary>
        /// HF device connection failed event
        /// </summary>
        public event ConnectionFailEventHandler HFConnectionFailed
        {
            add { HFConnectionFailedEvent += value; }
            remove { HFConnectionFailedEvent -= value; }
        }

        /// <summary>
        /// HS device connected event
        /// </summary>
        public event ConnectedEventHandler HeadSetConnected
        {
            add { HeadSetConnectedEvent += value; }
            remove { HeadSetConnectedEvent -= value; }
        }

        /// <summary>
        /// HS device disconnected event
        /// </summary>
        public event DisconnectedEventHandler HeadSetDisconnected
        {
            add { HeadSetDisconnectedEvent += value; }
            remove { HeadSetDisconnectedEvent -= value; }
        }

        /// <summary>
        /// HS device connection failed event
        /// </summary>
        public event ConnectionFailEventHandler HeadSetConnectionFailed
        {
            add { HeadSetConnectionFailedEvent += value; }
            remove { HeadSetConnectionFailedEvent -= value; }
        }

        /// <summary>
        /// VDP device connected event
        /// </summary>
        public event ConnectedEventHandler VDPConnected
        {
            add { VDPConnectedEvent += value; }
            remove { VDPConnectedEvent -= value; }
        }

        /// <summary>
        /// VDP device disconnected event
        /// </summary>
        public event DisconnectedEventHandler VDPDisconnected
        {
            add { VDPDisconnectedEvent += value; }
            remove { VDPDisconnectedEvent -= value; }
        }

        /// <summary>
        /// VDP device connection failed event
        /// </summary>
        public event ConnectionFailEventHandler VDPConnectionFailed
        {
            add { VDPConnectionFailedEvent += value; }
            remove { VDPConnectionFailedEvent -= value; }
        }

        private event IBTMediaServiceEvents_AVDTProfileChangedEventHandler AVDTProfileChangedEvent;

        /// <summary>
        /// AVDT profile changed event
        /// </summary>
        public event IBTMediaServiceEvents_AVDTProfileChangedEventHandler AVDTProfileChanged
        {
            add { AVDTProfileChangedEvent += value; }
            remove { AVDTProfileChangedEvent -= value; }
        }
        #endregion

        /// <summary>
        /// Registers the handlers on the media service's events
        /// </summary>
        private BluetoothAudioServiceBinder()
        {
            _service.A2DPConnectionStateChanged += new IBTMediaServiceEvents_A2DPConnectionStateChangedEventHandler(service_A2DPConnectionStateChanged);
            _service.AGPConnectionStateChanged += new IBTMediaServiceEvents_AGPConnectionStateChangedEventHandler(service_AGPConnectionStateChanged);
            _service.MediaServiceStateChanged += new IBTMediaServiceEvents_MediaServiceStateChangedEventHandler(service_MediaServiceStateChanged);
            _service.MediaDeviceStateChanged += new IBTMediaServiceEvents_MediaDeviceStateChangedEventHandler(service_MediaDeviceStateChanged);
            _service.MediaControl += new IBTMediaServiceEvents_MediaControlEventHandler(service_MediaControl);
            _service.HFAGPropertiesRequested += new IBTMediaServiceEvents_HFAGPropertiesRequestedEventHandler(service_HFAGPropertiesRequested);
            _service.HFAGDTMFRequested += new IBTMediaServiceEvents_HFAGDTMFRequestedEventHandler(service_HFAGDTMFRequested);
            _service.VDPConnectionStateChanged += new IBTMediaServiceEvents_VDPConnectionStateChangedEventHandler(service_VDPConnectionStateChanged);
            _service.HFAGConnectionStateChanged += new IBTMediaServiceEvents_HFAGConnectionStateChangedEventHandler(service_HFAGConnectionStateChanged);
            _service.AVDTProfileChanged += new IBTMediaServiceEvents_AVDTProfileChangedEventHandler(service_AVDTProfileChanged);
            _service.HFAGCallStatusChanged += new IBTMediaServiceEvents_HFAGCallStatusChangedEventHandler(service_HFAGCallStatusChanged);
        }

        /// <summary>
        /// Gets instance of bluetooth audio service binder
        /// </summary>
        /// <returns>Instance of bluetooth audio service binder</returns>
        public static BluetoothAudioServiceBinder getInstance()
        {
            // Lazy singleton. A COMException from the constructor is swallowed, so this returns
            // null when the audio service cannot be created, and every later call retries
            // creation. Callers must check for null.
            if (_instance == null)
            {
                try
                {
                    _instance = new BluetoothAudioServiceBinder();
                }
                catch (COMException ce)
                {
                }

            }
            return _instance;
        }

        /// <summary>
        /// Gets remote device address
        /// </summary>
        public BluetoothAddress ActiveRemoteDeviceAddress
        {
            // Throws NullReferenceException until getAudioServiceState has stored a device,
            // because _remoteDevice is only assigned in that method's connected and busy branches.
            get { return _remoteDevice.RemoteDeviceAddress; }
        }

        /// <summary>
        /// Gets GUID of active service
        /// </summary>
        public Guid ActiveServiceGuid
        {
            get
            {
                // Maps the active profile and role to a service GUID. Initiate maps to the source
                // GUID and Accept maps to the sink GUID. With no active profile this throws
                // ArgumentException, so check IsActiveService first.
                switch (_service.ActiveProfile)
                {
                    case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_A2DP: // A2DP
                        switch (_service.ActiveProfileRole)
                        {
                            case BT_MEDIA_PROFILE_ROLE.BT_MEDIA_PROFILE_ROLE_Initiate:
                                return Defines.BT_GUID_AUDIOSOURCE;
                            case BT_MEDIA_PROFILE_ROLE.BT_MEDIA_PROFILE_ROLE_Accept:
                                return Defines.BT_GUID_AUDIOSINK;
                            default:
                                throw new ArgumentException("Unknown ActiveProfile", "Service View");
                        }
                    case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HF: // HF
                        return Defines.BT_GUID_HANDSFREE;
                    case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HS: // Headset
                        return Defines.BT_GUID_HEADSET;
                    case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_VDP:
                        switch (_service.ActiveProfileRole)
                        {
                            case BT_MEDIA_PROFILE_ROLE.BT_MEDIA_PROFILE_ROLE_Initiate:
                                return Defines.BT_GUID_VIDEOSOURCE;
                            case BT_MEDIA_PROFILE_ROLE.BT_MEDIA_PROFILE_ROLE_Accept:
                                return Defines.BT_GUID_VIDEOSINK;
                            default:
                                throw new ArgumentException("Unknown ActiveProfile", "Service View");
                        }
                    default:
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Gets current text used for hint in small device page
        /// </summary>
        public string CurrentServiceHintText
        {
            get
            {
                // VDP and any other profile fall through to the generic "other" text. This reads
                // _remoteDevice.Name, so the same precondition as ActiveRemoteDeviceAddress
                // applies.
                switch (_service.ActiveProfile)
                {
                    case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_A2DP: // A2DP
                        return string.Format((string) Application.Current.FindResource("BT_STR_SERVICE_CONNECTED_TO_A2DP"),
                                             _remoteDevice.Name);
                    case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HF: // HF
                        return string.Format((string) Application.Current.FindResource("BT_STR_SERVICE_CONNECTED_TO_HF"),
                                             _remoteDevice.Name);
                    case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HS: // Headset
                        return
                            string.Format((string) Application.Current.FindResource("BT_STR_SERVICE_CONNECTED_TO_HS"),
                                          _remoteDevice.Name);
                    default:
                        return string.Format((string) Application.Current.FindResource("BT_STR_SERVICE_CONNECTED_TO_OTHER"),
                                             _remoteDevice.Name);
                }
            }
        }

        /// <summary>
        /// Checks if connection with remote device is established
        /// </summary>
        public bool IsActiveService
        {
            get
            {
                // Any profile other than NONE counts as active, including one that is still
                // connecting or disconnecting.
                if (_service.ActiveProfile == BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_NONE)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Determines whether or not any profile is connected
        /// </summary>
        /// <returns>AVDT profile state</returns>
        public BT_MEDIA_PROFILE getCurrentAVDTProfile()
        {
            return _service.CurrentAVDTProfile;
        }

        /// <summary>
        /// Connects to A2DP device
        /// </summary>
        /// <param name="addr">Remote device address</param>
        public bool connectToA2DPSource(BluetoothAddress addr)
        {
            if (_service != null)
            {
                try
                {
                    // Any COM failure here means the connection attempt failed. The GUI refresh
                    // runs only on success, so a failed attempt leaves the displayed state
                    // unchanged until a state-change event arrives.
                    _service.ConnectSNKtoSRC(addr.AsObjectArray);
                    // Update GUI
                    BluetoothServiceFactory.updateServicesState();
                    return true;
                }
                catch (COMException comException)
                {
                    // NOTE:
                    // This exception is always thrown in case of failed connection attempt (no matter what the reason is).
                    // I don't know why is it happening, but because there is no other way to determine connection fail reason,
                    // we should handle this exception as connection fail in any case.
                    // App may specify the connection fail reason.

                    return false;
                }
                catch (InvalidComObjectException comObj)
                {

                    return false;
                }
                catch (InvalidCastException castEx)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Connects to A2DP device
        /// </summary>
        /// <param name="addr">Remote device address</param>
        public bool connectToA2DPSink(BluetoothAddress addr)
        {
            if (_service != null)
            {
                try
                {
                    // Same pattern as connectToA2DPSource, but with the local side acting as
                    // source and the remote side as sink.
                    _service.ConnectSRCtoSNK(addr.AsObjectArray);
                    // Update GUI
                    BluetoothServiceFactory.updateServicesState();
                    return true;
                }
                catch (COMException comException)
                {
                    return false;
                }
                catch (InvalidComObjectException comObj)
                {

                    return false;
                }
                catch (InvalidCastException castEx)
                {

                    return false;
                }
            }
            return false;
        }


        /// <summary>
        /// Connects to HF device
        /// </summary>
        /// <param name="addr">Remote device address</param>
        public bool connectToHF(BluetoothAddress addr, uint port)
        {
            if (_service != null)
            {
                try
                {
                    // The port is narrowed to short without a check, so values above 32767 wrap to
                    // negative numbers. For example, 40000 becomes -25536.
                    _service.HFAGEstablishSLC(addr.AsObjectArray, (short)port);

                    // Update GUI
                    BluetoothServiceFactory.updateServicesState();

                    return true;
                }
                catch (COMException comException)
                {
                    return false;
                }
                catch (InvalidComObjectException comObj)
                {
                    return false;
                }
                catch (InvalidCastException castEx)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Connects to Headset device
        /// </summary>
        /// <param name="addr">Remote device address</param>
        public bool connectToHeadSet(BluetoothAddress addr, uint port)
        {
            if (_service != null)
            {
                try
                {
                    // Same narrowing as connectToHF: the uint port is cast to short before
                    // reaching the COM call.
                    _service.ConnectAGPtoHSP(addr.AsObjectArray, (short)port);

                    // Update GUI
                    BluetoothServiceFactory.updateServicesState();

                    return true;
                }
                catch (COMException comException)
                {
                    // NOTE:
                    // This exception is always thrown in case of failed connection attempt (no matter what the reason is).
                    // I don't know why is it happening, but because there is no other way to determine connection fail reason,
                    // we should handle this exception as connection fail in any case.
                    // App may specify the connection fail reason.

                    return false;
                }
                catch (InvalidComObjectException comObj)
                {
                    return false;
                }
                catch (InvalidCastException castEx)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Connects to VDP device
        /// </summary>
        /// <param name="addr">Remote device address</param>
        public bool connectToVDP(BluetoothAddress addr, uint port)
        {
            try
            {
                // VDP is started through the run-dll helper rather than the media service, and the
                // port argument is not passed on. Every exception type is caught and reported as
                // false.
                _runDllHelper.StartVDPPlayer(addr.AsObjectArray);
                BluetoothServiceFactory.updateServicesState();

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Disconnects A2DP device
        /// </summary>
        /// <returns>True if successfull, false otherwise</returns>
        public bool disconnectA2DP()
        {
            // Disconnect takes no profile argument, so it acts on whatever connection the service
            // currently holds. disconnectHeadSet uses the same call.
            return disconnectAudio();
        }

        /// <summary>
        /// Disconnects HS device
        /// </summary>
        /// <returns>True if successfull, false otherwise</returns>
        public bool disconnectHeadSet()
        {
            return disconnectAudio();
        }

        /// <summary>
        /// Disconnects HF device
        /// </summary>
        /// <returns>True if successfull, false otherwise</returns>
        public bool disconnectHF()
        {
            if (_service != null)
            {
                try
                {
                    _service.HFAGReleaseSLC();
                    // Update GUI
                    BluetoothServiceFactory.updateServicesState();
                    return true;
                }
                catch (COMException comException)
                {
                    return false;
                }
                catch (InvalidComObjectException comObj)
                {
                    return false;
                }
                catch (InvalidCastException castEx)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Disconnects VDP device
        /// </summary>
        /// <returns>True if successfull, false otherwise</returns>
        public bool disconnectVDP()
        {
            if (_service != null)
            {
                try
                {
                    // The unchecked cast reinterprets the sign bit rather than failing, so a
                    // handle of -1 becomes 0xFFFFFFFF.
                    _service.VDPDisconnect(unchecked((uint)_audioSrvHandle.ToInt32()));

                    // Update GUI
                    BluetoothServiceFactory.updateServicesState();
                    return true;
                }
                catch (COMException comException)
                {
                    return false;
                }
                catch (InvalidComObjectException comObj)
                {
                    return false;
                }
                catch (InvalidCastException castEx)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Disconnects remote device
        /// </summary>
        /// <returns>True if successfull, false otherwise</returns>
        private static bool disconnectAudio()
        {
            if (_service != null)
            {
                try
                {
                    _service.Disconnect();
                    // Update GUI
                    BluetoothServiceFactory.updateServicesState();
                    return true;
                }
                catch (COMException comException)
                {
                    return false;
                }
                catch (InvalidComObjectException comObj)
                {
                    return false;
                }
                catch (InvalidCastException castEx)
                {
                    return false;
                }
            }
            return false;
        }


        /// <summary>
        /// Gets state of A2DP service
        /// </summary>
        /// <returns>Service state</returns>
        public ServiceState getA2DPServiceState()
        {
            return getAudioServiceState(BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_A2DP);
        }

        /// <summary>
        /// Gets state of HF service
        /// </summary>
        /// <returns>Service state</returns>
        public ServiceState getHFServiceState()
        {
            return getAudioServiceState(BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HF);
        }

        /// <summary>
        /// Gets state of HS service
        /// </summary>
        /// <returns>Service state</returns>
        public ServiceState getHSServiceState()
        {
            return getAudioServiceState(BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HS);
        }

        /// <summary>
        /// Gets state of VDP service
        /// </summary>
        /// <returns>Service state</returns>
        public ServiceState getVDPServiceState()
        {
            return getAudioServiceState(BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_VDP);
        }

        /// <summary>
        /// Gets current HF connection port
        /// </summary>
        /// <returns>Port number</returns>
        public uint getHFPPort()
        {
            // The channel number is cast to uint without a check, so a negative value wraps to a
            // large number.
            return (uint)_service.HFAGGetConnectedChannelNumber();
        }

        /// <summary>
        /// Gets current HS connection port
        /// </summary>
        /// <returns>Port number</returns>
        public uint getHSPPort()
        {
            return (uint)_service.HSPGetConnectedChannelNumber();
        }

        /// <summary>
        /// Cancels connection process
        /// </summary>
        public void cancelConnect()
        {
            // Only A2DP, HF and HS have a cancel call. VDP and any other profile fall out of the
            // switch and nothing is cancelled. Errors from the cancel calls are ignored.
            switch (_service.ActiveProfile)
            {
                case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_NONE:
                    return;
                case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_A2DP:
                    try
                    {
                        _service.A2DPCancelConnection();
                    }
                    catch
                    {
                    }
                    break;
                case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HF:
                    try
                    {
                        _service.HFAGCancelConnection();
                    }
                    catch
                    {
                    }
                    break;
                case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HS:
                    try
                    {
                        _service.HSPCancelConnection();
                    }
                    catch
                    {
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets role of active media service
        /// </summary>
        /// <returns>Role</returns>
        public BT_MEDIA_PROFILE_ROLE getActiveProfileRole()
        {
            // Any COM or cast failure is reported as ROLE_NONE, which callers cannot tell apart
            // from having no role.
            if (_service != null)
            {
                try
                {
                    return _service.ActiveProfileRole;
                }
                catch (COMException comException)
                {

                }
                catch (InvalidComObjectException comObj)
                {

                }
                catch (InvalidCastException castEx)
                {

                }
            }
            return BT_MEDIA_PROFILE_ROLE.BT_MEDIA_PROFILE_ROLE_NONE;
        }

        /// <summary>
        /// Determines whether or not a connection to remote device is established.
        /// </summary>
        /// <param name="toAddr">Remote device address</param>
        /// <returns>True if connected, false otherwise</returns>
        public bool isAudioConnectedTo(BluetoothAddress toAddr)
        {
            if (_service != null)
            {
                try
                {
                    if (_service.ActiveProfile != BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_NONE)
                    {
                        // The service reports the remote address as an object array. Any active
                        // profile counts, so this is true for whichever audio profile is connected
                        // to that address.
                        if (new BluetoothAddress((object[])_service.remoteAddress).Equals(toAddr))
                            return true;
                        else
                            return false;
                    }
                    else
                        return false;
                }
                catch (COMException comException)
                {
                    return false;
                }
                catch (InvalidComObjectException comObj)
                {
                    return false;
                }
                catch (InvalidCastException castEx)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets state of chosen audio service
        /// </summary>
        /// <param name="profile">Profile to get state for</param>
        /// <returns>Service state</returns>
        private ServiceState getAudioServiceState(BT_MEDIA_PROFILE profile)
        {
            if (_service != null)
            {
                // Workaround for VDP A2DP service state retrieval
                if ((_service.CurrentAVDTProfile == BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_VDP) && (profile == BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_A2DP))
                {
                    try
                    {
                        // The key is created under HKLM when it is missing, which needs write
                        // access to that hive. Any failure here, including lack of access, yields
                        // Disabled.
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Intel\\Bluetooth\\btmsrvview") ??
                                                 Registry.LocalMachine.CreateSubKey("Software\\Intel\\Bluetooth\\btmsrvview"))
                        {
                            if (key.GetValue("{9D8D0CDA-988C-4348-899C-C371EC89AE30}") == null)
                                return ServiceState.VDPEnabled;
                            else
                                return ServiceState.Disabled;
                        }
                    }
                    catch (Exception ex) { return ServiceState.Disabled; }
                }

                // The requested profile is the active one, so its state is compared against the
                // device the application is showing.
                if (_service.ActiveProfile == profile)
                {
                    // Requires Application.Current.Properties["RemoteDeviceAddress"] to be set. If
                    // it is missing, the ToString call throws, and that exception is not caught
                    // here.
                    var sameAddress = new BluetoothAddress((object[])_service.remoteAddress).Equals(new BluetoothAddress(Application.Current.Properties["RemoteDeviceAddress"].ToString()));

                    switch (_service.ProfileState)
                    {
                        case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_DISCONNECTED:
                        case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTED:
                        case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTED_STREAMING:
                        case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_STREAMING:
                            _remoteDevice = new RemoteDevice(new BluetoothAddress((object[])_service.remoteAddress));
                            // DISCONNECTED is grouped with the connected states here. This branch
                            // caches the device and returns InUse for the shown device or Busy for
                            // any other device.
                            return !sameAddress ? ServiceState.Busy : ServiceState.InUse;
                        case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTING:
                            // A transition to a different device is reported as Disabled. Only the
                            // shown device sees Starting or Stopping.
                            return !sameAddress ? ServiceState.Disabled : ServiceState.Starting;
                        case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_DISCONNECTING:
                            return !sameAddress ? ServiceState.Disabled : ServiceState.Stopping;
                        case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_NONE:
                            return ServiceState.Idle;
                        default:
                            return ServiceState.Disabled;
                    }
                }
                else
                {
                    // A different profile is active, or none at all. With none active this profile
                    // is simply Idle.
                    if (_service.ActiveProfile == BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_NONE)
                        return ServiceState.Idle;

                    // Workaround for VDP A2DP service state retrieval
                    if (_service.ActiveProfile == BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_VDP)
                        return ServiceState.Disabled;
                    // End workaround
                }

                // Another profile holds the service. While that profile is in transition, this one
                // is Disabled; otherwise it is Busy and the other device is cached.
                switch (_service.ProfileState)
                {
                    case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTING:
                    case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_DISCONNECTING:
                        return ServiceState.Disabled;
                    case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTED:
                    case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTED_STREAMING:
                    case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_DISCONNECTED:
                    case BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_STREAMING:
                        _remoteDevice = new RemoteDevice(new BluetoothAddress((object[])_service.remoteAddress));
                        return ServiceState.Busy;
                    default:
                        _remoteDevice = new RemoteDevice(new BluetoothAddress((object[])_service.remoteAddress));
                        return ServiceState.Busy;
                }

            }
            return ServiceState.Disabled;
        }


        /// <summary>
        /// Is handling A2DP connection changing event
        /// </summary>
        /// <param name="remoteAddress">Remote device address</param>
        /// <param name="role">Profile role (Source/Sink)</param>
        /// <param name="connectionState">New connection state</param>
        /// <param name="oldConnectionState">Old connection state</param>
        private void service_A2DPConnectionStateChanged(Array remoteAddress, BT_MEDIA_PROFILE_ROLE role, BT_MEDIA_PROFILE_CONNECTION_STATE connectionState,
                                                        BT_MEDIA_PROFILE_CONNECTION_STATE oldConnectionState)
        {
            // Being forced to update due to no other notification indicating change in A2DP connection state
            {
                // The GUI refresh runs before the events are raised, so subscribers read the
                // updated state.
                BluetoothServiceFactory.updateServicesState();
            }

            if (connectionState == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTED)
            {
                if (A2DPConnectedEvent != null)
                {
                    A2DPConnectedEvent(new BluetoothAddress(remoteAddress));
                }
            }
            else if (connectionState == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_NONE) // Disconnected
            {
                // A2DP treats a drop to NONE as a failure only when it came from CONNECTING. A
                // drop from any other state raises Disconnected.
                if (oldConnectionState == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTING)
                {
                    if (A2DPConnectionFailedEvent != null)
                        A2DPConnectionFailedEvent(new BluetoothAddress(remoteAddress));
                }
                else
                {
                    if (A2DPDisconnectedEvent != null)
                    {
                        A2DPDisconnectedEvent(new BluetoothAddress(remoteAddress));
                    }
                }
            }
        }

        /// <summary>
        /// Is handling AGP connection changing event
        /// </summary>
        /// <param name="remoteAddress">Remote device address</param>
        /// <param name="connectionState">New connection state</param>
        /// <param name="oldConnectionState">Old connection state</param>
        private void service_AGPConnectionStateChanged(Array remoteAddress, BT_MEDIA_PROFILE_CONNECTION_STATE connectionState, BT_MEDIA_PROFILE_CONNECTION_STATE oldConnectionState)
        {
            // Being forced to update due to no other notification indicating change in AGP connection state
            {
                BluetoothServiceFactory.updateServicesState();
            }

            if (connectionState == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTED)
            {
                if (HeadSetConnectedEvent != null)
                    HeadSetConnectedEvent(new BluetoothAddress(remoteAddress));
            }
            else if (connectionState == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_NONE)
            {
                // Headset uses the opposite test to A2DP. A drop to NONE counts as a disconnect
                // only when it came from DISCONNECTING; every other drop is reported as a
                // connection failure.
                if (oldConnectionState != BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_DISCONNECTING)
                {
                    if (HeadSetConnectionFailedEvent != null)
                        HeadSetConnectionFailedEvent(new BluetoothAddress(remoteAddress));
                }
                else
                {
                    if (HeadSetDisconnectedEvent != null)
                        HeadSetDisconnectedEvent(new BluetoothAddress(remoteAddress));
                }
            }
        }

        /// <summary>
        /// Is handling media service state changing event
        /// </summary>
        /// <param name="mediaState"></param>
        private void service_MediaServiceStateChanged(BT_MEDIA_SERVICE_STATE mediaState)
        {
        }

        /// <summary>
        /// Is handling media device state changing event
        /// </summary>
        /// <param name="devtype">Type of device</param>
        /// <param name="devstate">Device state</param>
        private void service_MediaDeviceStateChanged(BT_MEDIA_DEVICE_TYPE devtype, BT_MEDIA_DEVICE_STATE devstate)
        {
        }

        /// <summary>
        /// Is handling media control event
        /// </summary>
        /// <param name="mCode">Media control code</param>
        private void service_MediaControl(BT_MEDIA_CONTROL_CODE mCode)
        {
        }

        /// <summary>
        /// Is handling HFAGP properties requested event
        /// </summary>
        /// <param name="requestedProperty">Property being requested</param>
        private void service_HFAGPropertiesRequested(BT_MEDIA_HFP_AG_PROPERTIES requestedProperty)
        {
        }

        /// <summary>
        /// Is handling HFAGP DTMF requested event
        /// </summary>
        /// <param name="dtmf">DTMF string</param>
        private void service_HFAGDTMFRequested(string dtmf)
        {
        }

        /// <summary>
        /// Is handling VDP connection changing event
        /// </summary>
        /// <param name="remoteAddress">Remote device address</param>
        /// <param name="connectionState">New connection state</param>
        /// <param name="oldConnectionState">Old connection state</param>
        private void service_VDPConnectionStateChanged(Array remoteAddress, BT_MEDIA_PROFILE_CONNECTION_STATE connectionState, BT_MEDIA_PROFILE_CONNECTION_STATE oldConnectionState)
        {
            // This handler refreshes the GUI unconditionally, like A2DP. Its fail and disconnect
            // rule also matches A2DP: only a drop from CONNECTING is a failure.
            BluetoothAddress addr = new BluetoothAddress(remoteAddress);
            // Update GUI
            BluetoothServiceFactory.updateServicesState();
            if (connectionState == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTED)
            {
                if (VDPConnectedEvent != null)
                {
                    VDPConnectedEvent(addr);
                }
            }
            else if (connectionState == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_NONE) // Disconnected
            {
                if (oldConnectionState == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTING)
                {
                    if (VDPConnectionFailedEvent != null)
                        VDPConnectionFailedEvent(new BluetoothAddress(remoteAddress));
                }
                else
                {
                    if (VDPDisconnectedEvent != null)
                    {
                        VDPDisconnectedEvent(new BluetoothAddress(remoteAddress));
                    }
                }
            }
        }

        /// <summary>
        /// Is handling HFAG connection changing event
        /// </summary>
        /// <param name="remoteAddress">Remote device address</param>
        /// <param name="connectionState">New connection state</param>
        /// <param name="oldConnectionState">Old connection state</param>
        private void service_HFAGConnectionStateChanged(Array remoteAddress, BT_MEDIA_PROFILE_CONNECTION_STATE connectionState, BT_MEDIA_PROFILE_CONNECTION_STATE oldConnectionState)
        {
            // Special case handling as a Workaround for HF service state retrieval
            if (connectionState != BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTED || oldConnectionState != BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_STREAMING)
            {
                // Update GUI
                BluetoothServiceFactory.updateServicesState();
            }

            // Connected is raised only for CONNECTING to CONNECTED. A return from STREAMING to
            // CONNECTED skips both the GUI refresh above and this event, so an active call ending
            // does not look like a new connection.
            if (connectionState == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTED && oldConnectionState == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTING)
            {
                if (HFConnectedEvent != null)
                    HFConnectedEvent(new BluetoothAddress(remoteAddress));
            }
            else if (connectionState == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_NONE)
            {
                // Same rule as Headset: only a drop from DISCONNECTING is a disconnect, and every
                // other drop to NONE is a failure.
                if (oldConnectionState != BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_DISCONNECTING)
                {
                    if (HFConnectionFailedEvent != null)
                        HFConnectionFailedEvent(new BluetoothAddress(remoteAddress));
                }
                else
                {
                    if (HFDisconnectedEvent != null)
                        HFDisconnectedEvent(new BluetoothAddress(remoteAddress));
                }
            }
        }

        /// <summary>
        /// Is handling AVDT profile changed event
        /// </summary>
        /// <param name="new_profile">New active profile</param>
        private void service_AVDTProfileChanged(BT_MEDIA_PROFILE new_profile)
        {
            // Subscribers are notified before the GUI refresh, the reverse of the connection-state
            // handlers.
            if (AVDTProfileChangedEvent != null)
            {
                AVDTProfileChangedEvent(new_profile);
            }
            // Update GUI
            BluetoothServiceFactory.updateServicesState();
        }

        /// <summary>
        /// Is handling HFAG call status changed event
        /// </summary>
        /// <param name="callId">Call id</param>
        /// <param name="callStatus">New call status</param>
        private void service_HFAGCallStatusChanged(int callId, BT_MEDIA_HFP_CALL_STATUS callStatus)
        {
        }
    }
}
