/*
 * Edits a text list of XML template files whose descriptions are read from the templates
 * themselves. Assigning TemplateListFile validates the path and reloads Files when the file
 * exists. Each name line gets its description from the file's TS_PDF:TemplateFileDescription
 * element. Templates are added through a file dialog and removed by selection. Apply writes only
 * the file names back and closes the dialog, so descriptions are always re-read from the XML. Path
 * validity is reported through IDataErrorInfo under the "TemplateListFile" key.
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
   using System.Xml;
   #endregion

   class ConfigTemplateListViewModel : PropertyNotifyBase, IDataErrorInfo
   {
      #region Class Data Members

      private const string XML_DESCRIPTION_ELEMENT = @"TS_PDF:TemplateFileDescription";

      private readonly string _description;

      private readonly ObservableCollection<FileNameDescription> _files = new ObservableCollection<FileNameDescription>();

      private bool? _dialogResult;
      private RelayCommand _fileCommand;
      private RelayCommand _newTemplateListCommand;
      private RelayCommand _removeCommand;
      private RelayCommand _selectFileCommand;
      private RelayCommand _applyCommand;
      private string _templateListFile;
      private bool _isValid;
      private FileNameDescription _selectedFile;
      #endregion

      #region Construction
      public ConfigTemplateListViewModel(string command, string description, string fileName)
      {
         _description = description;
         // An empty name or "defaultManifest.xml" is replaced by a unique file name based on
         // configure\templates.txt in the application data folder.
         TemplateListFile = !string.IsNullOrEmpty(fileName) && fileName != "defaultManifest.xml" ? fileName : FileService.GetUniqueFileName(Path.Combine(Settings.AppDataPath, @"configure\templates.txt"));
      }
      #endregion

      #region properties
      public string Error
      {
         get { return this["TemplateListFile"]; }
      }

      public string this[string propertyName]
      {
         get
         {
            string message = "";
            if (propertyName == "TemplateListFile" && !IsValid)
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
      public string TemplateListFile
      {
         get { return _templateListFile; }

         set
         {
            _templateListFile = value;
            // Valid if the file exists, or if its directory exists so that Apply can create it.
            IsValid = File.Exists(_templateListFile) || Directory.Exists(Path.GetDirectoryName(_templateListFile));

            if (File.Exists(_templateListFile))
            {
               LoadTemplateListFile();
            }
            OnPropertyChanged("TemplateListFile");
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

      public RelayCommand NewTemplateListCommand
      {
         get
         {
            if (_newTemplateListCommand == null)
            {
               _newTemplateListCommand = new RelayCommand(p => NewTemplateListFile());
            }
            return _newTemplateListCommand;
         }
      }
      public RelayCommand FileCommand
      {
         get
         {
            if (_fileCommand == null)
            {
               _fileCommand = new RelayCommand(p => OpenTemplateListFile());
            }
            return _fileCommand;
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
               _selectFileCommand = new RelayCommand(p => SelectTemplateFile(p as FileNameDescription));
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

      #region methods
      /// <summary>
      /// Switches to a fresh unique list path; the old entries stay in Files because no file exists
      /// there yet to reload from.
      /// </summary>
      private void NewTemplateListFile()
      {
         TemplateListFile = FileService.GetUniqueFileName(Path.Combine(Settings.AppDataPath, @"configure\templates.txt"));
      }

      private void OpenTemplateListFile()
      {
         string fileName = _templateListFile;

         if (DialogService.ShowOpenFileDialog(_description, ref fileName, false) == true)
         {
            TemplateListFile = fileName;
         }
      }
      /// <summary>
      /// Follows the same name/description pairing as the plain file list, but a name also gets its
      /// description from its XML. A description line that follows the name overrides it. Files
      /// written by OnApply contain only names, so every line starts its own entry.
      /// </summary>
      private void LoadTemplateListFile()
      {
         if (File.Exists(_templateListFile))
         {
            string line, fileName = string.Empty, description = string.Empty;
            bool readNewFile = true;

            _files.Clear();
            using (FileStream stream = new FileStream(_templateListFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
               using (StreamReader reader = new StreamReader(stream))
               {
                  while ((line = reader.ReadLine()) != null)
                  {
                     // A line naming an XML file starts a new entry even when that file is missing.
                     if (readNewFile || (!string.IsNullOrWhiteSpace(line) && (File.Exists(line) || line.EndsWith(".xml", System.StringComparison.OrdinalIgnoreCase))))
                     {
                        // The previous entry is stored only once the next name is found; an empty
                        // name is skipped.
                        if (!string.IsNullOrWhiteSpace(fileName))
                        {
                           _files.Add(new FileNameDescription() { Name = fileName, Description = description });
                        }
                        fileName = line;
                        description = ReadDescription(fileName);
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
            // Stores the final entry, which no later name line flushes.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
               _files.Add(new FileNameDescription() { Name = fileName, Description = description });
            }
         }
      }

      /// <summary>
      /// Selects the item that moves into the removed slot, or the new last item when the last one
      /// was removed.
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
      /// Returns the text of the first element whose qualified name, prefix included, is exactly
      /// TS_PDF:TemplateFileDescription. It returns null if no such element exists or if the file
      /// cannot be opened or parsed, since every exception is swallowed.
      /// </summary>
      private string ReadDescription(string xmlFile)
      {
         XmlReaderSettings settings = new XmlReaderSettings();
         string ret = null;

         settings.IgnoreComments = true;
         settings.IgnoreWhitespace = true;

         try
         {
            using (FileStream stream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
               using (XmlReader reader = XmlReader.Create(stream, settings))
               {
                  while (reader.Read())
                  {
                     if (reader.NodeType == XmlNodeType.Element && reader.Name == XML_DESCRIPTION_ELEMENT)
                     {
                        ret = reader.ReadElementContentAsString();
                        break;
                     }
                  }
               }
            }
         }
         catch
         {
         }
         return ret;
      }

      /// <summary>
      /// The entry passed in is not used. The dialog starts empty with an XML filter, and a
      /// confirmed choice is appended as a new entry with its description read from the file.
      /// </summary>
      private void SelectTemplateFile(FileNameDescription fileEntry)
      {
         string fileName = string.Empty;
         string description = string.Empty;

         if (DialogService.ShowOpenFileDialog("Select a file", ref fileName, "XML Files (*.xml)|*.xml") == true)
         {
            description = ReadDescription(fileName);

            _files.Add(new FileNameDescription()
            {
               Name = fileName,
               Description = description
            });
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
      /// Overwrites the list with one line per named entry; descriptions are not stored. Any
      /// exception shows a warning and leaves the dialog open.
      /// </summary>
      private void OnApply()
      {
         try
         {
            using (FileStream stream = new FileStream(_templateListFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
               using (StreamWriter writer = new StreamWriter(stream))
               {
                  foreach (var f in _files)
                  {
                     if (!string.IsNullOrEmpty(f.Name))
                     {
                        writer.WriteLine(f.Name);
                     }
                  }
               }
            }
            DialogResult = true;
         }
         catch
         {
            MessageBox.Show("No write access for template file " + _templateListFile + "\n Please use a writeable location.",
                      "Write Access Error", MessageBoxButton.OK, MessageBoxImage.Warning);
         }
      }
      #endregion
   }
}
