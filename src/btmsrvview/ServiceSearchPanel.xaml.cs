using System.Windows.Controls;

namespace btmsrvview
{
    /// <summary>
    /// Shown while the services of the remote device are searched.
    /// </summary>
    public partial class ServiceSearchPanel : UserControl
    {
        public ServiceSearchPanel()
        {
            InitializeComponent();
        }
    }
}
