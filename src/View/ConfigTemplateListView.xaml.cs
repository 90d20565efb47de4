/*
 * Code-behind for the template list window; the constructor only loads the window's XAML-defined
 * content.
 */
using System.Windows;
using ConfigurationManager.ViewModel;

namespace ConfigurationManager.View
{
    /// <summary>
    /// Interaction logic for ConfigTemplateListView.xaml
    /// </summary>
    public partial class ConfigTemplateListView : Window
    {
        public ConfigTemplateListView()
        {
            InitializeComponent();
        }
    }
}
