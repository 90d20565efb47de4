using ConfigurationManager.MVVM;
using ConfigurationManager.Model;
using ConfigurationManager.Services;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Windows;

namespace ConfigurationManager.ViewModel
{
    /// <summary>
    /// View model for the Main view.
    /// </summary>
    internal class MainWindowViewModel : PropertyNotifyBase
    {
        private readonly ConfigManagerModel _model;
        private OptionsTableControlViewModel _optionsViewModel;

        #region Constructor

        /// <summary>
        /// Construct the view model here.
        /// </summary>
        public MainWindowViewModel()
        {
            // The model must exist before SelectedCADverter is read on the next line, because that
            // getter reads from it.
            _model = new ConfigManagerModel();
            _optionsViewModel = new OptionsTableControlViewModel(SelectedCADverter.ConfigDefinition);
            // This handler is removed again whenever the CADverter changes.
            _optionsViewModel.PageChanged += OnPageChanged;
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Get the list of CADverters in the current product. This is used to
        /// populate the sources combo box.
        /// </summary>
        public List<ICADverter> CADverters
        {
            get { return _model.ConfigurableCADverters; }
        }

        /// <summary>
        /// Get the label to show the number of CADverters in the product.
        /// </summary>
        public string Total
        {
            // Gives a label such as "(Total=12)" for 12 configurable CADverters.
            get { return "(Total=" + _model.ConfigurableCADverters.Count.ToString() + ")"; }
        }

        /// <summary>
        /// Gets or sets the selected CADverter.
        /// </summary>
        public ICADverter SelectedCADverter
        {
            get { return _model.SelectedCADverter; }
            set
            {
                // A null selection, such as a combo box can send while its list is refreshed,
                // keeps the current CADverter instead of clearing it.
                if (value == null)
                {
                    value = _model.SelectedCADverter;
                }
                if (SelectedCADverter != value)
                {
                    // Store the settings for the current options.
                    if (_model.SelectedConfiguration != null && _optionsViewModel.CanReload())
                    {
                        _optionsViewModel.StoreUserOptions(_model.SelectedConfiguration);
                    }

                    // The old options are stored before this line because, until the model
                    // switches, the selected configuration still belongs to the old CADverter.
                    _model.SelectedCADverter = value;

                    // Old view model might need to free up resources.
                    if (_optionsViewModel != null)
                    {
                        // Unsubscribed before Dispose so the replaced table view model can no
                        // longer raise PageChanged into this one.
                        _optionsViewModel.PageChanged -= OnPageChanged;
                        _optionsViewModel.Dispose();
                    }

                    // Set up a new view model for the chosen CADverter.
                    if (value != null)
                    {
                        _optionsViewModel = new OptionsTableControlViewModel(SelectedCADverter.ConfigDefinition);
                        _optionsViewModel.PageChanged += OnPageChanged;
                    }
                    else
                    {
                        _optionsViewModel = null;
                    }
                    // The view binds to OptionsTableViewModel, so it must be told that the
                    // instance was replaced.
                    OnPropertyChanged("OptionsTableViewModel");
                }
            }
        }

        /// <summary>
        /// Gets the collection of option definitions.
        /// </summary>
        public ObservableCollection<UserOptionsModel> OptionDefinitions
        {
            get { return _model.OptionDefinitions; }
        }

        /// <summary>
        /// Gets or sets the user options that are currently selected.
        /// </summary>
        public UserOptionsModel UserOptions
        {
            get { return _model.SelectedConfiguration; }
            set
            {
                // The model is updated first so that CanEditOptions and Description report the new
                // options when their change is raised.
                _model.SelectedConfiguration = value;
                _optionsViewModel.SetUserOptions(value);
                OnPropertyChanged("CanEditOptions");
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Indicates where the current options can be edited.
        /// </summary>
        public bool CanEditOptions
        {
            get { return _model.CanEditOptions; }
        }

        /// <summary>
        /// Get or set the description of the current options.
        /// </summary>
        public string Description 
        { 
            get 
            {
                // With no selected configuration the description shows as empty rather than null.
                return _model.SelectedConfiguration != null ? _model.SelectedConfiguration.Description : string.Empty;
            }
            set
            {
                _model.SelectedConfiguration.Description = value;
            }
        }

        /// <summary>
        /// Get the view model for the options table control.
        /// </summary>
        public object OptionsTableViewModel { get { return _optionsViewModel; } }

        #endregion

        #region Relay Commands


        /// <summary>
        /// Command to create a new set of options.
        /// </summary>
        public RelayCommand NewCommand
        {
            get
            {
                if (_newCommand == null)
                {
                    // Commands are created on first use and cached, so every binding shares one
                    // instance.
                    _newCommand = new RelayCommand(param => this.OnNew());
                }
                return _newCommand;
            }
        }
        private RelayCommand _newCommand;

        /// <summary>
        /// Command to delete the current set of options. This is only available when
        /// the options can be edited.
        /// </summary>
        public RelayCommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    // Delete, copy and clear are enabled only while the model reports the options
                    // as editable.
                    _deleteCommand = new RelayCommand(param => this.OnDelete(),
                                                      param => _model.CanEditOptions);
                }
                return _deleteCommand;
            }
        }
        private RelayCommand _deleteCommand;


        /// <summary>
        /// Command to copy the selected options.
        /// </summary>
        public RelayCommand CopyCommand
        {
            get
            {
                if (_copyCommand == null)
                {
                    _copyCommand = new RelayCommand(p => CopyOptions(),
                                                     p => _model.CanEditOptions);
                }
                return _copyCommand;
            }
        }
        RelayCommand _copyCommand;

        /// <summary>
        /// Clear the settings for the current page or for all pages which are displayed
        /// in the options table.
        /// </summary>
        public RelayCommand ClearCommand
        {
            get 
            {
                if (_clearCommand == null)
                {
                    // Clearing also needs the table view model to have something it can reset.
                    _clearCommand = new RelayCommand(param => this._optionsViewModel.Reset(),
                                                       param => _model.CanEditOptions && _optionsViewModel.CanReset()); 
                }
                return _clearCommand;
            }
        }
        private RelayCommand _clearCommand;

        /// <summary>
        /// Start the help viewer.
        /// </summary>
        public RelayCommand HelpCommand
        {
            get
            {
                if (_helpCommand == null)
                {
                    _helpCommand = new RelayCommand(param => this.ShowHelp(),
                                                      param => _model.HasHelp);
                }
                return _helpCommand;
            }
        }
        private RelayCommand _helpCommand;
        
        /// <summary>
        /// Close the application.
        /// </summary>
        public RelayCommand ExitCommand
        {
            get
            {
                if (_exitCommand == null)
                {
                    _exitCommand = new RelayCommand(p => Application.Current.Shutdown());
                }
                return _exitCommand;
                
            }
        }
        private RelayCommand _exitCommand;

        #endregion

        #region Command Methods

        /// <summary>
        /// Handle the page changed by the options table page selection
        /// </summary>
        private void OnPageChanged()
        {
            // Store the settings of the old page.
            _optionsViewModel.StoreUserOptions(_model.SelectedConfiguration);
            // Saved after the store, so the saved configuration holds the values of the page being
            // left.
            _model.SaveSelectedConfiguration();
        }

        /// <summary>
        /// Create a new set of options.
        /// </summary>
        private void OnNew()
        {
            // The model selects the new options; the table view model and the bindings are then
            // pointed at that selection.
            _model.CreateNewOption();

            // Get the options view model to update the view model for the new options.
            _optionsViewModel.SetUserOptions(_model.SelectedConfiguration);
            OnPropertyChanged("UserOptions");
            OnPropertyChanged("CanEditOptions");
            OnPropertyChanged("Description");
        }

		/// <summary>
		/// Delete the selected options file.
		/// </summary>
        private void OnDelete()
        {
            _model.DeleteOptions();
            // Nothing is selected once the set is gone: the table is cleared and CanEditOptions and
            // Description are raised, then the view is told of the empty selection.
            UserOptions = null;
            OnPropertyChanged("UserOptions");
        }

		/// <summary>
		/// Copy the selected options file.
		/// </summary>
        private void CopyOptions()
        {
            string newName;
            _model.CopyOptions(out newName);
            // The model selects the copy, so the view is told as after New and Delete.
            OnPropertyChanged("UserOptions");
            // The model reports a failed copy by leaving the new name null or empty.
            if (string.IsNullOrEmpty(newName))
            {
                string text = "Error copying current configuration.\n\n";
                DialogService.ShowErrorMessage("Configuration Manager", text);
            }
        }

        /// <summary>
        /// Start the help system.
        /// </summary>
        private void ShowHelp()
        {
            try
            {
                // The help opens through its associated program, so a missing file or a missing
                // association arrives here as an exception and is shown to the user.
                ProcessService.StartProcess(_model.Help);
            }
            catch (Exception ex)
            {
                DialogService.ShowErrorMessage("Translator Help", "The help file could not be displayed.\n\n" + ex.Message);
            }
        }
        #endregion
    }
}
