using System.Windows;
using ConfigurationManager.ViewModel;

namespace ConfigurationManager.View
{
    /// <summary>
    /// Interaction logic for CatiaFileView.xaml
    /// </summary>
    public partial class CatiaFileView : Window
    {
        /// <summary>
        /// Opened through DialogService for CatiaFileViewModel.
        /// </summary>
        public CatiaFileView()
        {
            InitializeComponent();
        }
    }
}
