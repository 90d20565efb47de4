using System.Windows;

namespace ConfigurationManager.View
{
    /// <summary>
    /// Interaction logic for SearchPathsView.xaml
    /// </summary>
    public partial class SearchPathsView : Window
    {
        /// <summary>
        /// Opened through DialogService for SearchPathsViewModel.
        /// </summary>
        public SearchPathsView()
        {
            InitializeComponent();
        }
    }
}
