using System.Windows;
using System.Windows.Threading;

namespace ConfigurationManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Main window; its content comes from MainWindow.xaml.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
