/*
 * Runs the main window's jobs through its view model, against a temporary installation that the
 * constructor starts with CATIA5_NX chosen. Option finds a row by its trimmed name across every
 * page of the current options table. Saved reloads a set's XML file from the user folder, so the
 * checks see what was written to disk. _raised records the name of every PropertyChanged event, so
 * a test can check that a change of the selected set was announced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConfigurationManager.Model;
using ConfigurationManager.ViewModel;
using Xunit;

namespace ConfigurationManager.Tests
{
    /// <summary>
    /// The main window's jobs, through the view model that MainWindow.xaml creates.
    /// </summary>
    public class MainWindowTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the temporary installation and
        /// its environment variables exist before Start.
        /// </summary>
        private readonly Installation _inst = new Installation();
        private readonly MainWindowViewModel _vm;
        /// <summary>
        /// Holds event names in the order they were raised. A test clears it before the step it
        /// wants to check.
        /// </summary>
        private readonly List<string> _raised = new List<string>();

        public MainWindowTests()
        {
            _inst.Start();
            _vm = new MainWindowViewModel();
            _vm.PropertyChanged += (s, e) => _raised.Add(e.PropertyName);
            // Every test starts on CATIA5_NX, whose pages hold the Retries, Assembly and Mask
            // options used below.
            Choose("CATIA5_NX");
        }

        public void Dispose()
        {
            _inst.Dispose();
        }

        private void Choose(string translator)
        {
            // Single throws unless exactly one translator has that name.
            _vm.SelectedCADverter = _vm.CADverters.Single(t => t.CADverterName == translator);
        }

        private OptionsTableControlViewModel Table => (OptionsTableControlViewModel)_vm.OptionsTableViewModel;

        private IConfigPageData Option(string name)
        {
            // Names are trimmed before comparison. Single throws if the name is missing, or if it
            // occurs on more than one page.
            return Table.ConfigPages.SelectMany(p => p.Options).Single(o => o.Name.Trim() == name);
        }

        private string SetFile(string name)
        {
            // Each option set is saved in the user folder as NAME.xml.
            return Path.Combine(_inst.UserPath, name + ".xml");
        }

        private static UserOptionsModel Saved(string file)
        {
            // Builds a new model from the file on disk, not the view model's in-memory copy.
            return new UserOptionsModel(file, false);
        }

        [Fact]
        public void ChoosingATranslatorSwapsItsOptionSetsAndPages()
        {
            // The stub installation yields two direct translators, CATIA5_NX and NX_JT.
            Assert.Equal("(Total=2)", _vm.Total);
            Assert.True(_vm.HelpCommand.CanExecute(null));
            _vm.NewCommand.Execute(null);
            // The set created under CATIA5_NX is not listed under NX_JT, which has only its
            // default set and one page. Help is disabled for NX_JT, and coming back to CATIA5_NX
            // lists the new set again.
            Choose("NX_JT");
            Assert.Equal(new[] { "Output" }, Table.ConfigPages.Select(p => p.Name));
            Assert.Equal(new[] { "<default>" }, _vm.OptionDefinitions.Select(o => o.Name));
            Assert.False(_vm.HelpCommand.CanExecute(null));
            Choose("CATIA5_NX");
            Assert.Equal(new[] { "General", "Files", "Mask" }, Table.ConfigPages.Select(p => p.Name));
            Assert.Equal(new[] { "<default>", "New Option" }, _vm.OptionDefinitions.Select(o => o.Name));
        }

        [Fact]
        public void NewWritesAnEditableSetUnderAnUnusedName()
        {
            // The default set cannot be edited. New writes a file and selects it, and the new set
            // can be edited. A second New skips the name already taken and uses "New Option 1".
            Assert.False(_vm.CanEditOptions);
            _vm.NewCommand.Execute(null);
            Assert.Equal("New Option", _vm.UserOptions.Name);
            Assert.True(File.Exists(SetFile("New Option")));
            Assert.True(_vm.CanEditOptions);
            _vm.NewCommand.Execute(null);
            Assert.Equal("New Option 1", _vm.UserOptions.Name);
            Assert.Contains("UserOptions", _raised);
        }

        [Fact]
        public void AnEditedValueIsSavedComesBackWithItsSetAndIsReset()
        {
            _vm.NewCommand.Execute(null);
            var set = _vm.UserOptions;
            // A changed value is saved at once, with the command and its value separated by a tab.
            Option("Retries").Value = "5";
            Assert.Equal(new[] { "-retries\t5" }, Saved(SetFile("New Option")).GetCommands());
            // Switching to the default set shows the option's default of 3. Switching back to the
            // saved set shows 5 again.
            _vm.UserOptions = _vm.OptionDefinitions[0];
            Assert.Equal("3", Option("Retries").Value);
            _vm.UserOptions = set;
            Assert.Equal("5", Option("Retries").Value);
            // Resetting an option restores its default and removes its command from the saved
            // file.
            Table.ResetDataCommand.Execute(Option("Retries"));
            Assert.Equal("3", Option("Retries").Value);
            Assert.Empty(Saved(SetFile("New Option")).GetCommands());
        }

        [Fact]
        public void AChildOptionFollowsItsParentsValue()
        {
            _vm.NewCommand.Execute(null);
            Assert.True(Option("Assembly Prefix").IsEnabled);
            // The child is enabled only while its parent's value is the true string.
            Option("Translate Assembly").Value = bool.FalseString;
            Assert.False(Option("Assembly Prefix").IsEnabled);
            Option("Translate Assembly").Value = bool.TrueString;
            Assert.True(Option("Assembly Prefix").IsEnabled);
        }

        [Fact]
        public void CopyWritesTheSameCommandsUnderANewNameAndSelectsIt()
        {
            _vm.NewCommand.Execute(null);
            Option("Retries").Value = "5";
            // Cleared here so that only the copy's own events are counted.
            _raised.Clear();
            _vm.CopyCommand.Execute(null);
            Assert.Equal("New Option - Copy", _vm.UserOptions.Name);
            Assert.Contains("UserOptions", _raised);
            Assert.Equal(new[] { "-retries\t5" }, Saved(SetFile("New Option - Copy")).GetCommands());
        }

        [Fact]
        public void DeleteRemovesTheFileButNotTheDefaultSet()
        {
            // The default set cannot be deleted. After the new set is deleted, its file is gone
            // and the default set is shown again: it cannot be edited and Retries is back to 3.
            Assert.False(_vm.DeleteCommand.CanExecute(null));
            _vm.NewCommand.Execute(null);
            Assert.True(_vm.DeleteCommand.CanExecute(null));
            Option("Retries").Value = "5";
            _vm.DeleteCommand.Execute(null);
            Assert.False(File.Exists(SetFile("New Option")));
            Assert.False(_vm.CanEditOptions);
            Assert.Equal("3", Option("Retries").Value);
            Assert.Equal(new[] { "<default>" }, _vm.OptionDefinitions.Select(o => o.Name));
        }

        [Fact]
        public void RenamingAndDescribingRewriteTheFile()
        {
            _vm.NewCommand.Execute(null);
            // Renaming moves the file, so no file with the old name remains. A new description is
            // written into the renamed file.
            _vm.UserOptions.Name = "Renamed";
            Assert.False(File.Exists(SetFile("New Option")));
            _vm.Description = "For the workshop";
            Assert.Equal("For the workshop", Saved(SetFile("Renamed")).Description);
            // A set built in memory and renamed before its first save is written only under its
            // final name. The folder therefore ends with exactly two sets.
            var unsaved = new UserOptionsModel("CATIA5_NX", "Unsaved", "");
            unsaved.Name = "Named";
            unsaved.Save();
            Assert.Equal(new[] { "Named", "Renamed" }, Directory.GetFiles(_inst.UserPath, "*.xml").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n));
        }

        [Fact]
        public void ClearReturnsThePagesToTheirDefaultsAndSaves()
        {
            _vm.NewCommand.Execute(null);
            Option("Retries").Value = "5";
            Assert.True(_vm.ClearCommand.CanExecute(null));
            // Clear returns every option to its default and saves a set with no commands.
            _vm.ClearCommand.Execute(null);
            Assert.Equal("3", Option("Retries").Value);
            Assert.Empty(Saved(SetFile("New Option")).GetCommands());
        }

        [Fact]
        public void TheMaskPageWritesItsFileAndAChosenMaskFileFillsTheChildOptions()
        {
            _vm.NewCommand.Execute(null);
            var written = Path.Combine(_inst.Root, "written.msk");
            // Each change to a mask option rewrites the mask file, while the set itself stores
            // only the -mask path.
            Option("Mask File").Value = written;
            Option("Entity Types Translated").Value = "Lines,Arcs";
            Option("Convert NO SHOW PMI").Value = bool.TrueString;
            Assert.Equal(new[] { "OFF ALL ENT", "ON Lines", "ON Arcs", "ON NOSHOW PMI" }, File.ReadAllLines(written));
            Assert.Equal(new[] { "-mask\t" + written }, Saved(SetFile("New Option")).GetCommands());

            var chosen = Path.Combine(_inst.Root, "chosen.msk");
            // Choosing an existing mask file fills the child options from its lines. ON SURFACES
            // selects the Surfaces item, and layer lines are joined by ";" with no space. ON
            // NOSHOW LAY 5 sets both the geometry flag and its layer.
            File.WriteAllLines(chosen, new[] { "OFF ALL ENT", "ON SURFACES", "ON ALL LAY", "OFF LAY 3,7",
                "ON FILTER top view", "ON NOSHOW LAY 5", "ON DRA Sheet 1" });
            Option("Mask File").Value = chosen;
            Assert.Equal("Surfaces", Option("Entity Types Translated").Value);
            Assert.Equal("ON ALL LAY;OFF LAY 3,7", Option("Layers Translated").Value);
            Assert.Equal("top view", Option("Filter Layers using filter").Value);
            Assert.Equal(bool.TrueString, Option("Convert NO SHOW Geometry").Value);
            Assert.Equal("5", Option("Convert NO SHOW Geometry to layer").Value);
            Assert.Equal("Sheet 1", Option("Convert Named Drawing").Value);
        }
    }
}
