using System.Windows.Controls;

namespace btmsrvview
{
    /// <summary>
    /// Shows the window's ErrorText.
    /// </summary>
    public partial class ErrorPanel : UserControl
    {
        public ErrorPanel()
        {
            InitializeComponent();
        }
    }
}
