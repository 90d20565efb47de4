/*
 * Makes a single left press on an editable cell give that cell focus and select it, or select its
 * whole row when the grid selects full rows. This runs on the preview event, before the grid
 * itself handles the click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ConfigurationManager.View
{
    /// <summary>
    /// Interaction logic for OptionsTableControlView.xaml
    /// </summary>
    public partial class OptionsTableControlView
    {
        public OptionsTableControlView()
        {
            InitializeComponent();
        }

        // Why does the next bit have to be so complicated !!!!!

        private void DataGridCell_PreviewMLDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            // Cells that are already editing or are read-only are left to the grid's normal
            // handling.
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                DataGrid dataGrid = FindVisualParent<DataGrid>(cell);
                if (dataGrid != null)
                {
                    // Any selection unit other than FullRow, meaning Cell or CellOrRowHeader,
                    // selects just the cell.
                    if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!cell.IsSelected)
                        {
                            cell.IsSelected = true;
                        }
                    }
                    else
                    {
                        DataGridRow row = FindVisualParent<DataGridRow>(cell);
                        if (row != null && !row.IsSelected)
                        {
                            row.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from the element, and the element itself is checked first. It
        /// returns null when no ancestor of type T is found, or when a parent is not a UIElement.
        /// </summary>
        private T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                if (parent is T)
                {
                    return parent as T;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }
    }
}
