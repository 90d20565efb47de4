/*
 * Groups the options shown on one settings page and tracks whether any option on the page can be
 * reset or reloaded. AddOption subscribes to each option's PropertyChanged. A Value change is
 * passed to the Changed event when that event has a subscriber; every other change, or any change
 * when Changed has no subscriber, recomputes CanReset and CanReload. Dispose removes the
 * subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ConfigurationManager.MVVM;

namespace ConfigurationManager.Model
{
    internal class ConfigPageModel : PropertyNotifyBase, IConfigPage
    {
        #region Members

        private readonly string _name;
        private readonly ObservableCollection<IConfigPageData> _optionData = new ObservableCollection<IConfigPageData>();
        private bool _canReset;
        private bool _canReload;

        #endregion

        #region Constructors

        private ConfigPageModel(ConfigPageModel copy)
        {
            // The flags are copied as they are. The options are cloned and added through
            // AddOption, so the copy listens to its own clones.
            _canReload = copy._canReload;
            _canReset = copy._canReset;
            _name = copy._name;
            foreach (var data in copy._optionData)
            {
                AddOption(data.Clone() as IConfigPageData);
            }
        }
        
        public ConfigPageModel(string name)
        {
            _name = name;
        }

        #endregion

        #region Events

        public event Action Changed;

        #endregion

        #region Properties

        public string Name
        {
            get { return _name; }
        }

        public bool CanReset
        {
            get { return this._canReset; }
            set
            {
                this._canReset = value;
                this.OnPropertyChanged("CanReset");
            }
        }

        public bool CanReload
        {
            get { return this._canReload; }
            set
            {
                this._canReload = value;
                this.OnPropertyChanged("CanReload");
            }
        }

        public ObservableCollection<IConfigPageData> Options
        {
            get { return _optionData; }
        }

        #endregion

        #region Methods

        public void AddOption(IConfigPageData data)
        {
            _optionData.Add(data);
            data.PropertyChanged += DataPropertyChanged;
        }

        public void Reset()
        {
            foreach (var data in _optionData)
            {
                if (data.CanReset)
                {
                    data.Reset();
                }
            }
        }

        /// <summary>
        /// Needs at least one option. When the first option is a mask file, the whole page is
        /// reset, and then only that option reloads, which rereads the mask file through its Value
        /// setter. Otherwise each reloadable option reloads itself.
        /// </summary>
        public void Reload()
        {
            if (_optionData[0].Type == OptionType.MFile)
            {
                this.Reset();
                if (_optionData[0].CanReload())
                {
                    _optionData[0].Reload();
                }
            }
            else
            {
                foreach (var data in _optionData)
                {
                    if (data.CanReload())
                    {
                        data.Reload();
                    }
                }
            }
        }

        public void Clear()
        {
            foreach (var data in _optionData)
            {
                data.Clear();
            }
        }

        public object Clone()
        {
            return new ConfigPageModel(this);
        }

        public void Dispose()
        {
            try
            {
                foreach (var data in _optionData)
                {
                    data.PropertyChanged -= DataPropertyChanged;
                }
            }
            catch
            {
                // Don't care about errors
            }
        }

        private void DataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((this.Changed != null) && (e.PropertyName == "Value"))
            {
                this.Changed();
            }
            else
            {
                // The fields are computed first and the properties are assigned once at the end,
                // so each property raises one change event.
                _canReset = false;
                _canReload = false;
                // The loop stops as soon as both flags are true; if option 0 can reset and option
                // 2 can reload, it ends after option 2.
                for (int c = 0; c < this.Options.Count && (!_canReset || !_canReload); c++)
                {
                    if (this.Options[c].CanReset)
                        _canReset = true;
                    if (this.Options[c].CanReload())
                        _canReload = true;
                }
                this.CanReset = _canReset;
                this.CanReload = _canReload;
            }
        }
        #endregion
    }
}
