using ConfigurationManager.MVVM;
using ConfigurationManager.Services;

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;

namespace ConfigurationManager.ViewModel
{
    /// <summary>
    /// The view model for the search paths dialog.
    /// </summary>
    class SearchPathsViewModel : PropertyNotifyBase, IDataErrorInfo
    {
        #region Local Data

        private readonly ObservableCollection<string> _searchPaths = new ObservableCollection<string>();
        private RelayCommand _fileCommand;
        private RelayCommand _addCommand;
        private RelayCommand _removeCommand;
        private RelayCommand _okCommand;
        private bool? _dialogResult;
        private string _selectedPath;
        private bool _useSearchFile;
        private string _searchFile;

        private string _lastPath;

        #endregion

        #region Constructor

        /// <summary>
        /// Construct a view model dependent upon the search path strings.
        /// </summary>
        /// <param name="paths"></param>
        public SearchPathsViewModel(string paths)
        {
            // If just one file is given, look at the search file, 
            // otherwise edit the path list directly
            if (string.IsNullOrWhiteSpace(paths))
            {
                // Blank or null input gives an empty list that is edited directly.
                _useSearchFile = false;
            }
            else if (paths.Contains(Path.PathSeparator.ToString()) || Directory.Exists(paths))
            {
                // A string that holds the path separator (';' on Windows), or that names an
                // existing folder, is a folder list. "C:\a;C:\b" gives two entries, and a trailing
                // separator adds an empty one.
                _useSearchFile = false;
                foreach (var path in paths.Split(Path.PathSeparator))
                {
                    _searchPaths.Add(path);
                }
            }
            else
            {
                // Anything else is the name of a search file. SearchFile is set first, and its
                // setter loads the paths when that file exists.
                SearchFile = paths;
                _useSearchFile = true;
            }
            // Starting folder for the first browse in OnAdd.
            _lastPath = Environment.CurrentDirectory;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get or set the result of the dialog.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                OnPropertyChanged("DialogResult");
            }
        }

        /// <summary>
        /// Get the search paths that are displayed in the list box.
        /// </summary>
        public ObservableCollection<string> SearchPaths
        {
            get { return _searchPaths; }
        }

        /// <summary>
        /// Get or set the selected path.
        /// </summary>
        public string SelectedPath
        {
            get { return _selectedPath; }
            set
            {
                _selectedPath = value;
                OnPropertyChanged("SelectedPath");
            }
        }

        /// <summary>
        /// Get or set a value indicating whether the search path are
        /// to be taken from a file.
        /// </summary>
        public bool UseSearchFile
        {
            get { return _useSearchFile; }
            set
            {
                if (_useSearchFile != value)
                {
                    _useSearchFile = value;
                    OnPropertyChanged("UseSearchFile");
                }
            }
        }

        /// <summary>
        /// Get or set the name of the file that holds a list of pathnames.
        /// </summary>
        public string SearchFile
        {
            get { return _searchFile; }
            set
            {
                _searchFile = value;
                // Loading replaces the list. If the file does not exist, the current list stays,
                // and OnOK would then write that list into the new file.
                if (File.Exists(_searchFile))
                {
                    LoadSearchFile();
                }
                OnPropertyChanged("SearchFile");
            }
        }

        #endregion

        #region Public Commands

        /// <summary>
        /// Command to add a new path to the list.
        /// </summary>
        public ICommand AddCommand
        {
            get
            {
                if (_addCommand == null)
                {
                    _addCommand = new RelayCommand(param => this.OnAdd());
                }
                return _addCommand;
            }
        }

        /// <summary>
        /// Command to remove a path from the list.
        /// </summary>
        public ICommand RemoveCommand
        {
            get 
            {
                if (_removeCommand == null)
                {
                    _removeCommand = new RelayCommand(param => this.OnRemove(),
                                                      param => _selectedPath != null);
                }
                return _removeCommand; 
            }
        }

        /// <summary>
        /// Command to browse for a search path file.
        /// </summary>
        public ICommand FileCommand
        {
            get 
            {
                if (_fileCommand == null)
                {
                    _fileCommand = new RelayCommand(param => this.OnFile());
                }
                return _fileCommand;
            }
        }

        /// <summary>
        /// Command to close the dialog.
        /// </summary>
        public ICommand OKCommand
        {
            get 
            {
                if (_okCommand == null)
                {
                    _okCommand = new RelayCommand(param => this.OnOK());
                }
                return _okCommand;
            }
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Get the paths as a single string.
        /// </summary>
        /// <returns></returns>
        public string GetPaths()
        {
            if (_useSearchFile)
            {
                return _searchFile;
            }
            // This reverses the constructor's parsing: file mode gives the file name, and list
            // mode gives the folders joined by the separator. A list of one folder has no
            // separator, so on reopening it is read as a list only while that folder exists.
            return string.Join(Path.PathSeparator.ToString(), _searchPaths);
        }

        #endregion

        #region Private Command Methods

        /// <summary>
        /// Add a path to the list.
        /// </summary>
        private void OnAdd()
        {
            var tempPath = _lastPath;
            var retVal = DialogService.ShowBrowsePathDialog("Select Existing Path", ref tempPath);
            if (retVal == true)
            {
                _searchPaths.Add(tempPath);
                // The next browse starts in the parent of the chosen folder. Duplicate entries are
                // not checked.
                _lastPath = Path.GetDirectoryName(tempPath);
            }

        }

        /// <summary>
        /// Remove the selected path
        /// </summary>
        private void OnRemove()
        {
            // IndexOf finds the first match, so with duplicate entries the first copy is the one
            // removed.
            var index = _searchPaths.IndexOf(_selectedPath);
            _searchPaths.RemoveAt(index);

            if (_searchPaths.Count > 0)
            {
                // Keeps the selection at the same position, or moves it to the new last entry when
                // the last one was removed: removing index 2 of 3 selects index 1.
                if (index == _searchPaths.Count)
                {
                    index--;
                }
                SelectedPath = _searchPaths[index];
            }
        }

        /// <summary>
        /// Display a dialog to select the search path file.
        /// </summary>
        private void OnFile()
        {
            var tempName = _searchFile;
            var retVal = DialogService.ShowOpenFileDialog("Select Search Path File", ref tempName);

            // If the name is OK then set it on the view model.
            if (retVal == true)
                SearchFile = tempName;
        }

        /// <summary>
        /// Close the dialog
        /// </summary>
        private void OnOK()
        {
            // The file is written only in file mode; in list mode the caller reads the list
            // through GetPaths.
            if (_useSearchFile)
            {
                SaveSearchFile();
            }
            DialogResult = true;
        }

        #endregion

        #region IDataErrorInfo Support

        /// <summary>
        /// Gets any error message.
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// Returns the error associated with the SearchFile property
        /// </summary>
        /// <param name="propertyName">The name of the property for which an error is being queried</param>
        /// <returns>The error message associated with the property; null if the property value is valid</returns>
        public string this[string propertyName]
        {
            get
            {
                var result = null as string;
                // Only SearchFile is validated, and only while file mode is on; every other
                // property reports no error.
                if (propertyName == "SearchFile" && _useSearchFile)
                {
                    if (string.IsNullOrWhiteSpace(_searchFile))
                    {
                        result = "Specify the full name for the search path file.";
                    }
                    else if (Directory.Exists(_searchFile) || (!File.Exists(_searchFile) && !Directory.Exists(Path.GetDirectoryName(_searchFile)))) 
                    {
                        // A folder name is rejected, and so is a file that neither exists nor lies
                        // in an existing folder. A new file in an existing folder is accepted
                        // because SaveSearchFile creates it.
                        result = "The file name entered is not valid";
                    }
                }

                // Error is updated as a side effect of the validation query and is raised only
                // when its text changes.
                if (Error != result)
                {
                    Error = result;
                    OnPropertyChanged("Error");
                }
                return result;
            }
        }

        #endregion

        #region File Support Methods

        /// <summary>
        /// Load the search paths from the search path file.
        /// </summary>
        private void LoadSearchFile()
        {
            if (File.Exists(_searchFile))
            {
                // The list is cleared only once the file is known to exist.
                _searchPaths.Clear();

                using (var file = new FileStream(_searchFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var tr = new StreamReader(file))
                {
                    string line;
                    while ((line = tr.ReadLine()) != null)
                    {
                        // Blank lines are skipped, so they never come back as empty entries.
                        if (!String.IsNullOrWhiteSpace(line))
                        {
                            _searchPaths.Add(line);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Save the search paths to the search path file.
        /// </summary>
        private void SaveSearchFile()
        {
            // FileMode.Create replaces any existing content. I/O errors are not caught here and
            // reach the caller of OnOK.
            using (var file = new FileStream(_searchFile, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var tw = new StreamWriter(file))
            {
                foreach (string searchPath in _searchPaths)
                {
                    tw.WriteLine(searchPath);
                }
            }
        }

        #endregion
    }
}
