/*
 * Passes selection changes in the layer grid to MaskLayersViewModel as (row item, column display
 * index) pairs. A mouse-up clears the grid's selection, and the flag keeps that clear from being
 * reported as a change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConfigurationManager.ViewModel;

namespace ConfigurationManager.View
{
    /// <summary>
    /// Interaction logic for MaskLayersView.xaml
    /// </summary>
    public partial class MaskLayersView : Window
    {
        /// <summary>
        /// True except while OnMouseUp is clearing the selection.
        /// </summary>
        private bool _allowChanges = true;
        public MaskLayersView()
        {
            InitializeComponent();
        }

        private void OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (_allowChanges)
            {
                if (this.DataContext is MaskLayersViewModel)
                {
                    // Cells that were removed are reported before cells that were added, and both
                    // go through the same view-model method. Nothing is reported when the
                    // DataContext is not a MaskLayersViewModel.
                    foreach (DataGridCellInfo cell in e.RemovedCells)
                    {
                        (this.DataContext as MaskLayersViewModel).SelectedCellChanged(cell.Item, cell.Column.DisplayIndex);
                    }
                    foreach (DataGridCellInfo cell in e.AddedCells)
                    {
                        (this.DataContext as MaskLayersViewModel).SelectedCellChanged(cell.Item, cell.Column.DisplayIndex);
                    }
                }
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _allowChanges = false;
            LayerGrid.SelectedCells.Clear();
            _allowChanges = true;
        }
    }
}
