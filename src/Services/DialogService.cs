using ConfigurationManager.ViewModel;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Application = System.Windows.Application;

namespace ConfigurationManager.Services
{
    /// <summary>
    /// Creates and shows windows for view models, so view models never construct views themselves.
    /// </summary>
    static class DialogService
    {
        /// <summary>
        /// Get the dictionary which maps view models to views.
        /// </summary>
        private static IDictionary<Type, Type> _viewMappings = new Dictionary<Type, Type>();

        /// <summary>
        /// Set the list of view to view model mappings that are needed for the app..
        /// </summary>
        /// <param name="types"></param>
        public static void SetViewMappings(Type[][] types)
        {
            // Each inner array is a pair: view model type first, window type second. Registering a
            // view model type twice throws.
            foreach (var mapping in types)
            {
                _viewMappings.Add(mapping[0], mapping[1]);
            }
        }

        public static bool? ShowDialog(object ownerViewModel, object viewModel)
        {
            // The view model's exact runtime type must be registered. A mapping for a base type is
            // not used, and an unregistered type throws here.
            var viewType = _viewMappings[viewModel.GetType()];

            if (viewType != null)
            {
                // Find owner window.
                var owner = FindOwnerWindow(ownerViewModel);

                // The view type needs a public parameterless constructor and must derive from
                // Window.
                var window = (Window)Activator.CreateInstance(viewType);
                // The owner keeps the dialog above the window that shows ownerViewModel.
                window.Owner = owner;
                window.DataContext = viewModel;

                ActiveDialogList.Add(Tuple.Create(window, viewModel));

                // Blocks until the window closes; the closed dialog then leaves the list.
                var result = window.ShowDialog();
                ActiveDialogList.Remove(Tuple.Create(window, viewModel));
                return result;
            }

            return null;
        }

        public static void ShowErrorMessage(string title, string message)
        {
            // Routed through DispatcherService so this can be called from any thread. An exception
            // from the message box is swallowed there.
            DispatcherService.Invoke((Action)(() =>
            {
                System.Windows.MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }));
        }

        public static bool? ShowSaveFileDialog(string title, ref string fileName, string filter = null)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Title = title;
            dialog.FileName = fileName;
       
            // The dialog takes the folder and the name separately. A folder that does not exist
            // falls back to the user's documents folder. GetDirectoryName throws on invalid path
            // characters, and in that case the whole name is used as given.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                try
                {
                    var path = System.IO.Path.GetDirectoryName(fileName);
                    if (string.IsNullOrWhiteSpace(path) || !System.IO.Directory.Exists(path))
                    {
                        path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }
                    dialog.InitialDirectory = path;
                    dialog.FileName = System.IO.Path.GetFileName(fileName);
                }
                catch
                {
                    dialog.FileName = fileName;
                }
            }

            if (filter != null)
            {
                dialog.Filter = filter;
            }
            var retVal = dialog.ShowDialog();
            // fileName is overwritten even when the user cancels, so callers must check the result
            // first.
            fileName = dialog.FileName;
            return retVal;
        }

        /// <summary>
        /// Display a file open dialog and return the user's selection.
        /// </summary>
        /// <param name="title">Title to display in the dialog.</param>
        /// <param name="fileName">The selected file name</param>
        /// <param name="filter">The file filter to apply.</param>
        /// <returns>True if the user confirmed the selection.</returns>
        public static bool? ShowOpenFileDialog(string title, ref string fileName, string filter = null)
        {
            // This overload always requires the chosen file to exist.
            return ShowOpenFileDialog(title, ref fileName, true, filter);
        }

        ///<summary>
        /// Display a file open dialog and return the selected file name.
        ///</summary>
        ///<param name="title">Title to display in the dialog.</param>
        ///<param name="fileName">The selected file name</param>
        ///<param name="exists">Indicates that the file name selection needs to be validated.</param>
        ///<param name="filter">The file filter to apply.</param>
        ///<returns>True if the user confirmed the selection.</returns>
        public static bool? ShowOpenFileDialog(string title, ref string fileName, bool exists, string filter = null)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Title = title;
            // With exists false, the user may type the name of a file that does not exist yet.
            dialog.CheckFileExists = exists;

            if (!string.IsNullOrWhiteSpace(fileName))
            {
                try
                {
                    var path = System.IO.Path.GetDirectoryName(fileName);
                    if (string.IsNullOrWhiteSpace(path) || !System.IO.Directory.Exists(path))
                    {
                        path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }
                    dialog.InitialDirectory = path;
                    dialog.FileName = System.IO.Path.GetFileName(fileName);
                }
                catch
                {
                    dialog.FileName = fileName;
                }
            }

            if (filter != null)
            {
                dialog.Filter = filter;
            }

            var retVal = dialog.ShowDialog();
            // As in ShowSaveFileDialog, the name is copied back whatever the result.
            fileName = dialog.FileName;
            return retVal;
        }

        /// <summary>
        /// Display a browse path dialog and return the user's selection.
        /// </summary>
        /// <param name="title">The title for the dialog.</param>
        /// <param name="pathName">The path that is already present</param>
        /// <returns>True if the user confirmed the selection.</returns>
        public static bool? ShowBrowsePathDialog(string title, ref string pathName)
        {
            var folderBrowserDialog = new FolderBrowserDialog
                {
                    Description = title,
                    SelectedPath = pathName,
                    ShowNewFolderButton = true,
                };
            // Owned by the main WPF window through its handle, so the folder dialog stays modal to
            // that window.
            var result = folderBrowserDialog.ShowDialog(new WinFormsWrapper());
            pathName = folderBrowserDialog.SelectedPath;
            // Returns false, never null, for anything other than OK. pathName is overwritten
            // either way.
            return result == DialogResult.OK;
        }

        #region Private Methods

        private static Window FindOwnerWindow(object ownerViewModel)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.DataContext == ownerViewModel)
                    return window;
            }

            // Falls back to the main window when no open window has the view model as its
            // DataContext.
            return Application.Current.MainWindow;
        }

        private class WinFormsWrapper : System.Windows.Forms.IWin32Window
        {
            public WinFormsWrapper()
            {
                // The main window must already be shown, because its handle is zero before that.
                this.Handle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            }

            #region IWin32Window Members

            public IntPtr Handle { get; private set; }

            #endregion
        }

        private static readonly List<Tuple<Window, object>> ActiveDialogList = new List<Tuple<Window, object>>();

        #endregion
    }
}
