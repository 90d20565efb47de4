using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ConfigurationManager.ViewExtensions
{
    /// <summary>
    /// Chooses the template for a search path item depending upon whether the folder exists.
    /// </summary>
    public class PathItemDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the template used for an existing folder.
        /// </summary>
        public DataTemplate StandardTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template used for a missing folder.
        /// </summary>
        public DataTemplate InvalidTemplate { get; set; }

        /// <summary>
        /// Select the template for the path item.
        /// </summary>
        /// <param name="item">The path string</param>
        /// <param name="container">The element holding the item</param>
        /// <returns>The template to use, or null if the item is not a path.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Any other item or container returns null, which leaves the choice to WPF's default
            // template lookup.
            if (container is FrameworkElement && item is string)
            {
                // The folder is checked only when the template is chosen, so a folder created or
                // removed later shows its new state only once the item is templated again. A path
                // that names a file also counts as missing.
                if (Directory.Exists(item as string))
                {
                    return StandardTemplate;
                }
                return InvalidTemplate;
            }
            return null;
        }
    }
}
