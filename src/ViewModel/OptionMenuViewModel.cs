/*
 * Backs a checklist dialog. Each choice becomes an item whose ticked state comes from the initial
 * selection, and the on/off/invert commands change every item at once. OKCommand sets
 * DialogResult, and GetChoices reads the ticked names back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ConfigurationManager.Model;
using ConfigurationManager.MVVM;

namespace ConfigurationManager.ViewModel
{
    internal class OptionMenuViewModel : PropertyNotifyBase
    {
        private readonly string _title;
        private bool? _dialogResult;

        private RelayCommand _onCommand;
        private RelayCommand _offCommand;
        private RelayCommand _invertCommand;
        private RelayCommand _okCommand;

        private readonly ObservableCollection<OptionMenuItem> _menuItems = new ObservableCollection<OptionMenuItem>();

        /// <summary>
        /// An item starts ticked only if selected holds an exactly equal string. selected must be a
        /// non-null array, though it may be empty; entries that are not among choices are dropped.
        /// </summary>
        public OptionMenuViewModel(string title, string[] choices, string[] selected)
        {
            _title = title;
            foreach (var c in choices)
                _menuItems.Add(new OptionMenuItem(c, Array.IndexOf(selected, c) != -1));
        }

        /// <summary>
        /// Setting this raises a change notification so a bound view can react; OK sets it to true.
        /// </summary>
        public bool? DialogResult {
            get => _dialogResult;
            set {
                _dialogResult = value;
                OnPropertyChanged(nameof(DialogResult));
            }
        }

        public ObservableCollection<OptionMenuItem> MenuChoices => _menuItems;

        public string Title => _title;

        public ICommand OnCommand
        {
            get {
                if (null == _onCommand)
                    _onCommand = new RelayCommand(param => OnOn());
                return _onCommand;
            }
        }

        public ICommand OffCommand
        {
            get {
                if (null == _offCommand)
                    _offCommand = new RelayCommand(param => OnOff());
                return _offCommand;
            }
        }

        public ICommand InvertCommand
        {
            get {
                if (null == _invertCommand)
                    _invertCommand = new RelayCommand(param => OnInvert());
                return _invertCommand;
            }
        }

        public ICommand OKCommand
        {
            get {
                if (null == _okCommand)
                    _okCommand = new RelayCommand(param => OnOK());
                return _okCommand;
            }
        }

        /// <summary>
        /// Names come back in the order of choices, not of the initial selection: choices A,B,C
        /// with B and A ticked returns A,B.
        /// </summary>
        public string[] GetChoices()
        {
            var selected = new List<string>();
            foreach (var item in _menuItems)
            {
                if (item.IsSelected)
                    selected.Add(item.Name);
            }

            return selected.ToArray();
        }

        #region Command
        private void OnOn()
        {
            foreach (var menu in _menuItems)
                menu.IsSelected = true;
        }

        private void OnOff()
        {
            foreach (var menu in _menuItems)
                menu.IsSelected = false;
        }

        /// <summary>
        /// Flips each item separately, so ticked items become unticked and the rest become ticked.
        /// </summary>
        private void OnInvert()
        {
            foreach (var menu in _menuItems)
                menu.IsSelected = !menu.IsSelected;
        }

        private void OnOK()
        {
            DialogResult = true;
        }
        #endregion
    }
}
