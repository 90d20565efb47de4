/*
 * Edits a text list file that pairs file names with optional descriptions, for use in a dialog.
 * Assigning ListFile validates the path and, if the file exists, reloads the Files collection from
 * it. Entries are added, removed and re-pointed through commands. Apply is enabled only while the
 * path is valid and no entry reports an error; it rewrites the file as name/description line pairs
 * and closes the dialog. Path validity is reported through IDataErrorInfo under the "ListFile"
 * key.
 */
namespace ConfigurationManager.ViewModel
{
   #region Using Directives
   using ConfigurationManager.Model;
   using ConfigurationManager.MVVM;
   using ConfigurationManager.Services;
   using System.Collections.ObjectModel;
   using System.ComponentModel;
   using System.IO;
   using System.Windows;
   #endregion

   class ConfigFileListViewModel : PropertyNotifyBase, IDataErrorInfo
   {
      #region Class Data Members

      private readonly string _description;

      private readonly ObservableCollection<FileNameDescription> _files = new ObservableCollection<FileNameDescription>();

      private bool? _dialogResult;
      private RelayCommand _fileCommand;
      private RelayCommand _addCommand;
      private RelayCommand _removeCommand;
      private RelayCommand _selectFileCommand;
      private RelayCommand _applyCommand;
      private string _listFile;
      private bool _isValid;
      private FileNameDescription _selectedFile;

      #endregion

      #region Construction
      public ConfigFileListViewModel(string command, string description, string fileName)
      {
         _description = description;
         // The path is assigned through the property, not the field, so validation and loading
         // run. Without a name, a unique file name based on filelist.txt in the application data
         // folder is used.
         ListFile = !string.IsNullOrEmpty(fileName) ? fileName : FileService.GetUniqueFileName(Path.Combine(Settings.AppDataPath, "filelist.txt"));
      }
      #endregion

      #region Properties
      public string Error
      {
         get { return this["ListFile"]; }
      }

      public string this[string propertyName]
      {
         get
         {
            string message = "";
            if (propertyName == "ListFile" && !IsValid)
            {
               message = "The path is not valid";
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
      public string ListFile
      {
         get { return _listFile; }

         set
         {
            _listFile = value;
            // A path counts as valid if the file exists, or if its directory exists so that Apply
            // can create the file there.
            IsValid = File.Exists(_listFile) || Directory.Exists(Path.GetDirectoryName(_listFile));

            if (File.Exists(_listFile))
            {
               LoadListFile();
            }
            OnPropertyChanged("ListFile");
         }
      }
      public bool IsValid
      {
         get { return _isValid; }

         set
         {
            _isValid = value;
            OnPropertyChanged("IsValid");
         }
      }
      public ObservableCollection<FileNameDescription> Files
      {
         get { return _files; }
      }
      public FileNameDescription SelectedFile
      {
         get { return _selectedFile; }

         set
         {
            _selectedFile = value;
            OnPropertyChanged("SelectedFile");
         }
      }

      public RelayCommand FileCommand
      {
         get
         {
            if (_fileCommand == null)
            {
               _fileCommand = new RelayCommand(p => OpenListFile());
            }
            return _fileCommand;
         }
      }
      public RelayCommand AddCommand
      {
         get
         {
            if (_addCommand == null)
            {
               _addCommand = new RelayCommand(p => OnAdd());
            }
            return _addCommand;
         }
      }
      public RelayCommand RemoveCommand
      {
         get
         {
            if (_removeCommand == null)
            {
               _removeCommand = new RelayCommand(p => OnRemove(), p => { return _selectedFile != null; });
            }
            return _removeCommand;
         }
      }
      public RelayCommand SelectFileCommand
      {
         get
         {
            if (_selectFileCommand == null)
            {
               _selectFileCommand = new RelayCommand(p => SelectFile(p as FileNameDescription));
            }
            return _selectFileCommand;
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

      private void OpenListFile()
      {
         string fileName = _listFile;

         if (DialogService.ShowOpenFileDialog(_description, ref fileName, false) == true)
         {
            ListFile = fileName;
         }
      }
      /// <summary>
      /// A line starts a new entry if the previous line was a description or if it names an
      /// existing file; otherwise it becomes the current entry's description. Example: "a.txt",
      /// "first", "b.txt", "c.txt" with b and c on disk gives a/"first", b/"", c/"". If c did not
      /// exist, it would become b's description.
      /// </summary>
      private void LoadListFile()
      {
         if (File.Exists(_listFile))
         {
            string line;
            string fileName = string.Empty;
            string description = string.Empty;
            bool readNewFile = true;

            _files.Clear();
            using (FileStream stream = new FileStream(_listFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
               using (StreamReader reader = new StreamReader(stream))
               {
                  while ((line = reader.ReadLine()) != null)
                  {
                     if (readNewFile || (!string.IsNullOrWhiteSpace(line) && File.Exists(line)))
                     {
                        // A pending entry is stored only once the next name appears; an empty
                        // name, as on the first line, is skipped.
                        if (!string.IsNullOrWhiteSpace(fileName))
                        {
                           _files.Add(new FileNameDescription() { Name = fileName, Description = description });
                        }
                        fileName = line;
                        description = string.Empty;
                        readNewFile = false;
                     }
                     else
                     {
                        description = line;
                        readNewFile = true;
                     }
                  }
               }
            }
            // Stores the last entry, which no following name line flushes.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
               _files.Add(new FileNameDescription() { Name = fileName, Description = description });
            }
         }
      }

      private void OnAdd()
      {
         _files.Add(new FileNameDescription());
      }
      /// <summary>
      /// After removal, the item now at the same index is selected, or the previous one if the last
      /// item was removed. Example: with three items, removing index 2 leaves a count of 2, so
      /// index 1 is selected.
      /// </summary>
      private void OnRemove()
      {
         int index = _files.IndexOf(_selectedFile);

         _files.RemoveAt(index);
         if (_files.Count > 0)
         {
            if (index == _files.Count) --index;
            SelectedFile = _files[index];
         }
      }

      /// <summary>
      /// The dialog starts at the entry's current name, and the entry changes only if the user
      /// confirms.
      /// </summary>
      private void SelectFile(FileNameDescription fileEntry)
      {
         string fileName = fileEntry.Name;

         if (DialogService.ShowOpenFileDialog("Select a file", ref fileName, null) == true)
         {
            fileEntry.Name = fileName;
         }
      }

      /// <summary>
      /// Requires a valid list path and an empty Error on every entry.
      /// </summary>
      private bool CanApply()
      {
         if (IsValid)
         {
            foreach (var f in _files)
            {
               if (!string.IsNullOrEmpty(f.Error))
               {
                  return false;
               }
            }
            return true;
         }
         return false;
      }

      /// <summary>
      /// FileMode.Create overwrites the file. Each entry with a name writes its name and then its
      /// description, even an empty one; LoadListFile reads that blank line back as an empty
      /// description, so entries round-trip. Any exception shows a warning and leaves the dialog
      /// open.
      /// </summary>
      private void OnApply()
      {
         try
         {
            using (FileStream stream = new FileStream(_listFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
               using (StreamWriter writer = new StreamWriter(stream))
               {
                  foreach (var f in _files)
                  {
                     if (!string.IsNullOrEmpty(f.Name))
                     {
                        writer.WriteLine(f.Name);
                        writer.WriteLine(f.Description);
                     }
                  }
               }
            }
            DialogResult = true;
         }
         catch
         {
            MessageBox.Show("No write access for list file " + _listFile + "\n Please use a writeable location.",
                      "Write Access Error", MessageBoxButton.OK, MessageBoxImage.Warning);
         }
      }
      #endregion
   }
}
