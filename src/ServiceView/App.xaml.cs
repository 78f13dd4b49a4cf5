using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ServiceView
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Only the first argument is used; with none, the property stays unset and the window
            // later reports an invalid address.
            if (e.Args != null && e.Args.Count() > 0)
            { 
                // Address of the remote device is the first argument of the program.
                //
                Properties["RemoteDeviceAddress"] = e.Args[0];
            }

            base.OnStartup(e);
        }
    }
}
