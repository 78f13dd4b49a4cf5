using System;
using System.Windows;
using System.Runtime.InteropServices;


namespace BluetoothWrappers
{
    internal class BluetoothVDPService : BluetoothAudioService
    {

        public BluetoothVDPService(Guid guid) : base(guid)
        {
            _linkText = (string)Application.Current.FindResource("STR_VDP_SERVICE_NAME");
            _description = (string)Application.Current.FindResource("STR_VDP_SERVICE_DESCRIPTION");
            _group = (string)Application.Current.FindResource("STR_AUDIOVIDEO_GROUP_HEADER");
            // Events come from the shared binder, so the handlers react to VDP events for this
            // service's state. The base constructor subscribed them to the A2DP events, which
            // would reach these overrides, so that is undone.
            _audioServiceBinder.A2DPConnected -= onConnected;
            _audioServiceBinder.A2DPDisconnected -= onDisconnected;
            _audioServiceBinder.VDPConnected += new BluetoothAudioServiceBinder.ConnectedEventHandler(onConnected);
            _audioServiceBinder.VDPDisconnected += new BluetoothAudioServiceBinder.DisconnectedEventHandler(onDisconnected);
            _audioServiceBinder.VDPConnectionFailed += new BluetoothAudioServiceBinder.ConnectionFailEventHandler(onConnectionFailed);
            // Starts from the binder's reported state rather than Idle so an already-open
            // connection shows correctly.
            _state = _audioServiceBinder.getVDPServiceState();
        }

        public override void connect(BluetoothAddress addr)
        {
            // Connect is only attempted from Idle; calls in any other state are ignored. On
            // success the state waits in Starting for VDPConnected.
            if (_audioServiceBinder != null && State == ServiceState.Idle)
            {
                if (_audioServiceBinder.connectToVDP(addr, 0))
                {
                    State = ServiceState.Starting;
                }
            }
        }

        public override void disconnect(BluetoothAddress btAddress)
        {
            if (State == ServiceState.InUse)
            {
                // For the video source the renderer window is closed instead of calling the
                // binder; a nonzero WM_CLOSE result returns without changing state, a zero one
                // waits in Stopping for the disconnect event.
                if (_serviceGuid == Defines.BT_GUID_VIDEOSOURCE)
                {
                    IntPtr hVideoWindow = NativeMethods.FindWindowEx(IntPtr.Zero, 
                                                                    IntPtr.Zero, 
                                                                    "VideoRenderer", 
                                                                    null);

                    if (hVideoWindow != IntPtr.Zero)
                    {
                        IntPtr ret = NativeMethods.SendMessage(hVideoWindow,
                                                                Defines.WM_CLOSE,
                                                                IntPtr.Zero,
                                                                IntPtr.Zero);

                        if (ret != IntPtr.Zero)
                        {
                            return;
                        }
                        State = ServiceState.Stopping;
                    }
                }
                else if (_serviceGuid == Defines.BT_GUID_VIDEOSINK)
                {
                    // When the binder accepts the request the state waits in Stopping for the
                    // disconnect event; otherwise it drops straight to Idle.
                    if (_audioServiceBinder.disconnectVDP())
                    {
                        State = ServiceState.Stopping;
                    }
                    else
                    {
                        State = ServiceState.Idle;
                    }
                }
            }
            else if (State == ServiceState.Starting)
            {
                // A disconnect during Starting is recorded as Stopping so onConnected tears the
                // link down when it arrives.
                State = ServiceState.Stopping;
            }
            return;
        }

        public override void onConnected(BluetoothAddress btAddress)
        {
            if (State == ServiceState.Starting || State == ServiceState.Idle)
            {
                State = ServiceState.InUse;
            }
            else if (State == ServiceState.Stopping)
            {
                // A connection that completes after the user asked to stop is closed immediately.
                this._audioServiceBinder.disconnectVDP();
                State = ServiceState.Idle;
            }
        }

        public override void onDisconnected(BluetoothAddress btAddress)
        {
            // Disconnect events are only acted on when a stop was requested.
            if (State == ServiceState.Stopping)
            {
                State = ServiceState.Idle;
            }
        }

        public override void updateServiceState()
        {
            State = _audioServiceBinder.getVDPServiceState();
        }
    }
}
