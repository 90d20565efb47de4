/*
 * Checks the model and service rules directly, mostly without starting an installation. The rules
 * covered are how an option value becomes a command and is parsed back, how bad numbers and off
 * values behave, and how mask files are read and written. They also cover how read legs, licences,
 * settings-file entries, unique file names and option-set names are worked out. Tests that touch
 * files use temporary files, or an Installation that a using block disposes.
 */
using System;
using System.IO;
using ConfigurationManager.Model;
using ConfigurationManager.Services;
using Xunit;

namespace ConfigurationManager.Tests
{
    /// <summary>
    /// The rules that the main window's jobs rest on.
    /// </summary>
    public class RuleTests
    {
        private static ConfigPageDataModel Option(string type, string command)
        {
            // Gives the option -yes and -no as its on and off commands, plus three items, so that
            // the Bool, Choice and Menu rows have commands to map to.
            var option = new ConfigPageDataModel("Option", "", Enum.Parse<OptionType>(type), null, command, "-yes", "-no", null, null);
            option.AddItem(new ConfigDataItemModel("Inches", "-units in"));
            option.AddItem(new ConfigDataItemModel("Colour", "-colour"));
            option.AddItem(new ConfigDataItemModel("Names", "-names"));
            return option;
        }

        /// <summary>
        /// Tabs separate a command from its value, and values with spaces are quoted. Without a
        /// command name, a Text value's first space becomes the tab. A Choice takes its item's
        /// command, with the space becoming a tab. A Menu joins its items' commands with spaces. A
        /// CatSet repeats the command before each value: "1 2" gives -set, 1, -set, 2.
        /// </summary>
        [Theory]
        [InlineData("Text", "-prefix", "a b", "-prefix\t\"a b\"")]
        [InlineData("Text", null, "x \"b c\"", "x\t\"b c\"")]
        [InlineData("Int", "-retries", "5", "-retries\t5")]
        [InlineData("Bool", null, "True", "-yes")]
        [InlineData("Flag", "-verbose", "True", "-verbose")]
        [InlineData("Choice", null, "Inches", "-units\tin")]
        [InlineData("Menu", null, "Colour,Names", "-colour -names")]
        [InlineData("File", "-param", "my file.txt", "-param\t\"my file.txt\"")]
        [InlineData("CatSet", "-set", "1 2", "-set\t1\t-set\t2")]
        public void AValueBecomesItsCommandAndTheCommandGivesItBack(string type, string command, string value, string commandValue)
        {
            var option = Option(type, command);
            option.Value = value;
            Assert.Equal(commandValue, option.CommandValue());
            var loaded = Option(type, command);
            // Parsing the command into a fresh option must succeed and give back the exact value.
            Assert.True(loaded.SetValueFromCommand(commandValue));
            Assert.Equal(value, loaded.Value);
        }

        [Fact]
        public void NumbersRefuseTextAndOffValuesGiveTheirOffCommands()
        {
            // Text that does not parse as an Int or Float is refused, and the option keeps its
            // default.
            var number = new ConfigPageDataModel("Retries", "", OptionType.Int, null, "-retries", null, null, null, "3");
            number.Value = "many";
            Assert.Equal("3", number.Value);
            var real = new ConfigPageDataModel("Tolerance", "", OptionType.Float, null, "-tol", null, null, null, "0.5");
            real.Value = "1.5.2";
            Assert.Equal("0.5", real.Value);
            var flag = Option("Flag", "-verbose");
            // A false Flag gives an empty command, and an unset Bool gives its off command.
            flag.Value = bool.FalseString;
            Assert.Equal("", flag.CommandValue());
            Assert.Equal("-no", Option("Bool", null).CommandValue());
            // A Bool given an empty string in that argument, instead of null, starts with its
            // child disabled.
            var empty = new ConfigPageDataModel("Assembly", "", OptionType.Bool, null, null, "-yes", "-no", "", null);
            empty.AddOption(new ConfigPageDataModel("Prefix", "", OptionType.Text, null, "-prefix", null, null, null, null));
            Assert.False(empty.Children[0].IsEnabled);
            // A command for another option throws. Assert.Throws needs the type to be exactly
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => Option("File", "-param").SetValueFromCommand("-other\tx"));
        }

        [Fact]
        public void AMaskFileIsReadLineByLine()
        {
            var file = Path.GetTempFileName();
            try
            {
                // The comment line is skipped. After ON ALL, OFF LINES and ON ARCS, only Arcs is
                // on among the given items. The layer mask keeps OFF LAY 3,7, and the later OFF
                // LAY 7 does not change it.
                File.WriteAllLines(file, new[] { "# comment", "ON ALL", "OFF LINES", "ON ARCS", "OFF LAY 3,7", "OFF LAY 7", "ON XY",
                    "ON NOSHOW LAY 5", "ON NOSHOW STR", "ON FILTER top view", "ON DRA Sheet 1" });
                var mask = new CADverterMaskModel();
                mask.LoadMaskFile(file);
                var items = new IConfigDataItem[] { new ConfigDataItemModel("Lines", "LIN"), new ConfigDataItemModel("Arcs", "ARC") };
                Assert.Equal("Arcs", mask.GetEntityMask(items));
                Assert.Equal("ON ALL LAY;OFF LAY 3,7", mask.LayerMask);
                Assert.Equal(-6, mask.NoShowMask);
                Assert.True(mask.NoShowStructMasked);
                Assert.False(mask.NoShowPMIMasked);
                Assert.Equal("top view", mask.FilterMask);
                Assert.True(mask.DrawingMasked);
                Assert.Equal("Sheet 1", mask.Drawing);

                // Loading a second file replaces the earlier state: the old filter becomes null
                // and no entity is masked. A bare ON NOSHOW masks geometry, and LAYERS is written
                // back as LAY.
                File.WriteAllLines(file, new[] { "ON NOSHOW", "OFF ALL LAYERS", "ON LAYERS 2" });
                mask.LoadMaskFile(file);
                Assert.True(mask.NoShowGeomMasked);
                Assert.False(mask.IsEntityMasked);
                Assert.Equal("OFF ALL LAY;ON LAY 2", mask.LayerMask);
                Assert.Null(mask.FilterMask);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AMaskFileIsWrittenFromItsSettings()
        {
            var file = Path.GetTempFileName();
            try
            {
                var mask = new CADverterMaskModel();
                // The file is written in a fixed order: entities, then layers, NOSHOW, PMI, filter
                // and drawing. The layer mask is split at semicolons, trimmed, and LAYS is written
                // as LAY.
                mask.SetEntityMask("Lines,Arcs");
                mask.LayerMask = "OFF ALL LAYS; ON LAY 1,2; OFF LAY 5";
                mask.SetNoShowGeomLay(0);
                mask.NoShowPMIMasked = true;
                mask.FilterMask = "top";
                mask.DrawingMasked = true;
                mask.Drawing = "Sheet 1";
                mask.SaveMaskFile(file);
                Assert.Equal(new[] { "OFF ALL ENT", "ON Lines", "ON Arcs", "OFF ALL LAY", "ON LAY 1,2", "OFF LAY 5",
                    "ON NOSHOW LAY 0", "ON NOSHOW PMI", "ON FILTER top", "ON DRA Sheet 1" }, File.ReadAllLines(file));
                // When the drawing is turned off its line is not written, so reloading the file
                // reads DrawingMasked as false.
                mask.DrawingMasked = false;
                mask.SaveMaskFile(file);
                mask.LoadMaskFile(file);
                Assert.False(mask.DrawingMasked);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AReadLegIsKnownByItsFileName()
        {
            using (var inst = new Installation())
            {
                var file = Path.Combine(inst.ConfigPath, "CATIA5_Read.trans.xml");
                // The contents are copied from CATIA5_NX.xml, so the read-leg flag and the CAD
                // system name come from the file name alone.
                File.Copy(Path.Combine(inst.ConfigPath, "CATIA5_NX.xml"), file);
                var definition = new ConfigDefinitionsModel(file);
                Assert.True(definition.IsReadLeg);
                Assert.Equal("CATIA5", definition.CADSystem);
            }
        }

        [Fact]
        public void OnlyA3DPdfOutputNeedsTheLicenceAndUnknownNamesAreRefused()
        {
            // Names are compared without regard to case. A 3dpdf output, any unknown name, and a
            // null name all give false instead of throwing.
            Assert.True(LicenseService.Check("NX", "jt"));
            Assert.False(LicenseService.Check("catia5", "3dpdf"));
            Assert.False(LicenseService.Check("creoview", "nx"));
            Assert.False(LicenseService.Check("nx", "step"));
            Assert.False(LicenseService.Check(null, "nx"));
        }

        [Fact]
        public void TheSettingsFileKeepsWellFormedLinesAndTheFirstOfARepeatedKey()
        {
            using (var inst = new Installation())
            {
                // The test expects these readings of the lines: a line starting with # is skipped.
                // A key's surrounding spaces are trimmed, but its value keeps the space after "=",
                // and %TS_INST% is replaced with the variable's value. Empty values, empty keys
                // and lines with no "=" give nothing. For a repeated key the first value is kept,
                // and an indented # is read as part of the key.
                File.WriteAllLines(inst.PropsFile, new[] { "# A=comment", "  B = %TS_INST%/x", "C=", "=D", "E", "F=first", "F=second", " #G=indented" });
                TheoremPropsService.CreateInstance(Path.Combine(inst.TsInst, "bin"));
                var props = TheoremPropsService.Instance;
                Assert.Null(props.GetProperty("# A"));
                Assert.Equal(" " + inst.TsInst + "/x", props.GetProperty("B"));
                Assert.Null(props.GetProperty("C"));
                Assert.Null(props.GetProperty(""));
                Assert.Equal("first", props.GetProperty("F"));
                Assert.Equal("indented", props.GetProperty("#G"));
                // A missing settings file makes CreateInstance throw.
                File.Delete(inst.PropsFile);
                Assert.Throws<Exception>(() => TheoremPropsService.CreateInstance(Path.Combine(inst.TsInst, "bin")));
            }
        }

        [Fact]
        public void AUniqueFileNameCountsOnFromTheLastNumber()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                var part = Path.Combine(dir, "part.txt");
                // A free name is returned unchanged. With part and part_1 both taken, numbering
                // goes on to part_2.
                Assert.Equal(part, FileService.GetUniqueFileName(part));
                File.WriteAllText(part, "");
                File.WriteAllText(Path.Combine(dir, "part_1.txt"), "");
                Assert.Equal(Path.Combine(dir, "part_2.txt"), FileService.GetUniqueFileName(part));
                File.WriteAllText(Path.Combine(dir, "part_7.txt"), "");
                Assert.Equal(Path.Combine(dir, "part_7_7.txt"), FileService.GetUniqueFileName(Path.Combine(dir, "part_7.txt")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AnOptionSetNameIsMadeValidAndUnused()
        {
            using (var inst = new Installation())
            {
                inst.Start();
                var service = TranslatorService.Instance;
                // A "/" in the name becomes "_". Taken names are matched without regard to case,
                // and the next free suffix is added to the caller's own spelling.
                Assert.Equal("a_b", service.GetValidUserConfigName("a/b"));
                File.WriteAllText(Path.Combine(Settings.UserConfigPath, "Mine.xml"), "");
                File.WriteAllText(Path.Combine(Settings.UserConfigPath, "Mine 1.xml"), "");
                Assert.Equal("mine 2", service.GetValidUserConfigName("mine"));
            }
        }
    }
}
