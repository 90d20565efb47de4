using System.Windows;

namespace ConfigurationManager.View
{
    /// <summary>
    /// Interaction logic for ConfigXMLSelectionView.xaml
    /// </summary>
    public partial class ConfigXMLSelectionView : Window
    {
        /// <summary>
        /// Opened through DialogService for ConfigXMLSelectionViewModel.
        /// </summary>
        public ConfigXMLSelectionView()
        {
            InitializeComponent();
        }
    }
}
