/*
 * Drives each option editor's view model directly: a test builds it from a starting value, runs
 * its commands or sets its properties, and checks the value it gives back. Every test gets its own
 * temporary installation through _inst, which Dispose deletes afterwards. Tests that need Settings
 * or the translator list call Start first. Publish points into the copied publish folder, where
 * the template tests find their XML templates.
 */
using System;
using System.IO;
using System.Linq;
using ConfigurationManager.Model;
using ConfigurationManager.Services;
using ConfigurationManager.ViewModel;
using Xunit;

namespace ConfigurationManager.Tests
{
    /// <summary>
    /// The option editors, through the view models that the table's handlers give to
    /// DialogService.ShowDialog.
    /// </summary>
    public class DialogTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets a fresh copy of
        /// the installation. Building it also sets TS_INST, TS_3DPDF_PUBLISH_DIR, HOME and
        /// XDG_CONFIG_HOME for the whole process.
        /// </summary>
        private readonly Installation _inst = new Installation();

        /// <summary>
        /// Deletes the whole temporary tree after each test, including every file the test wrote
        /// under Root.
        /// </summary>
        public void Dispose()
        {
            _inst.Dispose();
        }

        /// <summary>
        /// This is the same folder that the installation assigns to TS_3DPDF_PUBLISH_DIR.
        /// </summary>
        private string Publish(string name)
        {
            return Path.Combine(_inst.TsInst, "publish", name);
        }

        [Fact]
        public void TheMenuStartsWithItsValueAndKeepsTheMenuOrder()
        {
            // The starting value lists Materials before Colour, but GetChoices returns them in the
            // order of the menu. Invert flips each item, so only Names is left. On then selects
            // all three items, and Off clears them all. OK still sets DialogResult when nothing is
            // chosen.
            var vm = new OptionMenuViewModel("Attributes", new[] { "Colour", "Names", "Materials" }, "Materials,Colour".Split(','));
            Assert.Equal(new[] { "Colour", "Materials" }, vm.GetChoices());
            vm.InvertCommand.Execute(null);
            Assert.Equal(new[] { "Names" }, vm.GetChoices());
            vm.OnCommand.Execute(null);
            Assert.Equal(3, vm.GetChoices().Length);
            vm.OffCommand.Execute(null);
            Assert.Empty(vm.GetChoices());
            vm.OKCommand.Execute(null);
            Assert.True(vm.DialogResult);
        }

        [Fact]
        public void LayersComeInRowsOf16AndGoBackAsTheyCame()
        {
            // Rows hold 16 layers numbered from 1, so the last cell of the second row is layer 32.
            // With no cell clicked yet, GetLayers returns the mask text unchanged.
            var vm = new MaskLayersViewModel("1,20", "ON ALL LAYS; OFF LAY 3,7");
            Assert.Equal(2, vm.Layers.Count);
            Assert.Equal(32, vm.Layers[1].Layers[15].Layer);
            Assert.Equal("ON ALL LAYS; OFF LAY 3,7", vm.GetLayers());
            // Column 2 of the first row is layer 3. Clicking it turns that layer back on, so layer
            // 3 leaves the OFF list. Column 6 is layer 7, and once it is on only the ON ALL part
            // remains.
            vm.SelectedCellChanged(vm.Layers[0], 2);
            Assert.Equal("ON ALL LAYS; OFF LAY 7", vm.GetLayers());
            vm.SelectedCellChanged(vm.Layers[0], 6);
            Assert.Equal("ON ALL LAYS", vm.GetLayers());
            // Invert flips every layer, so all-on becomes all-off.
            vm.InvertCommand.Execute(null);
            Assert.Equal("OFF ALL LAYS", vm.GetLayers());
        }

        [Fact]
        public void SearchPathsComeFromAListOrASearchFile()
        {
            var a = Directory.CreateDirectory(Path.Combine(_inst.Root, "a")).FullName;
            var b = Directory.CreateDirectory(Path.Combine(_inst.Root, "b")).FullName;
            // A list joined with the platform's path separator is taken as a list of paths, not as
            // a search file, and GetPaths returns it as given.
            var list = a + Path.PathSeparator + b;
            var vm = new SearchPathsViewModel(list);
            Assert.False(vm.UseSearchFile);
            Assert.Equal(list, vm.GetPaths());

            var file = Path.Combine(_inst.Root, "paths.txt");
            // The blank middle line is dropped on load, so SearchPaths holds only a and b.
            File.WriteAllLines(file, new[] { a, "", b });
            vm = new SearchPathsViewModel(file);
            Assert.True(vm.UseSearchFile);
            Assert.Equal(new[] { a, b }, vm.SearchPaths);
            // OK rewrites the search file with the remaining paths, and GetPaths then returns the
            // file's name rather than a list.
            vm.SearchPaths.Remove(a);
            vm.OKCommand.Execute(null);
            Assert.Equal(new[] { b }, File.ReadAllLines(file));
            Assert.Equal(file, vm.GetPaths());
            // The string indexer gives the validation message for the named property, and null
            // means the value is valid. A directory name is refused as a search file.
            Assert.Null(vm["SearchFile"]);
            vm.SearchFile = a;
            Assert.Equal("The file name entered is not valid", vm["SearchFile"]);
        }

        [Fact]
        public void AFileListLoadsItsPairsAndNeedsAFileAndADescriptionForEachEntry()
        {
            // The part files must exist, because an entry that names a missing file disables
            // Apply.
            var files = new[] { "A.prt", "B.prt", "C.prt" }.Select(n => Path.Combine(_inst.Root, n)).ToArray();
            foreach (var f in files)
                File.WriteAllText(f, "");
            var list = Path.Combine(_inst.Root, "parts.txt");
            // Lines pair a file name with its description. B is followed straight away by another
            // file name, so B gets an empty description and the next line is read as C's name.
            File.WriteAllLines(list, new[] { files[0], "about A", files[1], files[2], "about C" });
            var vm = new ConfigFileListViewModel("-list", "Part List", list);
            Assert.Equal(files, vm.Files.Select(f => f.Name));
            Assert.Equal(new[] { "about A", "", "about C" }, vm.Files.Select(f => f.Description));
            // Apply stays disabled while any entry lacks a description or names a file that does
            // not exist.
            Assert.False(vm.ApplyCommand.CanExecute(null));
            vm.Files[1].Description = "about B";
            Assert.True(vm.ApplyCommand.CanExecute(null));
            vm.Files[1].Name = Path.Combine(_inst.Root, "missing.prt");
            Assert.False(vm.ApplyCommand.CanExecute(null));
        }

        [Fact]
        public void ATemplateListReadsEachDescriptionFromItsTemplate()
        {
            var list = Path.Combine(_inst.Root, "templates.txt");
            // The list file holds only template paths; each description is read from the template
            // file itself.
            File.WriteAllLines(list, new[] { Publish("defaultManifest.xml"), Publish("landscape.xml") });
            var vm = new ConfigTemplateListViewModel("-tlist", "Template List", list);
            Assert.Equal(new[] { "Portrait page with the model view", "Landscape page with the model view and a parts list" },
                vm.Files.Select(f => f.Description));
            Assert.True(vm.ApplyCommand.CanExecute(null));
            // Assigning TemplateListFile again reloads the entries, in the order of the file's
            // lines.
            File.WriteAllLines(list, new[] { Publish("defaultManifest.xml"), Publish("moved.xml"), Publish("landscape.xml") });
            vm.TemplateListFile = list;
            Assert.Equal(new[] { "defaultManifest.xml", "moved.xml", "landscape.xml" }, vm.Files.Select(f => Path.GetFileName(f.Name)));
        }

        [Fact]
        public void TemplatesAreChosenFromThePublishFolder()
        {
            // Start is needed because the selection writes its list file under
            // Settings.UserConfigPath.
            _inst.Start();
            File.WriteAllText(Publish("plain.xml"), "<Template />");
            var vm = new ConfigXMLSelectionViewModel(new ConfigXMLSelectionModel(null));
            // plain.xml, holding only an empty Template element, is not offered. The model built
            // with null preselects defaultManifest.xml.
            Assert.Equal(new[] { "defaultManifest.xml", "landscape.xml" }, vm.XMLFiles.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(new[] { "defaultManifest.xml" }, vm.XMLFiles.Where(f => f.IsSelected).Select(f => f.Name));
            // With a single template selected, Apply returns that template's own path.
            vm.ApplyCommand.Execute(null);
            Assert.Equal(Publish("defaultManifest.xml"), vm.TemplateFile);

            foreach (var f in vm.XMLFiles)
                f.IsSelected = true;
            // With several templates selected, Apply instead writes a list file into the user
            // configuration folder and returns its path. Reading that file back selects both
            // templates again.
            vm.ApplyCommand.Execute(null);
            Assert.Equal(Path.Combine(Settings.UserConfigPath, "templates_1.txt"), vm.TemplateFile);
            var again = new ConfigXMLSelectionViewModel(new ConfigXMLSelectionModel(vm.TemplateFile));
            Assert.Equal(2, again.XMLFiles.Count(f => f.IsSelected));

            // With the publish-folder variable unset, the model throws ArgumentNullException. The
            // next test's installation sets the variable again.
            Environment.SetEnvironmentVariable("TS_3DPDF_PUBLISH_DIR", null);
            Assert.Throws<ArgumentNullException>(() => new ConfigXMLSelectionModel(vm.TemplateFile));
        }

        [Fact]
        public void ModelAndSetEditorsWaitForAnInputFile()
        {
            _inst.Start();
            var definition = TranslatorService.Instance.DirectTranslators.Single(t => t.CADverterName == "CATIA5_NX").ConfigDefinition;
            // Without an input file the Models command is disabled. After SetInputFile is given an
            // existing file, the Sets command becomes available.
            var table = new OptionsTableControlViewModel(definition);
            Assert.False(table.ModelsCommand.CanExecute(null));
            table.SetInputFile(_inst.PropsFile);
            Assert.True(table.SetsCommand.CanExecute(null));
        }
    }
}
