/*
 * Presents a configuration definition's pages as an options table and opens the matching dialog
 * for each kind of option. Each dialog command takes the option model passed as its parameter and
 * builds a dialog view model from that option's Command, Description or Value. It shows the dialog
 * through DialogService and writes the result back into Value only when the dialog returns true.
 * StoreUserOptions and SetUserOptions copy option values to and from an IUserOptions store by page
 * and option name. The definition's DefinitionChanged event is forwarded as PageChanged, except
 * while SetUserOptions is restoring values, and Dispose detaches that handler.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ConfigurationManager.Model;
using ConfigurationManager.MVVM;
using ConfigurationManager.Services;

namespace ConfigurationManager.ViewModel
{
    internal class OptionsTableControlViewModel : IDisposable
    {
        public event Action PageChanged;

        private readonly IConfigDefinition _config;
        private IConfigPage _selectedPage;
        private string _fileName;
        private bool _isLoading;

        private RelayCommand _menuCommand;
        private RelayCommand _fileCommand;
        private RelayCommand _pathsCommand;
        private RelayCommand _layersCommand;
        private RelayCommand _modelsCommand;
        private RelayCommand _setsCommand;
        private RelayCommand _resetDataCommand;
        private RelayCommand _fileListCommand;
        private RelayCommand _xmlSelectionCommand;
        private RelayCommand _templateListCommand;
 
        /// <summary>
        /// The definition must have at least one page, since the first becomes the selected page.
        /// The subscription made here is removed in Dispose.
        /// </summary>
        public OptionsTableControlViewModel(IConfigDefinition config)
        {
            _config = config;
            _selectedPage = _config.Pages[0];
            _config.DefinitionChanged += OnDefinitionChanged;
        }

        public bool CanEditOptions => false;

        public ObservableCollection<IConfigPage> ConfigPages => _config.Pages;

        /// <summary>
        /// OnSets reads the CatMod option from this page, so the selected page decides which model
        /// value a set dialog uses. No change notification is raised on set.
        /// </summary>
        public IConfigPage SelectedPage {
            get => _selectedPage;
            set { _selectedPage = value;  }
        }

        public ICommand ResetDataCommand {
            get {
                if (null == _resetDataCommand)
                    _resetDataCommand = new RelayCommand(param => OnResetData(param));

                return _resetDataCommand;
            }
        }

        public ICommand FileListCommand {
            get {
                if (null == _fileListCommand)
                    _fileListCommand = new RelayCommand(param => OnFileList(param));

                return _fileListCommand;
            }
        }

        public ICommand XmlSelectionCommand {
            get {
                if (null == _xmlSelectionCommand)
                    _xmlSelectionCommand = new RelayCommand(param => OnXMLSelection(param));

                return _xmlSelectionCommand;
            }
        }

        public ICommand TemplateListCommand {
            get {
                if (null == _templateListCommand)
                    _templateListCommand = new RelayCommand(param => OnTemplateList(param));

                return _templateListCommand;
            }
        }

        public ICommand MenuCommand {
            get {
                if (_menuCommand == null)
                    _menuCommand = new RelayCommand(param => OnMenu(param));

                return _menuCommand;
            }
        }

        public ICommand FileCommand {
            get {
                if (null == _fileCommand)
                    _fileCommand = new RelayCommand(param => OnFile(param));

                return _fileCommand;
            }
        }

        public ICommand PathsCommand {
            get {
                if (null == _pathsCommand)
                    _pathsCommand = new RelayCommand(param => OnPaths(param));

                return _pathsCommand;
            }
        }

        public ICommand LayersCommand {
            get {
                if (null == _layersCommand)
                    _layersCommand = new RelayCommand(param => OnLayers(param));

                return _layersCommand;
            }
        }

        /// <summary>
        /// Models and Sets use HasInputFile as their can-execute test, so they need a path from
        /// SetInputFile that names an existing file.
        /// </summary>
        public ICommand ModelsCommand {
            get {
                if (null == _modelsCommand)
                    _modelsCommand = new RelayCommand(param => OnModels(param), param => HasInputFile());

                return _modelsCommand;
            }
        }

        public ICommand SetsCommand {
            get {
                if (null == _setsCommand)
                    _setsCommand = new RelayCommand(param => OnSets(param), param => HasInputFile());

                return _setsCommand;
            }
        }

        /// <summary>
        /// Exceptions while detaching the handler are ignored.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _config.DefinitionChanged -= OnDefinitionChanged;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The path is only stored here. HasInputFile checks later whether it exists, and the
        /// Models and Sets dialogs receive it.
        /// </summary>
        public void SetInputFile(string fileName)
        {
            _fileName = fileName;
        }

        /*
         *     Public methods
        */
        public bool CanReset()
        {
            // Returns true as soon as any page reports it can reset, and false when every page
            // says no.
            foreach (var page in _config.Pages)
                if (page.CanReset)
                    return true;
            return false;
        }

        public bool CanReload()
        {
            foreach (var page in _config.Pages)
                if (page.CanReload)
                    return true;
            return false;
        }

        public void Reset()
        {
            // Reset and Reload act on every page in turn, whatever CanReset or CanReload report.
            foreach (var page in _config.Pages)
                page.Reset();
        }

        public void Reload()
        {
            foreach (var page in _config.Pages)
                page.Reload();
        }

        /// <summary>
        /// Rebuilds options from scratch, writing only pages that can reset. A page whose first
        /// option is an MFile stores just that first option and saves its mask file. Other pages
        /// store each enabled, resettable option under its trimmed name. If saving a mask file
        /// throws, an error is shown and false is returned, and options keep whatever was added
        /// before the failure.
        /// </summary>
        public bool StoreUserOptions(IUserOptions options)
        {
            options.Clear();

            foreach (var page in _config.Pages)
            {
                if (page.CanReset)
                {
                    var pageItem = options.AddPage(page.Name);

                    if (page.Options[0].Type == OptionType.MFile)
                    {
                        if (page.Options[0].CanReset)
                            options.AddData(pageItem, page.Options[0].Name, page.Options[0].CommandValue());

                        try {
                            page.Options[0].SaveMaskFile();
                        } catch(Exception e) {
                            DialogService.ShowErrorMessage("File Error", "Failed to save Mask file data for: " + options.Name + "\n" + e.Message);
                            return false;
                        }
                    }
                    else
                    {
                        // The foreach cast requires every option on the page to be a
                        // ConfigPageDataModel; another option type would throw here.
                        foreach (ConfigPageDataModel option in page.Options)
                        {
                            if (option.IsEnabled && option.CanReset)
                                options.AddData(pageItem, option.Name.Trim(), option.CommandValue());
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Clears every page and then, if options is not null, applies the stored values; a null
        /// options leaves all pages cleared.
        /// </summary>
        public void SetUserOptions(IUserOptions options)
        {
            // While this is set, any DefinitionChanged raised during the restore is not forwarded
            // as PageChanged. The finally block resets it even on the early return or an
            // exception.
            _isLoading = true;
            try
            {
                foreach (var page in _config.Pages)
                    page.Clear();

                if (null == options)
                    return;

                foreach (var pageItem in options.Pages)
                {
                    IConfigPage page;
                    try
                    {
                        // Single demands exactly one page with that name; none or several throw,
                        // and the stored page is logged and skipped.
                        page = _config.Pages.Where(p => p.Name == pageItem.Name).Single();
                    }
                    catch
                    {
                        LogService.Warning("Failed to located option page: " + pageItem.Name);
                        continue;
                    }
                    foreach (var data in pageItem.Data)
                    {
                        try
                        {
                            // Option names are compared trimmed on both sides, matching the
                            // trimmed names StoreUserOptions writes. A missing or duplicated name,
                            // or an exception from the setter, lands in the catch, while a false
                            // return from SetValueFromCommand logs a separate warning. Either way,
                            // the next value is still tried.
                            if (!page.Options.Where(d => d.Name.Trim() == data.Name.Trim()).Single().SetValueFromCommand(data.Command))
                                LogService.Warning("Failed to set configuration option: " + data.Name + "=" + data.Command);
                        }
                        catch
                        {
                            LogService.Warning("Failed to set user option '" + data.Name + "' in page: " + pageItem.Name);
                        }
                    }
                }

            }
            finally
            {
                _isLoading = false;
            }
        }

        #region Command
        /// <summary>
        /// Resets only the clicked option; parameters of other types do nothing.
        /// </summary>
        private void OnResetData(object param)
        {
            if (param is ConfigPageDataModel)
                (param as ConfigPageDataModel).Reset();
        }

        private void OnFileList(object param)
        {
            var dataModel = param as ConfigPageDataModel;

            var model = new ConfigFileListViewModel(dataModel.Command, dataModel.Description, dataModel.Value);
            var result = DialogService.ShowDialog(this, model);
            // Only an explicit true result updates the value; false or null leaves it unchanged.
            // The same check guards every dialog below.
            if (result.HasValue && result == true)
                dataModel.Value = model.ListFile;
        }

        private void OnTemplateList(object param)
        {
            var dataModel = param as ConfigPageDataModel;

            var model = new ConfigTemplateListViewModel(dataModel.Command, dataModel.Description, dataModel.Value);
            var result = DialogService.ShowDialog(this, model);
            if (result.HasValue && result == true)
                dataModel.Value = model.TemplateListFile;
        }

        private void OnXMLSelection(object param)
        {
            var dataModel = param as ConfigPageDataModel;

            // If building the selection model from the current value or showing the dialog fails,
            // the user sees an error and the value is left unchanged.
            try
            {
                var model = new ConfigXMLSelectionViewModel(new ConfigXMLSelectionModel(dataModel.Value));
                var result = DialogService.ShowDialog(this, model);
                if (result.HasValue && result == true)
                    dataModel.Value = model.TemplateFile;
            }
            catch (Exception ex)
            {
                DialogService.ShowErrorMessage("XML Selection", "The configuration option cannot be set at this time.\n\n" + ex.Message);
            }
        }

        private bool HasInputFile()
        {
            return null != _fileName && System.IO.File.Exists(_fileName);
        }

        private void OnMenu(object param)
        {
            if (param is ConfigPageDataModel)
            {
                var dataModel = param as ConfigPageDataModel;

                // The dialog lists item names in item order, and the current Value is split on ','
                // to pre-tick names. With items A,B,C and Value "C,A", A and C start ticked, and
                // an unchanged OK writes back "A,C".
                var menu = new string[dataModel.Items.Count];
                for (var i = 0; i < dataModel.Items.Count; i++)
                    menu[i] = dataModel.Items[i].Name;

                var model = new OptionMenuViewModel(dataModel.Name, menu, null ==  dataModel.Value ? new string[0] : dataModel.Value.Split(','));
                var result = DialogService.ShowDialog(this, model);
                if (result.HasValue && result == true)
                    dataModel.Value = string.Join(",", model.GetChoices());
            }
        }

        private void OnFile(object param)
        {
            if (param is ConfigPageDataModel)
            {
                var dataModel = param as ConfigPageDataModel;

                var value = dataModel.Value;
                // File and MFile use an open-file dialog with extra arguments, WFile a save
                // dialog, RFile a different open-file overload, and Path a folder browser; other
                // option types do nothing. value is passed by ref and copied back only when the
                // dialog returns true.
                if (dataModel.Type == OptionType.File || dataModel.Type == OptionType.MFile)
                {
                    var result = DialogService.ShowOpenFileDialog(dataModel.Description, ref value, false, null);
                    if (result.HasValue && result == true)
                        dataModel.Value = value;
                }
                else if (dataModel.Type == OptionType.WFile)
                {
                    var result = DialogService.ShowSaveFileDialog(dataModel.Description, ref value, null);
                    if (result.HasValue && result == true)
                        dataModel.Value = value;
                }
                else if (dataModel.Type == OptionType.RFile)
                {
                    var result = DialogService.ShowOpenFileDialog(dataModel.Description, ref value, null);
                    if (result.HasValue && result == true)
                        dataModel.Value = value;
                }
                else if (dataModel.Type == OptionType.Path)
                {
                    var result = DialogService.ShowBrowsePathDialog(dataModel.Description, ref value);
                    if (result.HasValue && result == true)
                        dataModel.Value = value;
                }
            }
        }

        private void OnPaths(object param)
        {
            if (param is ConfigPageDataModel)
            {
                var dataModel = param as ConfigPageDataModel;

                // The current Value seeds the dialog; on OK the returned paths are stored joined
                // with ';'.
                var model = new SearchPathsViewModel(dataModel.Value);
                var result = DialogService.ShowDialog(this, model);
                if (result.HasValue && result == true)
                    dataModel.Value = String.Join(";", model.GetPaths());
            }
        }

        private void OnLayers(object param)
        {
            if (param is ConfigPageDataModel)
            {
                var dataModel = param as ConfigPageDataModel;

                // The option's Command is passed as the layer range, so it must be a "min,max"
                // pair that MaskLayersViewModel can parse. Value is the layer setting it reads and
                // GetLayers rewrites.
                var model = new MaskLayersViewModel(dataModel.Command, dataModel.Value);
                var result = DialogService.ShowDialog(this, model);
                if (result.HasValue && result == true)
                    dataModel.Value = model.GetLayers();
            }
        }

        private void OnModels(object param)
        {
            if (param is ConfigPageDataModel)
            {
                var dataModel = param as ConfigPageDataModel;

                // Relies on the input file from SetInputFile; this runs behind the command whose
                // can-execute test is HasInputFile.
                var model = new CatiaFileViewModel(_fileName, dataModel.Value);
                var result = DialogService.ShowDialog(this, model);
                if (result.HasValue && result == true)
                    dataModel.Value = model.GetModel().ToString();
            }
        }

        private void OnSets(object param)
        {
            if (param is ConfigPageDataModel)
            {
                // The first CatMod option on the selected page supplies the models value; if the
                // page has none, "1" is used.
                var models = "1";
                foreach (ConfigPageDataModel page in _selectedPage.Options)
                {
                    if (page.Type == OptionType.CatMod)
                    {
                        models = page.Value;
                        break;
                    }
                }

                var dataModel = param as ConfigPageDataModel;
                var model = new CatiaFileViewModel(_fileName, models, dataModel.Value);
                var result = DialogService.ShowDialog(this, model);
                if (result.HasValue && result == true)
                    dataModel.Value = model.GetSets();
            }
        }
        #endregion

        #region Event Handlers
        private void OnDefinitionChanged()
        {
            // Events during SetUserOptions are dropped, so restoring saved values does not raise
            // PageChanged.
            if (false == _isLoading)
            {
                if (null != PageChanged)
                    PageChanged();
            }
        }
        #endregion
    }
}
