/*
 * Checks what starting an installation gives: which definitions become direct translators, which
 * StartCondition reports each failed stage, and how a saved option set is attached to its
 * translator. Each test changes its own copied installation before calling Start, then reads
 * TranslatorService.Instance, which each Start replaces.
 */
using System;
using System.IO;
using System.Linq;
using ConfigurationManager.Model;
using ConfigurationManager.Services;
using Xunit;

namespace ConfigurationManager.Tests
{
    public class StartTests
    {
        private static string[] DirectNames()
        {
            // Names are sorted so that the comparisons do not depend on the order of discovery.
            return TranslatorService.Instance.DirectTranslators.Select(t => t.CADverterName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void LicensedDefinitionsBecomeDirectTranslatorsAndThe3DPdfOneIsRefused()
        {
            using (var inst = new Installation())
            {
                // The two licensed definitions each get their pages, a single default set and an
                // image file that exists.
                Assert.Equal(StartCondition.Ok, inst.Start());
                Assert.Equal(new[] { "CATIA5_NX", "NX_JT" }, DirectNames());
                var catia = TranslatorService.Instance.DirectTranslators.Single(t => t.CADverterName == "CATIA5_NX");
                Assert.Equal("CATIA V5 -> NX", catia.Name);
                Assert.Equal(new[] { "General", "Files", "Mask" }, catia.ConfigDefinition.Pages.Select(p => p.Name));
                Assert.Equal("<default>", catia.ConfigOptions.Single().Name);
                Assert.True(File.Exists(catia.Image.LocalPath));
            }
        }

        [Fact]
        public void AllKeepsDefinitionsWithoutExecutableAndDisplayKeepsOnlyTheNamedOne()
        {
            using (var inst = new Installation())
            {
                // Removing NX_JT's lines from the settings file leaves it with no executable. A
                // plain start drops it, all: true keeps it, and single keeps only the named
                // translator.
                File.WriteAllLines(inst.PropsFile, File.ReadLines(inst.PropsFile).Where(l => !l.Contains("NX_JT")).ToArray());
                inst.Start();
                Assert.Equal(new[] { "CATIA5_NX" }, DirectNames());
                inst.Start(all: true);
                Assert.Equal(new[] { "CATIA5_NX", "NX_JT" }, DirectNames());
                Assert.Equal(StartCondition.Ok, inst.Start(single: "CATIA5_NX"));
                Assert.Equal(new[] { "CATIA5_NX" }, DirectNames());
            }
        }

        [Theory]
        [InlineData("NoConfigFiles")]
        [InlineData("NoExecutables")]
        [InlineData("NoDefinitions")]
        [InlineData("NoLicense")]
        public void AFailedStageIsReported(string state)
        {
            var expected = Enum.Parse<StartCondition>(state);
            using (var inst = new Installation())
            {
                // Each case breaks one stage. Deleting every definition gives NoConfigFiles, and
                // keeping only the 3DPDF ones gives NoLicense. Emptying each definition gives
                // NoDefinitions, and a settings file with no translator lines gives NoExecutables.
                foreach (var xml in Directory.GetFiles(inst.ConfigPath, "*.xml"))
                {
                    if (expected == StartCondition.NoConfigFiles || (expected == StartCondition.NoLicense && !xml.Contains("3DPDF")))
                        File.Delete(xml);
                    else if (expected == StartCondition.NoDefinitions)
                        File.WriteAllText(xml, "<options name=\"x\" />");
                }
                if (expected == StartCondition.NoExecutables)
                    File.WriteAllText(inst.PropsFile, "# no translators\n");
                Assert.Equal(expected, inst.Start());
            }
        }

        [Fact]
        public void AnOptionSetInTheUserFolderIsAttachedToItsTranslator()
        {
            using (var inst = new Installation())
            {
                Directory.CreateDirectory(inst.UserPath);
                // The set is matched to a translator by its options name attribute, not by its
                // file name, so only CATIA5_NX gets it. The &#9; entity stands for the tab in the
                // command.
                File.WriteAllText(Path.Combine(inst.UserPath, "Saved.xml"),
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><!DOCTYPE options SYSTEM \"options.dtd\">" +
                    "<options name=\"CATIA5_NX\" description=\"Kept\"><page name=\"General\">" +
                    "<data name=\"Retries\" command=\"-retries&#9;5\" /></page></options>");
                inst.Start();
                var saved = (UserOptionsModel)TranslatorService.Instance.DirectTranslators
                    .Single(t => t.CADverterName == "CATIA5_NX").ConfigOptions.Single(o => o.Name == "Saved");
                Assert.Equal("Kept", saved.Description);
                Assert.Equal("General", saved.Pages.Single().Name);
                Assert.Equal(new[] { "-retries\t5" }, saved.GetCommands());
                Assert.DoesNotContain(TranslatorService.Instance.DirectTranslators.Single(t => t.CADverterName == "NX_JT").ConfigOptions, o => o.Name == "Saved");
            }
        }
    }
}
