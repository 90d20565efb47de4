/*
 * Holds the editing state for the configuration manager: the list of configurable translators
 * taken from the translator service, the selected translator's option sets copied into an
 * observable collection, and the currently selected option set. Changing the selected translator
 * first runs SaveChanges, which writes the edited, non-read-only sets back into the old
 * translator's ConfigOptions, and then refills the collection from the new translator. Create,
 * copy and delete keep three things in step: the observable collection, the translator's
 * ConfigOptions list, and each set's own Save or Remove. Delete, create, save and Help use the
 * selected translator or set without a null check, so one must be selected first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ConfigurationManager.Services;

namespace ConfigurationManager.Model
{
    internal class ConfigManagerModel
    {
        #region Members

        /// <summary>
        /// Bound list shown to the user, filled from the selected translator's ConfigOptions; it
        /// can differ from that list until SaveChanges brings them back in line.
        /// </summary>
        private readonly ObservableCollection<UserOptionsModel> _optionDefinitions = new ObservableCollection<UserOptionsModel>();
        /// <summary>
        /// Direct translators come first, then read legs, then write legs, in the order the service
        /// returns them; the list is fixed after construction.
        /// </summary>
        private readonly List<ICADverter> _configurableCADverters;
        private ICADverter _selectedCadverter;
        private UserOptionsModel _selectedDefinition;

        #endregion

        #region Constructors

        public ConfigManagerModel()
        {
            _configurableCADverters = new List<ICADverter>(TranslatorService.Instance.DirectTranslators.Concat(TranslatorService.Instance.ReadLegs).Concat(TranslatorService.Instance.WriteLegs));
            // First() throws if the service reports no translators at all. The setter runs here
            // with _selectedCadverter still null, so SaveChanges returns true at once.
            this.SelectedCADverter = _configurableCADverters.First();
        }

        #endregion
        
        #region Properties

        public List<ICADverter> ConfigurableCADverters
        {
            get { return _configurableCADverters; }
        }

        public ICADverter SelectedCADverter
        {
            get { return _selectedCadverter; }
            set
            {
                // Assigning the same translator again does nothing; otherwise pending edits are
                // saved first (SaveChanges returns true on every path) and the bound list is
                // rebuilt.
                if (!ReferenceEquals(_selectedCadverter, value) && SaveChanges())
                {
                    _selectedCadverter = value;
                    _optionDefinitions.Clear();
                    if (_selectedCadverter != null)
                    {
                        foreach (UserOptionsModel def in _selectedCadverter.ConfigOptions)
                        {
                            _optionDefinitions.Add(def);
                        }
                        // With an empty option list, or a null translator, the previous
                        // _selectedDefinition is left in place rather than cleared.
                        if (_optionDefinitions.Count > 0)
                        {
                            _selectedDefinition = _optionDefinitions[0];
                        }
                    }
                }
            }
        }

        public ObservableCollection<UserOptionsModel> OptionDefinitions
        {
            get { return _optionDefinitions; }
        }

        public UserOptionsModel SelectedConfiguration
        {
            get { return _selectedDefinition; }
            set
            {
                _selectedDefinition = value;
            }
        }

        public bool CanEditOptions
        {
            // Editing is blocked when nothing is selected, for the built-in "<default>" set, and
            // for read-only sets.
            get { return (_selectedDefinition != null) && (_selectedDefinition.Name != "<default>") && !_selectedDefinition.IsReadOnly; }
        }

        public bool HasHelp
        {
            // Help itself has no null check, so callers test HasHelp before reading it.
            get { return _selectedCadverter != null && !string.IsNullOrEmpty(_selectedCadverter.ConfigDefinition.Help); }
        }

        public string Help
        {
            get { return _selectedCadverter.ConfigDefinition.Help; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Removes the set from the translator list, then calls its own Remove, then drops it from
        /// the bound list; _selectedDefinition still refers to the removed set afterwards.
        /// </summary>
        public void DeleteOptions()
        {
            _selectedCadverter.ConfigOptions.Remove(_selectedDefinition);

            _selectedDefinition.Remove();
            _optionDefinitions.Remove(_selectedDefinition);
        }

        public void CreateNewOption()
        {
            // The service supplies a name that does not clash with existing sets, starting from
            // "New Option".
            var name = TranslatorService.Instance.GetValidUserConfigName("New Option");
            var options = new UserOptionsModel(_selectedCadverter.ConfigDefinition.Name, name, "");
            // The new set is saved and registered with the translator straight away, so it exists
            // even if the user switches translators without editing it.
            _optionDefinitions.Add(options);
            _selectedDefinition = options;
            options.Save();
            _selectedCadverter.ConfigOptions.Add(options);
        }

        /// <summary>
        /// copiedName receives the unique name of the copy, or an empty string when no translator
        /// is selected.
        /// </summary>
        public void CopyOptions(out string copiedName)
        {
            var cadverter = _selectedCadverter;
            if (cadverter != null)
            {
                copiedName = TranslatorService.Instance.GetValidUserConfigName(_selectedDefinition.Name + " - Copy");
                var options = new UserOptionsModel(cadverter.ConfigDefinition.Name, copiedName, _selectedDefinition.Description);
                // Copy data items to new user options
                int count = _selectedDefinition.Pages.Count;
                // Pages are walked in the translator definition's order, not the source set's
                // order. A page is created only when its matching source page has at least one
                // data item, and source pages whose names are absent from the definition are not
                // copied.
                foreach (var defPage in cadverter.ConfigDefinition.Pages)
                {
                    IPageItem page = null;
                    for (int c = 0; c < count; c++)
                    {
                        if (_selectedDefinition.Pages[c].Name == defPage.Name)
                        {
                            foreach (var item in _selectedDefinition.Pages[c].Data)
                            {
                                if (page == null)
                                {
                                    page = options.AddPage(defPage.Name);
                                }
                                options.AddData(page, item.Name, item.Command);
                            }
                            // Only the first source page with a matching name is copied.
                            break;
                        }
                    }
                }
                // Create it on disk
                _optionDefinitions.Add(options);
                _selectedDefinition = options;
                options.Save();
                cadverter.ConfigOptions.Add(options);
            }
            else
            {
                copiedName = string.Empty;
            }
        }

        public void SaveSelectedConfiguration()
        {
            _selectedDefinition.Save();
        }

        /// <summary>
        /// Rebuilds the translator's ConfigOptions from the bound list. It removes non-read-only
        /// entries from the end down to index 1, always keeping index 0, then saves and appends
        /// every non-default, non-read-only set.
        /// </summary>
        private bool SaveChanges()
        {
            if (_selectedCadverter == null)
            {
                return true;
            }

            // Remove all non-readonly settings and readd them, creating new files as needed

            // Clean up old settings (keep the default)
            for (int c = _selectedCadverter.ConfigOptions.Count - 1; c > 0; c--)
            {
                // IsReadOnly is read from the bound list at the same index c as the translator
                // entry being removed, so this relies on both lists holding the same order.
                if (!OptionDefinitions[c].IsReadOnly)
                {
                    _selectedCadverter.ConfigOptions[c].Remove();
                    _selectedCadverter.ConfigOptions.RemoveAt(c);
                }
            }

            // Add settings that are not readonly
            foreach (var configOption in _optionDefinitions)
            {
                // Skipping read-only sets matches the removal loop above, which left them in the
                // translator list.
                if ((configOption.Name != "<default>") && !configOption.IsReadOnly)
                {
                    // Save to disk
                    configOption.Save();
                    _selectedCadverter.ConfigOptions.Add(configOption);
                }
            }

            return true;
        }
        #endregion
    }
}
