using System.Windows;

namespace ConfigurationManager.View
{
    /// <summary>
    /// Interaction logic for OptionMenuView.xaml
    /// </summary>
    public partial class OptionMenuView : Window
    {
        /// <summary>
        /// Opened through DialogService for OptionMenuViewModel.
        /// </summary>
        public OptionMenuView()
        {
            InitializeComponent();
        }
    }
}
