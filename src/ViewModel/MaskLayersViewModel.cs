/*
 * Drives a grid dialog for switching numbered layers on and off, and converts between that grid
 * and a text setting. The constructor reads a "min,max" range and an existing setting, builds rows
 * of 16 consecutive layer numbers, and applies the setting's exception list. The on/off/invert
 * commands and SelectedCellChanged then edit the cells, and ApplyCommand sets DialogResult. The
 * caller reads the result through GetLayers, whose output the constructor can parse again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ConfigurationManager.Model;
using ConfigurationManager.MVVM;

namespace ConfigurationManager.ViewModel
{
    internal class MaskLayersViewModel : PropertyNotifyBase
    {
        private bool? _dialogResult;
        private RelayCommand _offCommand;
        private RelayCommand _onCommand;
        private RelayCommand _invertCommand;
        private RelayCommand _applyCommand;
        private readonly ObservableCollection<LayerRow> _layers = new ObservableCollection<LayerRow>();

        public MaskLayersViewModel(string range, string value)
        {
            // A blank setting, or one starting with "ON ALL LAY", makes every layer start on;
            // anything else starts them all off. The listed exceptions below are then toggled
            // against that base.
            var defaultOnOff = string.IsNullOrWhiteSpace(value) || value.StartsWith("ON ALL LAY");
            var minMaxValue = range.Split(',');
            // Each pass uses 16 numbers, so the last row can run past max: range "1,20" gives rows
            // 1-16 and 17-32.
            for (var min = int.Parse(minMaxValue[0]); min <= int.Parse(minMaxValue[1]);)
            {
                var data = new int[16];
                for (var i = 0; i < 16; i++)
                    data[i] = min++;

                _layers.Add(new LayerRow(data, defaultOnOff));
            }

            // Exceptions follow the first ';' in the form "...LAY n,n,...": the text after the
            // space that follows "LAY" is split on commas.
            var offLayer = string.IsNullOrEmpty(value) ? -1 : value.IndexOf(';');
            if (offLayer > 0)
            {
                offLayer = value.IndexOf("LAY", offLayer);
                if (offLayer > 0)
                {
                    offLayer = value.IndexOf(" ", offLayer);
                    if (offLayer > 0 && (offLayer + 1) < value.Length)
                    {
                        var layerEnd = value.Substring(offLayer + 1).Trim().Split(',');
                        foreach (var layer in layerEnd)
                        {
                            // A layer number becomes a zero-based offset from min, then a row and
                            // a column; with min 1, layer 18 gives offset 17, row 1, column 1.
                            // Toggling flips that cell away from the base state set above.
                            var layerIndex = int.Parse(layer.Trim()) - int.Parse(minMaxValue[0]);
                            _layers[layerIndex / 16].Layers[layerIndex % 16].Toggle();
                        }
                    }
                }
            }
        }

        public bool? DialogResult
        {
            get => _dialogResult;
            set {
                _dialogResult = value;
                OnPropertyChanged(nameof(DialogResult));
            }
        }

        public ObservableCollection<LayerRow> Layers => _layers;

        public ICommand OnCommand {
            get {
                if (null == _onCommand)
                    _onCommand = new RelayCommand(param => AllOn());

                return _onCommand;
            }
        }

        public ICommand OffCommand
        {
            get {
                if (null == _offCommand)
                    _offCommand = new RelayCommand(param => AllOff());

                return _offCommand;
            }
        }

        public ICommand InvertCommand
        {
            get {
                if (null == _invertCommand)
                    _invertCommand = new RelayCommand(param => Invert());

                return _invertCommand;
            }
        }

        public ICommand ApplyCommand
        {
            get {
                if (null == _applyCommand)
                    _applyCommand = new RelayCommand(param => OnApply());

                return _applyCommand;
            }
        }

        public string GetLayers()
        {
            string layers = "";
            bool isOn;
            int onCount = 0;

            for (var c = 0; c < 16; c++)
                for (var r = 0; r < _layers.Count(); r++)
                    if (_layers[r].Layers[c].IsOn)
                        onCount++;

            // More than half lit chooses an "ON ALL" base, so the exception list names the smaller
            // group. An exact half, say 16 of 32, falls to "OFF ALL LAYS; ON LAY ...".
            if (onCount > 8 * _layers.Count())
            {
                isOn = true;
                layers = "ON ALL LAYS";
            }
            else
            {
                isOn = false;
                layers = "OFF ALL LAYS";
            }

            // All-on or all-off needs no exception list. Otherwise, cells that differ from the
            // base are appended column by column across rows (row 0 column 0, row 1 column 0, row
            // 0 column 1, ...), not row by row.
            if (onCount != 0 && onCount != 16 * _layers.Count())
            {
                layers += isOn ? "; OFF LAY " : "; ON LAY ";
                for (var c = 0; c < 16; c++)
                {
                    foreach (var row in _layers)
                    {
                        if (row.Layers[c].IsOn != isOn)
                            layers += row.Layers[c].ToString() + ",";
                    }
                }

                layers = layers.TrimEnd(',');
            }

            return layers;
        }

        /// <summary>
        /// Toggles the clicked cell; objects other than a LayerRow are ignored, and column must be
        /// 0-15.
        /// </summary>
        public void SelectedCellChanged(object row, int column)
        {
            if (row is LayerRow)
                (row as LayerRow).Layers[column].Toggle();
        }

        #region Command

        private void AllOn()
        {
            foreach (var row in _layers)
                foreach (var item in row.Layers)
                    item.IsOn = true;
        }

        private void AllOff()
        {
            foreach (var row in _layers)
            foreach (var item in row.Layers)
                item.IsOn = false;
        }

        private void Invert()
        {
            foreach (var row in _layers)
            foreach (var item in row.Layers)
                item.Toggle();
        }

        private void OnApply()
        {
            DialogResult = true;
        }

        #endregion

        public class LayerRow
        {
            private LayerItem[] _layers = new LayerItem[16];

            /// <summary>
            /// data must hold at least 16 layer numbers; every cell starts in the same isOn state.
            /// </summary>
            public LayerRow(int[] data, bool isOn)
            {
                for (var i = 0; i < 16; i++)
                    _layers[i] = new LayerItem(data[i], isOn);
            }

            public LayerItem[] Layers => _layers;
        }
    }
}
