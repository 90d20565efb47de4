/*
 * Lets the user pick a template directory and select one or more XML templates from it through a
 * dialog. The model holds the path and supplies both the template list and the final selection
 * string. Changing TemplatePath writes it to the model, then refills XMLFiles, and sets IsValid to
 * whether any template was found. Apply needs at least one checked file; it stores the model's
 * selection in TemplateFile and closes the dialog.
 */
namespace ConfigurationManager.ViewModel
{
   #region Using Directives
   using ConfigurationManager.Model;
   using ConfigurationManager.MVVM;
   using ConfigurationManager.Services;
   using System.Collections.ObjectModel;
   using System.ComponentModel;
   #endregion

   class ConfigXMLSelectionViewModel : PropertyNotifyBase, IDataErrorInfo
   {
      #region Class Data Members

      private readonly ConfigXMLSelectionModel _model;
      private readonly ObservableCollection<SelectableName> _xmlFiles = new ObservableCollection<SelectableName>();

      private bool? _dialogResult;
      private RelayCommand _templatePathCommand;
      private RelayCommand _applyCommand;
      #endregion

      #region Construction
      public ConfigXMLSelectionViewModel(ConfigXMLSelectionModel model)
      {
         _model = model;
         // Loads the list for the model's initial path, so IsValid is correct before the view
         // binds.
         RefreshFiles();
      }
      #endregion


      #region Properties
      public string Error
      {
         get { return this["TemplatePath"]; }
      }

      public string this[string propertyName]
      {
         get
         {
            string message = "";
            if (propertyName == "TemplatePath" && !IsValid)
            {
               message = "The path is not a valid template directory";
            }
            return message;
         }
      }
      public bool? DialogResult
      {
         get { return _dialogResult; }

         set
         {
            _dialogResult = value;
            OnPropertyChanged("DialogResult");
         }
      }

      public string TemplateFile { get; private set; }
      public string TemplatePath
      {
         get
         {
            return _model.TemplatePath;
         }

         set
         {
            // Assigning an unchanged path does nothing, so confirming the browse dialog without a
            // change does not reload.
            if (_model.TemplatePath != value)
            {
               _model.TemplatePath = value;
               // The refresh runs before the change notification, so the validation indexer reads
               // the new IsValid when the view re-queries it.
               RefreshFiles();
               OnPropertyChanged("TemplatePath");
            }
         }
      }
        /// <summary>
        /// Has no change notification of its own; the view picks it up through the validation that
        /// follows the TemplatePath notification.
        /// </summary>
        public bool IsValid { get; private set; }

      public ObservableCollection<SelectableName> XMLFiles
      {
         get { return _xmlFiles; }
      }

      public RelayCommand TemplatePathCommand
      {
         get
         {
            if (_templatePathCommand == null)
            {
               _templatePathCommand = new RelayCommand(p => SelectTemplatePath());
            }
            return _templatePathCommand;
         }
      }
      public RelayCommand ApplyCommand
      {
         get
         {
            if (_applyCommand == null)
            {
               _applyCommand = new RelayCommand(p => OnApply(), p => { return CanApply(); });
            }
            return _applyCommand;
         }
      }
      #endregion

      #region Methods
      /// <summary>
      /// Refills the list from the model. A directory with no templates leaves it empty, which
      /// makes IsValid false and shows the path error.
      /// </summary>
      private void RefreshFiles()
      {
         _xmlFiles.Clear();
         foreach (var f in _model.GetTemplateFiles())
         {
            _xmlFiles.Add(f);
         }
         IsValid = _xmlFiles.Count > 0;
      }

      private void SelectTemplatePath()
      {
         string path = TemplatePath;

         if (DialogService.ShowBrowsePathDialog("Select the Template Path", ref path) == true)
         {
            TemplatePath = path;
         }
      }

      /// <summary>
      /// True as soon as any file is checked.
      /// </summary>
      private bool CanApply()
      {
         foreach (var f in _xmlFiles)
         {
            if (f.IsSelected)
            {
               return true;
            }
         }
         return false;
      }

      private void OnApply()
      {
         // The model turns the checked entries into the stored selection string.
         TemplateFile = _model.GetTemplateSelection(_xmlFiles);
         DialogResult = true;
      }
      #endregion
   }
}
