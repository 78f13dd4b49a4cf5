using System.Windows.Controls;

namespace btmsrvview
{
    /// <summary>
    /// Refresh and Cancel links beside the window's panels; the window wires their clicks.
    /// </summary>
    public partial class LeftMenu : UserControl
    {
        public LeftMenu(ServiceViewMainWindow window)
        {
            InitializeComponent();
        }
    }
}
