using System.Windows;

namespace ConfigurationManager.View
{
    /// <summary>
    /// Interaction logic for ConfigFileListView.xaml
    /// </summary>
    public partial class ConfigFileListView : Window
    {
        /// <summary>
        /// Opened through DialogService for ConfigFileListViewModel.
        /// </summary>
        public ConfigFileListView()
        {
            InitializeComponent();
        }
    }
}
