using System.Windows.Controls;

namespace RenneMex
{
    /// <summary>
    /// The "RenneMex" options page; the host sets ApplicationSettingsViewModel as its DataContext.
    /// </summary>
    public partial class ApplicationSettingsView : UserControl
    {
        public ApplicationSettingsView()
        {
            InitializeComponent();
        }
    }
}
