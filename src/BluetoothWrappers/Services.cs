/*
 * Models a service found on a remote Bluetooth device as a bindable object whose display texts
 * come from the WPF application resources and whose State drives change notifications for State
 * and StateHintText. The base class keeps no connection logic: its connect and disconnect hooks do
 * nothing and it never reports a connection. BluetoothAudioService attaches each instance to the
 * shared audio binder, calls it to connect or disconnect, and moves State as the binder's
 * connected and disconnected events arrive. BluetoothA2DPService chooses the source or sink role
 * from its guid and turns the binder's connection-failed event into the Error state.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using BTMAudioSrv;

namespace BluetoothWrappers
{
    /// <summary>
    /// Generic class for all services located on remote device
    /// </summary>
    internal class BluetoothGenericService : INotifyPropertyChanged, ICloneable
    {

        /// <summary>
        /// Backing delegate for PropertyChanged. The add and remove accessors are marked
        /// Synchronized, so subscriptions on one instance are serialized on that instance's lock.
        /// </summary>
        private PropertyChangedEventHandler mPropertyChanged;

        /// <summary>
        /// Identity of the service: GetHashCode uses it alone, and Equals uses it together with
        /// _port.
        /// </summary>
        protected Guid _serviceGuid;

        /// <summary>
        /// Second half of the equality key. It is left out of the hash, which keeps the hash stable
        /// when Port is set later; equal objects still share a guid and so share a hash.
        /// </summary>
        protected uint _port;
        protected string _linkText;
        protected string _description;
        protected string _group;
        protected ServiceState _state;

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="guid">Guid of this service</param>
        public BluetoothGenericService(Guid guid)
        {
            // The defaults describe an unsupported service: the link text is the guid string and
            // the texts come from the unsupported-service resources. Subclasses overwrite these
            // fields. FindResource needs Application.Current and throws if a key is missing.
            _state = ServiceState.Idle;
            _serviceGuid = guid;
            _linkText = guid.ToString();
            _description = (String)Application.Current.FindResource("BT_STR_UNSUPPORTED_SERVICE");
            _group = (String)Application.Current.FindResource("BT_STR_SERVICE_GROUP_UNSUPPORTED");
        }


        /// <summary>
        /// initiate connection procedure
        /// </summary>
        /// <param name="btAddress">remote device to connect to</param>
        public virtual void connect(BluetoothAddress btAddress)
        {
        }

        /// <summary>
        /// The base disconnect, cancelConnect, onConnected, onDisconnected and updateServiceState
        /// do nothing. BluetoothAudioService overrides all five, and connect is overridden only in
        /// BluetoothA2DPService.
        /// </summary>
        public virtual void disconnect(BluetoothAddress btAddress)
        {
        }

        public virtual void cancelConnect(BluetoothAddress btAddress)
        {
        }

        public virtual void onConnected(BluetoothAddress btAddress)
        {
        }

        public virtual void onDisconnected(BluetoothAddress btAddress)
        {
        }

        public virtual void updateServiceState()
        {
        }

        /// <summary>
        /// A plain service never counts as connected to any address.
        /// </summary>
        public virtual Boolean isConnectedTo(BluetoothAddress toAddr)
        {
            return false;
        }

        public override int GetHashCode()
        {
            return _serviceGuid.GetHashCode();
        }

        /// <summary>
        /// Two services are equal when guid and port both match, whatever their runtime types, so
        /// an A2DP service equals a generic one with the same guid and port. The same guid with
        /// ports 1 and 2 gives unequal objects.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj is BluetoothGenericService)
            {
                BluetoothGenericService s = (BluetoothGenericService)obj;
                return (s._serviceGuid.Equals(this._serviceGuid) && s._port.Equals(this._port));
            }
            else
            {
                // Here obj is not a service at all, so the reference comparison in object.Equals
                // returns false, and it also returns false for null.
                return base.Equals(obj);
            }
        }

        public String LinkText
        {
            get
            { return _linkText; }
        }

        public String DescText
        {
            get
            { return _description; }
        }

        public String Group
        {
            get
            { return _group; }
        }

        public Guid ServiceGuid
        {
            get
            { return _serviceGuid; }
        }

        /// <summary>
        /// current state of service
        /// </summary>
        /// <returns> State value</returns>
        public ServiceState State
        {
            get
            { return _state; }
            // Assigning the current value returns early, so no notification fires. A real change
            // raises State and also StateHintText, because the hint is derived from _state.
            set
            {
                if (_state == value)
                {
                    return;
                }
                _state = value;
                NotifyPropertyChanged("State");
                NotifyPropertyChanged("StateHintText");
            }
        }

        public virtual String StateHintText
        {
            get
            {
                // Every state except Busy maps to a resource string. Busy shows the audio binder's
                // current hint text, even for a non-audio service, and a value outside the enum
                // falls to the generic error text.
                switch (_state)
                {
                    case ServiceState.Idle:
                        {
                            return (String)Application.Current.FindResource("BT_STR_SERVICE_IDLE");
                        }
                    case ServiceState.InUse:
                        {
                            return (String)Application.Current.FindResource("BT_STR_SERVICE_CONNECTED");
                        }
                    case ServiceState.Busy:
                        {
                            return BluetoothAudioServiceBinder.getInstance().CurrentServiceHintText;
                        }
                    case ServiceState.Error:
                        {
                            return (String)Application.Current.FindResource("STR_SERVICE_ERROR_STATE");
                        }
                    case ServiceState.Starting:
                        {
                            return (String)Application.Current.FindResource("STR_SERVICE_WAIT");
                        }
                    case ServiceState.Stopping:
                        {
                            return (String)Application.Current.FindResource("BT_STR_SERVICE_DISCONNECTING");
                        }
                    case ServiceState.Disabled:
                        {
                            return (String)Application.Current.FindResource("BT_STR_SERVICE_DISABLED");
                        }
                    default:
                        {
                            return (String)Application.Current.FindResource("BT_STR_SERVICE_ERROR");
                        }
                }
            }
        }

        /// <summary>
        /// Not virtual, and the address is ignored. Any failure report puts the service into Error;
        /// BluetoothA2DPService subscribes this handler to the binder's failure event.
        /// </summary>
        public void onConnectionFailed(BluetoothAddress btAddress)
        {
            State = ServiceState.Error;
        }

        /// <summary>
        /// The setter raises no notification. Because Port is part of Equals, changing it changes
        /// which services compare equal.
        /// </summary>
        public uint Port
        {
            get
            { return _port; }
            set
            { _port = value; }
        }

        public UInt32 PSM
        {
            get;
            set;
        }

        /// <summary>
        /// Always false here. BluetoothA2DPService hides this property with new rather than
        /// overriding it, so the value depends on the static type of the reference used to read it.
        /// </summary>
        public bool IsCancelable
        {
            get
            {
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                mPropertyChanged += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                mPropertyChanged -= value;
            }
        }

        /// <summary>
        /// Raises the event on the current subscribers with the given property name. It does
        /// nothing when no one has subscribed.
        /// </summary>
        protected void NotifyPropertyChanged(String propName)
        {
            if (mPropertyChanged != null)
                mPropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// A shallow copy. The clone starts with the same PropertyChanged subscribers and, for
        /// audio services, the same binder, but the binder's events stay bound to the original
        /// instance, so the clone's onConnected and onDisconnected are not called by them.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

    }


    /// <summary>
    /// Maps audio connection events from the shared binder onto State. Transitions go Idle to
    /// Starting on a connect request, Starting or Idle to InUse when connected, InUse or Busy to
    /// Stopping on disconnect, and Stopping to Idle when the binder reports the disconnect.
    /// </summary>
    internal abstract class BluetoothAudioService : BluetoothGenericService
    {

        /// <summary>
        /// The process-wide binder returned by getInstance; every audio service instance talks to
        /// the same object.
        /// </summary>
        protected BluetoothAudioServiceBinder _audioServiceBinder;

        public BluetoothAudioService(Guid guid)
            : base(guid)
        {
            // Subscribing here means every audio service instance reacts to every A2DP connect and
            // disconnect the binder reports, whichever service started it.
            _audioServiceBinder = BluetoothAudioServiceBinder.getInstance();
            _audioServiceBinder.A2DPConnected += onConnected;
            _audioServiceBinder.A2DPDisconnected += onDisconnected;
            // The initial state is taken from the binder, so a service created while audio is
            // already connected starts as the binder reports. The field is written directly,
            // without notifications.
            _state = _audioServiceBinder.getA2DPServiceState();
        }

        protected void internalConnect(BluetoothAddress addr, Boolean isSink)
        {
            // Connects only from Idle, in the one role asked for. On success the state waits in
            // Starting for A2DPConnected; otherwise it stays Idle.
            if (_audioServiceBinder != null && State == ServiceState.Idle)
            {
                // With isSink true the request goes to connectToA2DPSink; otherwise it goes to
                // connectToA2DPSource.
                if (isSink ? _audioServiceBinder.connectToA2DPSink(addr) : _audioServiceBinder.connectToA2DPSource(addr))
                {
                    State = ServiceState.Starting;
                    return;
                }
                State = ServiceState.Idle;
            }
        }

        /// <summary>
        /// Only Starting gets audio-specific text (connecting); every other state uses the base
        /// mapping.
        /// </summary>
        public override String StateHintText
        {
            get
            {
                if (_state == ServiceState.Starting)
                {
                    return (String)Application.Current.FindResource("BT_STR_SERVICE_CONNECTING");
                }
                else
                {
                    return base.StateHintText;
                }
            }
        }

        /// <summary>
        /// Idle is accepted as well as Starting, so a connection made outside this service still
        /// shows as InUse. Stopping means disconnect was requested while the connection was still
        /// being set up.
        /// </summary>
        public override void onConnected(BluetoothAddress btAddress)
        {
            base.onConnected(btAddress);
            if (State == ServiceState.Starting || State == ServiceState.Idle)
            {
                State = ServiceState.InUse;
            }
            else if (State == ServiceState.Stopping)
            {
                // Completes the disconnect that was deferred from Starting, then returns to Idle
                // without waiting for A2DPDisconnected.
                _audioServiceBinder.disconnectA2DP();
                State = ServiceState.Idle;
            }
        }

        public override void disconnect(BluetoothAddress btAddress)
        {
            base.disconnect(btAddress);
            // From InUse or Busy the binder is asked to disconnect. If it accepts, the service
            // waits in Stopping for onDisconnected; if it refuses, the service returns straight to
            // Idle.
            if (State == ServiceState.InUse || State == ServiceState.Busy)
            {
                if (_audioServiceBinder.disconnectA2DP())
                {
                    State = ServiceState.Stopping;
                }
                else
                {
                    State = ServiceState.Idle;
                }
            }
            else if (State == ServiceState.Starting)
            {
                // While Starting, nothing is sent to the binder yet; onConnected sees Stopping and
                // then tears the link down. Other states are left unchanged.
                State = ServiceState.Stopping;
            }
        }

        public override void onDisconnected(BluetoothAddress btAddress)
        {
            base.onDisconnected(btAddress);
            // Only a pending Stopping returns to Idle. In any other state the event leaves State
            // unchanged, and updateServiceState resyncs it from the binder.
            if (State == ServiceState.Stopping)
            {
                State = ServiceState.Idle;
            }
        }

        public override void cancelConnect(BluetoothAddress btAddress)
        {
            // Forwards the cancel request only; State changes come later through the binder's
            // events or updateServiceState.
            _audioServiceBinder.cancelConnect();
        }

        public override void updateServiceState()
        {
            State = _audioServiceBinder.getA2DPServiceState();
        }

        /// <summary>
        /// Starting and Stopping count as connected alongside InUse, but only if the binder also
        /// reports an audio link to this address; Busy does not count.
        /// </summary>
        public override Boolean isConnectedTo(BluetoothAddress toAddr)
        {
            return ((_state == ServiceState.InUse || _state == ServiceState.Starting || _state == ServiceState.Stopping)
                        && _audioServiceBinder.isAudioConnectedTo(toAddr));
        }

    }

    /// <summary>
    /// One class serves both A2DP roles, and the role is chosen from the guid given to the
    /// constructor.
    /// </summary>
    internal class BluetoothA2DPService : BluetoothAudioService
    {

        public BluetoothA2DPService(Guid guid)
            : base(guid)
        {
            // A guid that is neither the audio source nor the audio sink guid keeps the
            // unsupported texts set by the base constructor, but still joins the audio/video
            // group.
            if (_serviceGuid == Defines.BT_GUID_AUDIOSOURCE)
            {
                _linkText = (String)Application.Current.FindResource("STR_A2DPSRC_SERVICE_NAME");
                _description = (String)Application.Current.FindResource("STR_A2DPSRC_SERVICE_DESCRIPTION");
            }
            else if (_serviceGuid == Defines.BT_GUID_AUDIOSINK)
            {
                _linkText = (String)Application.Current.FindResource("STR_A2DPSNK_SERVICE_NAME");
                _description = (String)Application.Current.FindResource("STR_A2DPSNK_SERVICE_DESCRIPTION");
            }
            // Any A2DP connection failure the binder reports sets this service's State to Error
            // through onConnectionFailed.
            _audioServiceBinder.A2DPConnectionFailed += onConnectionFailed;
            _group = (String)Application.Current.FindResource("STR_AUDIOVIDEO_GROUP_HEADER");

        }

        /// <summary>
        /// The audio source guid calls internalConnect with isSink false, and the audio sink guid
        /// calls it with isSink true. Any other guid makes connect do nothing.
        /// </summary>
        public override void connect(BluetoothAddress addr)
        {
            if (_serviceGuid == Defines.BT_GUID_AUDIOSOURCE)
            {
                internalConnect(addr, false);
            }
            if (_serviceGuid == Defines.BT_GUID_AUDIOSINK)
            {
                internalConnect(addr, true);
            }
        }

        /// <summary>
        /// Beyond the base check, the binder's active profile role must match the guid: BT_PROFILE
        /// for the source guid and BT_GATEWAY for the sink guid. Any other guid is never reported
        /// as connected.
        /// </summary>
        public override Boolean isConnectedTo(BluetoothAddress toAddr)
        {
            if (_serviceGuid == Defines.BT_GUID_AUDIOSOURCE)
            {
                return base.isConnectedTo(toAddr) && _audioServiceBinder.getActiveProfileRole() == BT_MEDIA_PROFILE_ROLE.BT_PROFILE;
            }
            else if (_serviceGuid == Defines.BT_GUID_AUDIOSINK)
            {
                return base.isConnectedTo(toAddr) && _audioServiceBinder.getActiveProfileRole() == BT_MEDIA_PROFILE_ROLE.BT_GATEWAY;
            }
            else
                return false;
        }

        /// <summary>
        /// Hides the base property, so the result is true only when read through a
        /// BluetoothA2DPService reference; a BluetoothGenericService reference to the same object
        /// still returns false.
        /// </summary>
        public new Boolean IsCancelable
        {
            get
            {
                return true;
            }
        }
    }
}
