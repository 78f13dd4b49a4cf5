/*
 * Drives the service view window through a chain of background workers. When the window loads, the
 * local-device worker polls the local radio. If that succeeds, the remote-device worker resolves
 * the remote device, and then the service-list worker probes a fixed set of service GUIDs and
 * fills the service panel. Each completion handler runs on the UI thread, starts the next worker,
 * and returns early if cancellation is pending or State is Error. State decides which of three
 * panels sits in stackPanelRight, and ChangeState rebuilds that panel on the dispatcher. Refresh
 * reruns the chain once every worker is idle, and Cancel stops all workers and switches to Error.
 */
using System;
using System.Net.Sockets;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.ComponentModel;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Management;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using BluetoothWrappers;
using System.Windows.Data;
using System.Windows.Threading;
using System.IO;
using System.Windows.Media.Animation;

namespace btmsrvview
{
    /// <summary>
    /// Main window for BtmSrvView.
    /// </summary>
    public sealed partial class ServiceViewMainWindow : System.Windows.Window, IDisposable, INotifyPropertyChanged
    {
        ////////////////////////////////////////////////////////////////////////////////////
        //
        //  Delegate declarations
        //

        private delegate IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);


        ////////////////////////////////////////////////////////////////////////////////////
        //
        //  UI State
        //

        public enum UIState
        {
            /// <summary>
            /// Idle shows the ServicePanel with the service list, ServiceSearch shows the
            /// ServiceSearchPanel, and Error shows the ErrorPanel; ChangeState does the panel swap.
            /// </summary>
            Idle,
            ServiceSearch,
            Error
        }

        /// <summary>
        /// The field starts at ServiceSearch, so the ChangeState(ServiceSearch) call in the Loaded
        /// handler raises no PropertyChanged. It still builds the search panel, because
        /// ChangeState's switch runs whether or not the value changed.
        /// </summary>
        private UIState _UIState = UIState.ServiceSearch;
        public UIState State // State exposed to external environment
        {
            set 
            {
                // An unchanged value only skips the notification; ChangeState has already been
                // called and rebuilds the panel for the state either way.
                if (_UIState == value) return;
                _UIState = value;
                NotifyPropertyChanged("State");
            }
            get
            {
                return _UIState;
            }
        }

        private String _errorText;
        public String ErrorText // Text exposed to external environment
        {
            set // Set automatically changes the state
            {
                // Every assignment switches to Error and rebuilds the error panel, even when the
                // text is unchanged. Because Dispatcher.Invoke is synchronous, a worker-thread
                // caller waits until the Error panel is in place, and only then stores and
                // announces the new text.
                ChangeState(UIState.Error);

                if (_errorText == value) return;
                // When this setter runs on a worker thread, PropertyChanged is raised on that
                // worker thread, not on the dispatcher.
                _errorText = value;
                NotifyPropertyChanged("ErrorText");
            }
            get
            {
                return _errorText;
            }
        }


        ////////////////////////////////////////////////////////////////////////////////////
        //
        //  Member variables
        //

        // Background threads are monitors which allow graphical user interface to update
        //
        BackgroundWorker _refreshScheduler = new BackgroundWorker();
        /// <summary>
        /// The three monitors always run in the order local device, remote device, service list,
        /// because each one's completion handler starts the next. _refreshScheduler only waits
        /// until all three are idle and then restarts the chain.
        /// </summary>
        BackgroundWorker _localDeviceMonitor = new BackgroundWorker();
        BackgroundWorker _remoteDeviceMonitor = new BackgroundWorker();
        BackgroundWorker _serviceListMonitor = new BackgroundWorker();

        /// <summary>
        /// At most one of these panels is meant to be in stackPanelRight at a time. ChangeState
        /// replaces them with new instances, so each field refers to the latest panel of its kind.
        /// _servicePanel stays null until the first switch to Idle.
        /// </summary>
        private ServiceSearchPanel _serviceSearchPanel;
        private ErrorPanel _errorPanel;
        private ServicePanel _servicePanel;

        private RemoteDevice _remoteDevice;
        /// <summary>
        /// Static, so it is shared by every instance of this window. It is created on the first
        /// successful remote lookup and is not released anywhere in this class.
        /// </summary>
        private static BTMDevMonSrv.CBTLocalRadioClass _localRadio; // Shared pointer to the local device

        /// <summary>
        /// Stays IntPtr.Zero until registerForBluetoothDeviceNotification runs; deregistration
        /// skips a zero handle.
        /// </summary>
        IntPtr _btDeviceNotificationHandle;

        private bool _disposed;


        ////////////////////////////////////////////////////////////////////////////////////
        //
        //  Constructors
        //

        public ServiceViewMainWindow()
        {
            InitializeComponent();

            if (BluetoothWrappers.LocalDevice.getLocalDevice() != null)
            {
                BluetoothWrappers.LocalDevice.getLocalDevice().PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(LocalDevicePropertyChanged);
            }


            _refreshScheduler.WorkerSupportsCancellation = true;
            _localDeviceMonitor.WorkerSupportsCancellation = true;
            _remoteDeviceMonitor.WorkerSupportsCancellation = true;
            _serviceListMonitor.WorkerSupportsCancellation = true;

        }


        ////////////////////////////////////////////////////////////////////////////////////
        //
        //  Methods (private)
        //


        //////////////////////////////////////////////////////////////////////
        //
        //  Plug & Play US power updater
        //

        private void registerForBluetoothDeviceNotification()
        {
            // Needs the window's HWND, which exists only after the window is shown; this method is
            // reached from initLocalDeviceComplete, which runs after Loaded.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            // Register for bluetooth devices notification
            //
            NativeMethods.DEV_BROADCAST_DEVICEINTERFACE dbdi = new NativeMethods.DEV_BROADCAST_DEVICEINTERFACE();
            // The API requires the structure's marshalled size in this field.
            dbdi.size = Marshal.SizeOf(dbdi);
            dbdi.devicetype = Defines.DBT_DEVTYP_DEVICEINTERFACE;
            dbdi.classguid = Defines.BT_GUID_BLUETOOTH_USB_DEVICE;
            dbdi.reserved = 0;
            dbdi.name = (char)0;

            // With the window-handle flag, arrival and removal of the given device interface class
            // are delivered as WM_DEVICECHANGE messages to this window, where WndProc picks them
            // up.
            _btDeviceNotificationHandle = NativeMethods.RegisterDeviceNotification(hwnd, ref dbdi, Defines.DEVICE_NOTIFY_WINDOW_HANDLE);

            // Test if the notification registration is OK or not
            int err = Marshal.GetLastWin32Error();

            // The hook that forwards WM_DEVICECHANGE to WndProc is installed only when the last
            // Win32 error code is zero after registering.
            if (err == 0x0)
            {
                HwndSource hwndSource = HwndSource.FromVisual(this) as HwndSource;
                hwndSource.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
            }
        }

        private void deregisterBluetoothDeviceNotification()
        {
            // Deregister handle on the windows
            if (_btDeviceNotificationHandle != IntPtr.Zero)
            {
                // Called before every re-registration in initLocalDeviceComplete and again when
                // the window unloads.
                NativeMethods.UnregisterDeviceNotification(_btDeviceNotificationHandle);
            }
        }

        //////////////////////////////////////////////////////////////////////
        //
        //  General purpose services
        //

        private void scheduleRefresh(Object sender, DoWorkEventArgs e)
        {
            // Polls every 50 ms and ends as soon as none of the three monitors is busy or a cancel
            // is requested. For example, after Refresh while the remote worker is still running,
            // it loops until that worker finishes, and then its completion handler restarts the
            // chain.
            while (!_refreshScheduler.CancellationPending)
            {
                if (!_localDeviceMonitor.IsBusy && !_remoteDeviceMonitor.IsBusy && !_serviceListMonitor.IsBusy)
                {
                    break;
                }

                Thread.Sleep(50);
            }
        }

        private void scheduleRefreshComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread. The chain restarts from the local device only when the
            // scheduler was not cancelled.
            if (!_refreshScheduler.CancellationPending)
            {
                _localDeviceMonitor.RunWorkerAsync();
            }
        }

        private void initLocalDevice(Object sender, DoWorkEventArgs e)
        {
            // Makes at most five attempts: check Available, sleep one second, check for cancel or
            // Error, then refresh the device info. The worst case is about five seconds. The
            // refresh after the last sleep is not rechecked here; initLocalDeviceComplete reads
            // Available itself.
            for (int i = 0; i < 5; ++i)
            {
                if (LocalDevice.getLocalDevice().Available)
                {
                    break;
                }

                Thread.Sleep(1000);

                // State is read from the worker thread here. A Cancel click sets ErrorText and
                // therefore Error, so either condition ends the wait early.
                if (_localDeviceMonitor.CancellationPending || State == UIState.Error)
                {
                    break;
                }

                LocalDevice.getLocalDevice().refreshDeviceInfo();
            }
        }

        private void initLocalDeviceComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancel both sets the pending flag and moves State to Error, so a cancelled chain
            // stops here without binding anything or showing another error.
            if (e.Cancelled || _localDeviceMonitor.CancellationPending || State == UIState.Error)
                return;

            // The local device labels are bound only after polling, so they show the device as it
            // was after the refresh attempts.
            labLocalDevName.DataContext = LocalDevice.getLocalDevice();
            imgLocalDevice.DataContext = LocalDevice.getLocalDevice();

            // Unregistering before registering means a repeated pass, such as after Refresh, does
            // not leave the previous notification handle registered.
            if (LocalDevice.getLocalDevice().Available && State != UIState.Error)
            {
                // Only if the local device become available, detect a device to connect
                // it will avoid some problem
                deregisterBluetoothDeviceNotification();
                registerForBluetoothDeviceNotification();

                _remoteDeviceMonitor.RunWorkerAsync();
            }
            else
            {
                if (State != UIState.Error)
                {
                    // Assigning ErrorText switches to Error, so any later completion handler in
                    // the chain returns early.
                    ErrorText = (String)Application.Current.FindResource("BT_ERROR_MSG_LOCAL_DEVICE_FAILURE");
                }
            }
        }

        private void initRemoteDevice(Object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. The State check stops a lookup after Cancel or an earlier
            // error.
            if (_remoteDeviceMonitor.CancellationPending || State == UIState.Error)
                return;

            try
            {
                // Only the presence of the address is checked here; App.OnStartup stores it from
                // the first command-line argument. The value itself is not read in this method.
                if (Application.Current.Properties["RemoteDeviceAddress"] != null)
                {
                    BluetoothServiceFactory.refreshRemoteDevice();

                    _remoteDevice = BluetoothServiceFactory.getRemoteDevice();

                    // Title is a UI property, so it is set through a synchronous
                    // Dispatcher.Invoke. Any exception from reading Name or from setting Title is
                    // swallowed.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    delegate()
                    {
                        try
                        {
                            Title = _remoteDevice.Name;
                        }
                        catch
                        {
                        }
                    }));
                }
                else
                {
                    // Set from the worker thread. The setter's ChangeState marshals the panel swap
                    // onto the UI thread.
                    ErrorText = (String)Application.Current.FindResource("BT_STR_INVALID_BT_ADDRESS_EXCEPTION");
                }
            }
            catch (ArgumentException ex)
            {
                // do nothing, exception will already have been handled and message displayed, service view 
                // will allow another attempt to connect
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // do nothing, exception will already have been handled and message displayed, service view 
                // will allow another attempt to connect
            }

        }

        private void initRemoteDeviceComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled || _remoteDeviceMonitor.CancellationPending || State == UIState.Error)
                return;

            // _remoteDevice is null when no address was given, or when the lookup threw before
            // assigning it on the first attempt. Either way the error path below runs.
            if (_remoteDevice != null)
            {
                labRemoteDevName.DataContext = _remoteDevice;
                imgRemoteDevice.DataContext = _remoteDevice;
                // Shows the connected icon only once a remote device object exists.
                displayConnectedState(true);

                // The radio reports the remote device going away; it is created once, with the
                // device that the handler compares against.
                if (_localRadio == null)
                {
                    _localRadio = new BTMDevMonSrv.CBTLocalRadioClass();
                    // Because _localRadio is static and created only once, the handler is attached
                    // only for the first window instance that reaches this point.
                    _localRadio.DeviceChanged += new BTMDevMonSrv.IBTLocalRadioEvents_DeviceChangedEventHandler(onBluetoothDeviceChanged);
                }

                // The service probe starts only after the remote device is bound, because it adds
                // services to _remoteDevice.
                _serviceListMonitor.RunWorkerAsync();
            }
            else
            {
                ErrorText = (String)Application.Current.FindResource("BT_STR_INVALID_BT_ADDRESS_EXCEPTION");
            }
        }

        //if the remote device is disconnected, service view will be closed.
        private void onBluetoothDeviceChanged( Array psaAddress, int bAdded, String bstrGuid )
        {
            // The COM event can arrive on a non-UI thread. When bAdded is zero for the current
            // remote device's address, the window is closed through the Unloaded handler, which
            // runs on the dispatcher.
            if (_remoteDevice.RemoteDeviceAddress.Equals(new BluetoothAddress(psaAddress)))
            {
                if (bAdded == 0)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    delegate()
                    {
                        wndServiceView_Unloaded(this, new RoutedEventArgs());
                    }));
                }
            }
        }

        private void refreshServiceList(Object sender, DoWorkEventArgs e)
        {
            if(_serviceListMonitor.CancellationPending)
                return;

            // Eight GUIDs are probed in this order. Each is added only when the factory reports it
            // enabled and addServiceIfSupported accepts it for the device.
            List<Guid> potentialServices = new List<Guid>();

            // Build the list of potential services
            potentialServices.Add(Defines.BT_GUID_OBEXFILETRANSFER);
            potentialServices.Add(Defines.BT_GUID_OBEXOBJECTPUSH);
            potentialServices.Add(Defines.BT_GUID_IMAGINGRESPONDER);
            potentialServices.Add(Defines.BT_GUID_AUDIOSOURCE);
            potentialServices.Add(Defines.BT_GUID_AUDIOSINK);
            potentialServices.Add(Defines.BT_GUID_DIRECTPRINTING);
            potentialServices.Add(Defines.BT_GUID_IRMCSYNC);
            potentialServices.Add(Defines.BT_GUID_PHONEBOOKACCESSPSE);

            foreach (Guid currentItem in potentialServices)
            {
                if (BluetoothServiceFactory.checkIsServiceEnable(currentItem))
                {
                    _remoteDevice.addServiceIfSupported(currentItem);
                }

                // Cancellation is checked after each GUID. A cancel ends the probe in Error
                // without setting any error text, and the hands-free and headset step below is
                // then skipped.
                if (_serviceListMonitor.CancellationPending)
                { 
                    ChangeState(UIState.Error);
                    return;
                }
            }

            // Handle HandsFree/HeadSet special case : Try to find HandsFree if not fallback to headset
            if (BluetoothServiceFactory.checkIsServiceEnable(Defines.BT_GUID_HANDSFREE))
            {
                if (!_remoteDevice.addServiceIfSupported(Defines.BT_GUID_HANDSFREE))
                {
                    // Handsfree is not supported, is headset supported
                    if (BluetoothServiceFactory.checkIsServiceEnable(Defines.BT_GUID_HEADSET))
                    {
                        _remoteDevice.addServiceIfSupported(Defines.BT_GUID_HEADSET);
                    }
                }
            }
            else if (BluetoothServiceFactory.checkIsServiceEnable(Defines.BT_GUID_HEADSET))
            {
                _remoteDevice.addServiceIfSupported(Defines.BT_GUID_HEADSET);
            }
        }

        private void refreshServiceListProgress(Object sender, ProgressChangedEventArgs e)
        {
        }

        private void refreshServiceListComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Returns without touching the panels after Cancel or any earlier error.
            if (e.Cancelled || _serviceListMonitor.CancellationPending || State == UIState.Error)
                return;

            // If there is at least one service in the list, display the panel, else display error panel
            if ((_remoteDevice.Services.Count > 0) && (State != UIState.Error))
            {
                // Switching to Idle creates a new ServicePanel, so the binding below targets that
                // fresh panel.
                ChangeState(UIState.Idle);

                // Binding is skipped when the list already has this device as its DataContext.
                if (_servicePanel.listViewServices.DataContext != _remoteDevice)
                {
                    _servicePanel.listViewServices.DataContext = _remoteDevice;
                    _servicePanel.listViewServices.ItemsSource = _remoteDevice.Services;

                    // The default view is shared for a given source collection. The count check
                    // keeps a single "Group" description on it, so repeated refreshes do not stack
                    // grouping levels.
                    CollectionView view = (CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(_servicePanel.listViewServices.ItemsSource);
                    PropertyGroupDescription groupDescription = new PropertyGroupDescription("Group");
                    if (view.GroupDescriptions.Count < 1)
                    {
                        view.GroupDescriptions.Add(groupDescription);
                    }
                }
            }
            else
            {
                if (State != UIState.Error)
                {
                    ErrorText = (String)Application.Current.FindResource("BT_ERROR_MSG_SERVICE_LOOKUP_FAILURE");
                }
            }
        }


        //////////////////////////////////////////////////////////////////////
        //
        //  GUI Event Handlers
        //

        private void wndServiceView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Try to activate some GUI optimisation
            HwndSource source = HwndSource.FromVisual(this) as HwndSource;

            // Forces software rendering for this window's HWND; the null checks cover the case
            // where there is no source or render target.
            if (source != null && source.CompositionTarget != null)
            {
                source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            }

            // Setting DataContext to the window lets the right panel and the links bind to State
            // and ErrorText.
            stackPanelRight.DataContext = this;
            lRefreshLink.DataContext = this;
            lCancelLink.DataContext = this;


            // LeftMenu's refresh and cancel links are routed to the same handlers as the window's
            // own links.
            LeftMenu leftMenu = new LeftMenu(this);
            leftMenu.lRefreshItem.DataContext = this;
            leftMenu.hRefreshLink.Click += new RoutedEventHandler(hLinkRefresh_Click);
            leftMenu.lCancelItem.DataContext = this;
            leftMenu.hCancelLink.Click += new RoutedEventHandler(hLinkCancel_Click);

            mainGrid.Children.Add(leftMenu);

            // The search panel is shown before any worker starts.
            ChangeState(UIState.ServiceSearch);


            // Worker handlers are attached in the Loaded handler. Each Loaded event attaches them
            // again, and the first worker starts only after all of them are in place.
            _refreshScheduler.DoWork += new System.ComponentModel.DoWorkEventHandler(scheduleRefresh);
            _refreshScheduler.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(scheduleRefreshComplete);

            _localDeviceMonitor.DoWork += new System.ComponentModel.DoWorkEventHandler(initLocalDevice);
            _localDeviceMonitor.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(initLocalDeviceComplete);

            _remoteDeviceMonitor.DoWork += new System.ComponentModel.DoWorkEventHandler(initRemoteDevice);
            _remoteDeviceMonitor.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(initRemoteDeviceComplete);

            // Progress reporting is enabled for the service-list worker, and
            // refreshServiceListProgress is its ProgressChanged handler.
            _serviceListMonitor.WorkerReportsProgress = true;
            _serviceListMonitor.DoWork += new System.ComponentModel.DoWorkEventHandler(refreshServiceList);
            _serviceListMonitor.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(refreshServiceListProgress);
            _serviceListMonitor.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(refreshServiceListComplete);

            _localDeviceMonitor.RunWorkerAsync();
        }

        private void wndServiceView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Besides the Unloaded event, this is called directly when the local radio becomes
            // unavailable or the remote device is removed. Any exception from Close is swallowed.
            deregisterBluetoothDeviceNotification();

            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
            }
        }

        private void hLinkCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // CancelAsync only sets CancellationPending; each worker notices it at its own
            // checkpoints. The completion handlers return early because of both that flag and the
            // Error state that ErrorText sets.
            Thread.BeginCriticalRegion();
            _refreshScheduler.CancelAsync();
            _localDeviceMonitor.CancelAsync();
            _remoteDeviceMonitor.CancelAsync();
            _serviceListMonitor.CancelAsync();
            ErrorText = (String)Application.Current.FindResource("BT_ERROR_MSG_OPERATION_CANCELLED");
            Thread.EndCriticalRegion();
        }

        private void wndServiceView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                DefineLanguages.ShowHelp();
            }
        }

        private void hLinkRefresh_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Leaving Error is required, because every step of the chain returns early while State
            // is Error. The state change happens even when the workers are busy and nothing
            // restarts.
            ChangeState(UIState.ServiceSearch);

            // RunWorkerAsync clears CancellationPending, so a refresh after Cancel runs the chain
            // again. The scheduler then waits for the local and remote workers before restarting.
            if (!_serviceListMonitor.IsBusy && !_refreshScheduler.IsBusy)
            {
                _refreshScheduler.RunWorkerAsync();
            }
        }

        private void hLinkService_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The link's DataContext is the service of its list item.
            invokeBluetoothGenericServiceConnectMethod((BluetoothGenericService)((Hyperlink)e.OriginalSource).DataContext);
        }



        ////////////////////////////////////////////////////////////////////////////////////
        //
        //  Private Methods
        //

        private void invokeBluetoothGenericServiceConnectMethod(BluetoothGenericService currentItem)
        {
            // Relies on _remoteDevice being set; the service list, and so its links, only appears
            // after the remote lookup succeeds.
            currentItem.connect(_remoteDevice.RemoteDeviceAddress);
        }


        //////////////////////////////////////////////////////////////////////
        //
        //  Event Handlers
        //

        /// <summary>
        /// Detects Plug & Play events
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only WM_DEVICECHANGE is marked handled; other messages continue to WPF. The return
            // value is always zero.
            handled = false;

            switch (msg)
            {
                case Defines.WM_DEVICECHANGE:
                    // Catch this event on distant thread
                    LocalDevice.getLocalDevice().handleDeviceChangeState( wParam, lParam );
                    handled = true;
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;
        }

        private void displayConnectedState(bool isConnected)
        {
            Uri iconUri;
            if (isConnected)
            { 
                iconUri = new Uri("images/connected.png", UriKind.Relative);
            }
            else
            {
                iconUri = new Uri("images/disconnected.png", UriKind.Relative);
            }

            // The icon is loaded from the application's resources by relative URI, and only its
            // first frame is used.
            PngBitmapDecoder pngDecoder = new PngBitmapDecoder(Application.GetResourceStream(iconUri).Stream,
                                                                BitmapCreateOptions.None,
                                                                BitmapCacheOption.Default);
            imgIsConnected.Source = pngDecoder.Frames[0];
        }

        /// <summary>
        /// Handles a change of a local device property
        /// </summary>
        /// <param name="sender">Not Used</param>
        /// <param name="e">Holds the name of the changed property</param>
        private void LocalDevicePropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs when the local device object raises PropertyChanged; it is subscribed in the
            // constructor only if a local device exists at that time.
            BluetoothWrappers.LocalDevice currentDevice = BluetoothWrappers.LocalDevice.getLocalDevice();

            switch (e.PropertyName)
            {
                case "Name":
                    labLocalDevName.Content = currentDevice.Name;
                    break;

                case "Available":
                    // When the radio becomes available again, every listed service is reset to
                    // Idle, and the icon shows connected only if a remote device was resolved.
                    // Losing the radio closes the window.
                    if (currentDevice.Available)
                    {
                        // Change service state here, once the service panel shows a list
                        if (_servicePanel != null && _servicePanel.listViewServices.ItemsSource != null)
                        {
                            foreach ( BluetoothGenericService currentService in _servicePanel.listViewServices.ItemsSource)
                            {
                                currentService.State = ServiceState.Idle;
                            }
                        }

                        displayConnectedState(_remoteDevice!=null);
                    }
                    else
                    {
                        wndServiceView_Unloaded(this, new RoutedEventArgs());
                    }
                    break;

                default:
                    break;
            }
        }

        //////////////////////////////////////////////////////////////////////
        //
        //  Resource/memory management
        //

        private void ChangeState(UIState newState)
        {
            // Dispatcher.Invoke is synchronous, so worker-thread callers block until the panel
            // swap finishes. This lets workers and UI handlers call it alike.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
            delegate()
            {
                State = newState;

                // Each case removes all three panels, with the catch covering removal failures,
                // and then adds a new instance of the target panel. No old panel is reused, so
                // anything held by the previous panel is lost.
                switch (State)
                {
                    case UIState.ServiceSearch:
                        try
                        {
                            stackPanelRight.Children.Remove(_servicePanel);
                            stackPanelRight.Children.Remove(_errorPanel);
                            stackPanelRight.Children.Remove(_serviceSearchPanel);
                        }
                        catch (Exception e)
                        {
                            // Ignore : object has already been removed
                        }
                        _serviceSearchPanel = new ServiceSearchPanel();
                        stackPanelRight.Children.Add(_serviceSearchPanel);
                        break;

                    case UIState.Idle:
                        try
                        {
                        stackPanelRight.Children.Remove(_serviceSearchPanel);
                        stackPanelRight.Children.Remove(_errorPanel);
                        stackPanelRight.Children.Remove(_servicePanel);
                        }
                        catch (Exception e)
                        {
                            // Ignore : object has already been removed
                        }
                        _servicePanel = new ServicePanel();
                        // Hyperlink clicks inside the list bubble up to this handler; it is
                        // attached to every new ServicePanel.
                        _servicePanel.listViewServices.AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(hLinkService_Click));
                        stackPanelRight.Children.Add(_servicePanel);
                        break;

                    case UIState.Error:
                        try
                        {
                            stackPanelRight.Children.Remove(_serviceSearchPanel);
                            stackPanelRight.Children.Remove(_servicePanel);
                            stackPanelRight.Children.Remove(_errorPanel);
                        }
                        catch (Exception e)
                        {
                            // Ignore : object has already been removed
                        }
                        _errorPanel = new ErrorPanel();
                        stackPanelRight.Children.Add(_errorPanel);
                        break;

                }
            }));
        }

        private void Dispose(bool disposing)
        {
            // A second call does nothing. With disposing false, as from the finalizer, nothing is
            // released and the object is only marked disposed.
            if (_disposed == false)
            {
                if (disposing)
                {
                    // Only the four BackgroundWorkers are disposed here.
                    _localDeviceMonitor.Dispose();
                    _remoteDeviceMonitor.Dispose();
                    _serviceListMonitor.Dispose();
                    _refreshScheduler.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because the workers have already been released.
            GC.SuppressFinalize(this);
        }

        ~ServiceViewMainWindow()
        {
            Dispose(false);
        }
        
        /// <summary>
        /// Event handler for PropertyChanged
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify that a property has been changed
        /// </summary>
        /// <param name="propertyName">Name of the property that has been changed</param>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
