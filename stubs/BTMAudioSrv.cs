// Stand-in for the Bluetooth stack's media service (COM namespace BTMAudioSrv): not the stack
// itself. One connection is shared by every instance, as the one system service holds it; a
// connect succeeds where the device file holds the device and the service, and each change is
// reported from another thread after the call that asked for it has returned.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using BTMStack;

namespace BTMAudioSrv
{
    /// <summary>
    /// Keeps one media connection in static fields guarded by _lock and shared by every instance.
    /// connect and disconnect set CONNECTING or DISCONNECTING at once, cancel changes nothing at
    /// once, and each then calls answer, which bumps _change and queues a pool work item. After
    /// ANSWER_DELAY_MS that item drops itself if _change has moved on; otherwise it sets the final
    /// state, recomputes the A2DP or VDP profile and copies the instance list under the lock.
    /// Handlers then run on the pool thread outside the lock, each instance raising the event that
    /// matches _profile, and AVDTProfileChanged only when that profile differs.
    /// </summary>
    public enum BT_MEDIA_PROFILE
    {
        BT_MEDIA_PROFILE_NONE,
        BT_MEDIA_PROFILE_A2DP,
        BT_MEDIA_PROFILE_HF,
        BT_MEDIA_PROFILE_HS,
        BT_MEDIA_PROFILE_VDP
    }

    /// <summary>
    /// Initiate (BT_PROFILE): the remote side is the source; Accept (BT_GATEWAY): the remote side
    /// is the sink.
    /// </summary>
    public enum BT_MEDIA_PROFILE_ROLE
    {
        BT_MEDIA_PROFILE_ROLE_NONE,
        BT_MEDIA_PROFILE_ROLE_Initiate,
        BT_MEDIA_PROFILE_ROLE_Accept,
        BT_PROFILE = BT_MEDIA_PROFILE_ROLE_Initiate,
        BT_GATEWAY = BT_MEDIA_PROFILE_ROLE_Accept
    }

    public enum BT_MEDIA_PROFILE_CONNECTION_STATE
    {
        BT_MEDIA_PROFILE_CONNECTION_STATE_NONE,
        BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTING,
        BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTED,
        BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTED_STREAMING,
        BT_MEDIA_PROFILE_CONNECTION_STATE_STREAMING,
        BT_MEDIA_PROFILE_CONNECTION_STATE_DISCONNECTING,
        BT_MEDIA_PROFILE_CONNECTION_STATE_DISCONNECTED
    }

    // Named only by the binder's handlers; the stand-in never raises those events.
    public enum BT_MEDIA_SERVICE_STATE { }
    public enum BT_MEDIA_DEVICE_TYPE { }
    public enum BT_MEDIA_DEVICE_STATE { }
    public enum BT_MEDIA_CONTROL_CODE { }
    public enum BT_MEDIA_HFP_AG_PROPERTIES { }
    public enum BT_MEDIA_HFP_CALL_STATUS { }

    public delegate void IBTMediaServiceEvents_A2DPConnectionStateChangedEventHandler(Array remoteAddress, BT_MEDIA_PROFILE_ROLE role, BT_MEDIA_PROFILE_CONNECTION_STATE connectionState, BT_MEDIA_PROFILE_CONNECTION_STATE oldConnectionState);
    public delegate void IBTMediaServiceEvents_AGPConnectionStateChangedEventHandler(Array remoteAddress, BT_MEDIA_PROFILE_CONNECTION_STATE connectionState, BT_MEDIA_PROFILE_CONNECTION_STATE oldConnectionState);
    public delegate void IBTMediaServiceEvents_VDPConnectionStateChangedEventHandler(Array remoteAddress, BT_MEDIA_PROFILE_CONNECTION_STATE connectionState, BT_MEDIA_PROFILE_CONNECTION_STATE oldConnectionState);
    public delegate void IBTMediaServiceEvents_HFAGConnectionStateChangedEventHandler(Array remoteAddress, BT_MEDIA_PROFILE_CONNECTION_STATE connectionState, BT_MEDIA_PROFILE_CONNECTION_STATE oldConnectionState);
    public delegate void IBTMediaServiceEvents_AVDTProfileChangedEventHandler(BT_MEDIA_PROFILE new_profile);
    public delegate void IBTMediaServiceEvents_MediaServiceStateChangedEventHandler(BT_MEDIA_SERVICE_STATE mediaState);
    public delegate void IBTMediaServiceEvents_MediaDeviceStateChangedEventHandler(BT_MEDIA_DEVICE_TYPE devtype, BT_MEDIA_DEVICE_STATE devstate);
    public delegate void IBTMediaServiceEvents_MediaControlEventHandler(BT_MEDIA_CONTROL_CODE mCode);
    public delegate void IBTMediaServiceEvents_HFAGPropertiesRequestedEventHandler(BT_MEDIA_HFP_AG_PROPERTIES requestedProperty);
    public delegate void IBTMediaServiceEvents_HFAGDTMFRequestedEventHandler(string dtmf);
    public delegate void IBTMediaServiceEvents_HFAGCallStatusChangedEventHandler(int callId, BT_MEDIA_HFP_CALL_STATUS callStatus);

    public class CBTMediaServiceClass
    {
        /// <summary>
        /// How long the radio takes to answer a call.
        /// </summary>
        private const int ANSWER_DELAY_MS = 500;

        private static readonly Guid AUDIOSOURCE = new Guid("0000110a-0000-1000-8000-00805f9b34fb");
        private static readonly Guid AUDIOSINK = new Guid("0000110b-0000-1000-8000-00805f9b34fb");
        private static readonly Guid HANDSFREE = new Guid("0000111e-0000-1000-8000-00805f9b34fb");
        private static readonly Guid HEADSET = new Guid("00001108-0000-1000-8000-00805f9b34fb");
        internal static readonly Guid VIDEOSOURCE = new Guid("00001303-0000-1000-8000-00805f9b34fb");

        private static readonly object _lock = new object();
        private static readonly List<CBTMediaServiceClass> _instances = new List<CBTMediaServiceClass>();
        private static BT_MEDIA_PROFILE _profile;
        private static BT_MEDIA_PROFILE_ROLE _role;
        private static BT_MEDIA_PROFILE_CONNECTION_STATE _state;
        private static BT_MEDIA_PROFILE _avdtProfile;
        private static object[] _address;
        private static short _channel;
        private static int _change;

        public CBTMediaServiceClass()
        {
            lock (_lock)
            {
                _instances.Add(this);
            }
        }

        public event IBTMediaServiceEvents_A2DPConnectionStateChangedEventHandler A2DPConnectionStateChanged;
        public event IBTMediaServiceEvents_AGPConnectionStateChangedEventHandler AGPConnectionStateChanged;
        public event IBTMediaServiceEvents_VDPConnectionStateChangedEventHandler VDPConnectionStateChanged;
        public event IBTMediaServiceEvents_HFAGConnectionStateChangedEventHandler HFAGConnectionStateChanged;
        public event IBTMediaServiceEvents_AVDTProfileChangedEventHandler AVDTProfileChanged;
        public event IBTMediaServiceEvents_MediaServiceStateChangedEventHandler MediaServiceStateChanged;
        public event IBTMediaServiceEvents_MediaDeviceStateChangedEventHandler MediaDeviceStateChanged;
        public event IBTMediaServiceEvents_MediaControlEventHandler MediaControl;
        public event IBTMediaServiceEvents_HFAGPropertiesRequestedEventHandler HFAGPropertiesRequested;
        public event IBTMediaServiceEvents_HFAGDTMFRequestedEventHandler HFAGDTMFRequested;
        public event IBTMediaServiceEvents_HFAGCallStatusChangedEventHandler HFAGCallStatusChanged;

        public BT_MEDIA_PROFILE ActiveProfile
        {
            get { return _state == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_NONE ? BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_NONE : _profile; }
        }

        public BT_MEDIA_PROFILE_ROLE ActiveProfileRole
        {
            get { return ActiveProfile == BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_NONE ? BT_MEDIA_PROFILE_ROLE.BT_MEDIA_PROFILE_ROLE_NONE : _role; }
        }

        public BT_MEDIA_PROFILE CurrentAVDTProfile
        {
            get { return avdtProfile(); }
        }

        public BT_MEDIA_PROFILE_CONNECTION_STATE ProfileState
        {
            get { return _state; }
        }

        public object remoteAddress
        {
            get { return _address; }
        }

        public void ConnectSNKtoSRC(object[] address)
        {
            connect(BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_A2DP, BT_MEDIA_PROFILE_ROLE.BT_MEDIA_PROFILE_ROLE_Initiate, address, AUDIOSOURCE, 0);
        }

        public void ConnectSRCtoSNK(object[] address)
        {
            connect(BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_A2DP, BT_MEDIA_PROFILE_ROLE.BT_MEDIA_PROFILE_ROLE_Accept, address, AUDIOSINK, 0);
        }

        public void HFAGEstablishSLC(object[] address, short channel)
        {
            connect(BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HF, BT_MEDIA_PROFILE_ROLE.BT_MEDIA_PROFILE_ROLE_NONE, address, HANDSFREE, channel);
        }

        public void ConnectAGPtoHSP(object[] address, short channel)
        {
            connect(BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HS, BT_MEDIA_PROFILE_ROLE.BT_MEDIA_PROFILE_ROLE_NONE, address, HEADSET, channel);
        }

        public void Disconnect()
        {
            disconnect();
        }

        public void HFAGReleaseSLC()
        {
            disconnect();
        }

        public void VDPDisconnect(uint handle)
        {
            disconnect();
        }

        public short HFAGGetConnectedChannelNumber()
        {
            return _channel;
        }

        public short HSPGetConnectedChannelNumber()
        {
            return _channel;
        }

        public void A2DPCancelConnection()
        {
            cancel(BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_A2DP);
        }

        public void HFAGCancelConnection()
        {
            cancel(BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HF);
        }

        public void HSPCancelConnection()
        {
            cancel(BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HS);
        }

        /// <summary>
        /// CONNECTING now, then CONNECTED where the device file holds the device and the service,
        /// else NONE. A connect while another profile is active fails at once.
        /// </summary>
        internal static void connect(BT_MEDIA_PROFILE profile, BT_MEDIA_PROFILE_ROLE role, object[] address, Guid service, short channel)
        {
            lock (_lock)
            {
                if (_state != BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_NONE)
                {
                    throw new COMException("Another profile is active.");
                }
                _profile = profile;
                _role = role;
                _address = address;
                _channel = channel;
                _state = BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTING;
                bool held = StackFile.FindService(StackFile.ToLong(address), service).HasValue;
                answer(held ? BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTED
                            : BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_NONE);
            }
        }

        private static void disconnect()
        {
            lock (_lock)
            {
                if (_state == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_NONE)
                {
                    throw new COMException("Not connected.");
                }
                _state = BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_DISCONNECTING;
                answer(BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_NONE);
            }
        }

        private static void cancel(BT_MEDIA_PROFILE profile)
        {
            lock (_lock)
            {
                if (_profile == profile && _state == BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_CONNECTING)
                {
                    answer(BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_NONE);
                }
            }
        }

        /// <summary>
        /// A2DP or VDP while one of them is active.
        /// </summary>
        private static BT_MEDIA_PROFILE avdtProfile()
        {
            bool avdt = _profile == BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_A2DP || _profile == BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_VDP;
            return avdt && _state != BT_MEDIA_PROFILE_CONNECTION_STATE.BT_MEDIA_PROFILE_CONNECTION_STATE_NONE ? _profile : BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_NONE;
        }

        /// <summary>
        /// Moves the connection to the state on another thread after a delay, unless a later call
        /// has asked for another state by then, and raises the profile's event there.
        /// </summary>
        private static void answer(BT_MEDIA_PROFILE_CONNECTION_STATE state)
        {
            int change = ++_change;
            ThreadPool.QueueUserWorkItem(delegate
            {
                Thread.Sleep(ANSWER_DELAY_MS);
                BT_MEDIA_PROFILE_CONNECTION_STATE old;
                BT_MEDIA_PROFILE oldAvdtProfile;
                BT_MEDIA_PROFILE newAvdtProfile;
                CBTMediaServiceClass[] instances;
                lock (_lock)
                {
                    if (change != _change)
                    {
                        return;
                    }
                    old = _state;
                    _state = state;
                    oldAvdtProfile = _avdtProfile;
                    _avdtProfile = newAvdtProfile = avdtProfile();
                    instances = _instances.ToArray();
                }
                foreach (CBTMediaServiceClass instance in instances)
                {
                    instance.raise(state, old);
                    if (newAvdtProfile != oldAvdtProfile)
                    {
                        instance.AVDTProfileChanged?.Invoke(newAvdtProfile);
                    }
                }
            });
        }

        private void raise(BT_MEDIA_PROFILE_CONNECTION_STATE state, BT_MEDIA_PROFILE_CONNECTION_STATE old)
        {
            switch (_profile)
            {
                case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_A2DP:
                    A2DPConnectionStateChanged?.Invoke(_address, _role, state, old);
                    break;
                case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HF:
                    HFAGConnectionStateChanged?.Invoke(_address, state, old);
                    break;
                case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_HS:
                    AGPConnectionStateChanged?.Invoke(_address, state, old);
                    break;
                case BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_VDP:
                    VDPConnectionStateChanged?.Invoke(_address, state, old);
                    break;
            }
        }
    }
}
