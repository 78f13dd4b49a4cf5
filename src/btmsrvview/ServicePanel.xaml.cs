using System.Windows.Controls;

namespace btmsrvview
{
    /// <summary>
    /// The services of the remote device, grouped by kind, each with its link.
    /// </summary>
    public partial class ServicePanel : UserControl
    {
        public ServicePanel()
        {
            InitializeComponent();
        }
    }
}
