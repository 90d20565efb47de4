/*
 * Runs an external viewer (Settings.CatViewExecutable) so that it writes either model numbers or
 * the set names of one model to a temp file, then loads that file line by line into a selectable
 * list for a dialog. The two constructors pick the mode and the command line, and both start the
 * process right away. When the process completes, its callback reads and deletes the file, adds
 * the items on the dispatcher, and preselects entries from the data passed in. A missing or empty
 * output file shows an error and closes the dialog. OK and Cancel set DialogResult, and the caller
 * then reads the selection with GetModel or GetSets.
 */
namespace ConfigurationManager.ViewModel
{
   #region Using Directives
   using ConfigurationManager.MVVM;
   using ConfigurationManager.Services;
   using System;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.Diagnostics;
   using System.IO;
   using System.Windows.Controls;
   using System.Windows.Input;
   #endregion

   class CatiaFileViewModel : PropertyNotifyBase
   {
      #region Class Data Members

      private const string CAT_VIEW = "Theorem.TransExecute.CatView";

      private readonly string _fileName;
      /// <summary>
      /// In model mode this holds the current model number as text; in sets mode it holds
      /// space-separated set names. It is used only to preselect items once the viewer's output has
      /// been read.
      /// </summary>
      private readonly string _data;
      private readonly string _title;
      private readonly string _listTitle;
      private readonly SelectionMode _mode;
      /// <summary>
      /// Temp file that the viewer fills through the "ofile" option; it is deleted after reading,
      /// on OK or on Cancel.
      /// </summary>
      private readonly string _outputFile;

      private readonly ObservableCollection<ListItem> _catiaItems = new ObservableCollection<ListItem>();

      private bool? _dialogResult;
      private Process _catiaProcess;
      private string _selectedItem;
      private RelayCommand _cancelCommand;
      private RelayCommand _okCommand;
      #endregion

      #region Construction
      /// <summary>
      /// constructor for catia Model selection 
      /// </summary>
      /// <param name="fileName"></param>
      /// <param name="model"></param>
      public CatiaFileViewModel(string fileName, string model)
      {
         _fileName = fileName;
         _data = model;
         _title = "Select the Catia Model Number";
         _listTitle = "Models";
         _mode = SelectionMode.Single;
         // Path.GetTempFileName creates an empty file, so File.Exists stays true even if the
         // viewer writes nothing; that case ends in the "No data available" error rather than
         // "Failed to read data".
         _outputFile = Path.GetTempFileName();

         // Quotes are stripped from the file name because the whole command line is built by
         // concatenation; a quote inside it would break the argument grouping. The name is then
         // quoted, so a path with spaces stays one argument.
         RunProcess("\"" + StripQuotes(fileName) + "\" quiet \"ofile " + _outputFile + "\" models");
      }

      /// <summary>
      /// constructor for catia Sets selection 
      /// </summary>
      /// <param name="fileName"></param>
      /// <param name="model"></param>
      /// <param name="sets"></param>
      public CatiaFileViewModel(string fileName, string model, string sets)
      {
         _fileName = fileName;
         _data = sets;
         _title = "Catia Sets For Model " + model;
         _listTitle = "Model Sets";
         _mode = SelectionMode.Multiple;

         _outputFile = Path.GetTempFileName();
         // The file name and each option with spaces are wrapped in their own quotes so the viewer
         // receives the file, "ofile ...", "mn ..." and "find all sets" as single arguments.
         RunProcess("\"" + StripQuotes(fileName) + "\" \"ofile " + _outputFile + "\" \"mn " + StripQuotes(model) + "\" \"find all sets\"");
      }
      #endregion

      #region Properties
      public bool? DialogResult
      {
         get { return _dialogResult; }

         set
         {
            _dialogResult = value;
            OnPropertyChanged("DialogResult");
         }
      }
      public ObservableCollection<ListItem> CatiaItems { get { return _catiaItems; } }
      public string Title { get { return _title; } }
      public string ListTitle { get { return _listTitle; } }

      public string FileName { get { return _fileName; } }
      /// <summary>
      /// Both flags are set by RunProcess before any view binds, and notifications are raised only
      /// from the completion callback.
      /// </summary>
      public bool IsRunning { get; private set; }
      public bool HasCompleted { get; private set; }
      public SelectionMode Mode
      {
         get { return _mode; }
      }
      public string SelectedItem
      {
         get { return _selectedItem; }

         set
         {
            if (_selectedItem != value)
            {
               _selectedItem = value;
               OnPropertyChanged("SelectedItem");
            }
         }
      }

      public ICommand OKCommand
      {
         get
         {
            if (_okCommand == null)
            {
               // OK is enabled only when SelectedItem is set; that property is separate from the
               // IsSelected flags that GetModel and GetSets read.
               _okCommand = new RelayCommand(param => OnOK(), param => { return SelectedItem != null; });
            }
            return _okCommand;
         }
      }
      public ICommand CancelCommand
      {
         get
         {
            if (_cancelCommand == null)
            {
               _cancelCommand = new RelayCommand(param => OnCancel());
            }
            return _cancelCommand;
         }
      }
      #endregion

      #region Methods
      /// <summary>
      /// Returns the 1-based position of the first selected item, e.g. items A, B, C with B
      /// selected gives 2; with nothing selected it falls back to 1.
      /// </summary>
      public int GetModel()
      {
         for (int i = 0; i < _catiaItems.Count; ++i)
         {
            if (_catiaItems[i].IsSelected)
            {
               return i + 1;
            }
         }
         return 1;
      }
      /// <summary>
      /// Joins the names of the selected items with single spaces, e.g. S1 and S3 selected gives
      /// "S1 S3"; with none selected the result is an empty string.
      /// </summary>
      public string GetSets()
      {
         string selected = "";

         foreach (var s in _catiaItems)
         {
            if (s.IsSelected)
            {
               selected += s.ToString() + " ";
            }
         }
         return selected.TrimEnd();
      }

      private static string StripQuotes(string value)
      {
         return value == null ? null : value.Replace("\"", string.Empty);
      }

      /// <summary>
      /// Marks the run as started and hands the command line to ProcessService; all result handling
      /// happens in the callback, which marks the run as completed.
      /// </summary>
      private void RunProcess(string cmdLine)
      {
         IsRunning = true;
         HasCompleted = false;

         _catiaProcess = ProcessService.RunProcess(Settings.CatViewExecutable, cmdLine, (o, a) =>
         {
            IsRunning = false;
            OnPropertyChanged("IsRunning");
            HasCompleted = true;
            OnPropertyChanged("HasCompleted");

            if (File.Exists(_outputFile))
            {
               using (FileStream stream = new FileStream(_outputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
               {
                  using (StreamReader reader = new StreamReader(stream))
                  {
                     string line;

                     while ((line = reader.ReadLine()) != null)
                     {
                        // Each trimmed line becomes one list entry; the add goes through the
                        // dispatcher because the collection is bound to the UI.
                        DispatcherService.Invoke(() => _catiaItems.Add(new ListItem(line.Trim())));
                     }
                  }
               }
               File.Delete(_outputFile);
               DispatcherService.Invoke(() =>
               {
                  // After Cancel, which kills the viewer, the dialog is closed and shows nothing more.
                  if (DialogResult == false)
                     return;
                  if (_catiaItems.Count == 0)
                  {
                     DialogService.ShowErrorMessage("No data available", "The Catia data file is empty: " + _outputFile);
                     DialogResult = false;
                  }
                  else if (_mode == SelectionMode.Single)
                  {
                     try
                     {
                        // _data is a 1-based model number, e.g. "3" selects the third item;
                        // non-numeric text, null, 0 or a number past the end throws, and the catch
                        // selects the first item instead.
                        int index = int.Parse(_data);
                        _catiaItems[index - 1].IsSelected = true;
                     }
                     catch
                     {
                        _catiaItems[0].IsSelected = true;
                     }
                  }
                  else
                  {
                     List<string> items;

                     // Example: _data "A C" with items A, B, C selects A and C. Each match is
                     // removed from the wanted list, so a name repeated among the items is
                     // selected only as often as it appears in _data.
                     if (_data.Contains(" "))
                     {
                        items = new List<string>(_data.Split(' '));
                     }
                     else
                     {
                        items = new List<string>();
                        items.Add(_data);
                     }
                     foreach (var item in _catiaItems)
                     {
                        if (items.Contains(item.ToString()))
                        {
                           items.Remove(item.ToString());
                           item.IsSelected = true;
                        }
                     }
                  }
               });
            }
            else
            {
               DispatcherService.Invoke(() =>
               {
                  if (DialogResult == false)
                     return;
                  DialogService.ShowErrorMessage("Failed to read data", "Could not read the Catia data file: " + _outputFile);
                  DialogResult = false;
               });
            }
         });
      }

      private void OnOK()
      {
         if (File.Exists(_outputFile))
         {
            File.Delete(_outputFile);
         }
         DialogResult = true;
      }

      private void OnCancel()
      {
         // Stops the viewer if it is still running. Its completion callback then sees DialogResult
         // false and does nothing visible.
         if (!_catiaProcess.HasExited)
         {
            _catiaProcess.Kill();
         }
         if (File.Exists(_outputFile))
         {
            File.Delete(_outputFile);
         }

         DialogResult = false;
      }
      #endregion

      #region Notested
      /// <summary>
      /// A list entry pairing a name with a selection flag. ToString returns the name, and GetSets
      /// and the set preselection compare against that value.
      /// </summary>
      public class ListItem : PropertyNotifyBase
      {
         #region Class Data Members
         private readonly string _name;
         private bool _isSelected;
         #endregion

         #region Construction
         public ListItem(string name)
         {
            _name = name;
         }
         #endregion

         #region Properties
         public bool IsSelected
         {
            get { return _isSelected; }

            set
            {
               _isSelected = value;
               OnPropertyChanged("IsSelected");
            }
         }
         #endregion

         public override string ToString()
         {
            return _name;
         }
      }
      #endregion
   }
}
