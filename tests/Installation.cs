using System;
using System.IO;
using ConfigurationManager.Model;
using ConfigurationManager.Services;
using Xunit;

// The program keeps static state (Settings, TranslatorService.Instance, the current directory).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConfigurationManager.Tests
{
    /// <summary>
    /// A temporary copy of stubs/tsinst, with the user's folders under it, started as App.Main
    /// starts the installation.
    /// </summary>
    sealed class Installation : IDisposable
    {
        public readonly string Root;
        public readonly string TsInst;
        public readonly string UserPath;

        public Installation()
        {
            Root = Path.Combine(Path.GetTempPath(), "cm-tests-" + Guid.NewGuid().ToString("N"));
            TsInst = Path.Combine(Root, "tsinst");
            UserPath = Path.Combine(Root, ".config", "theorem", "configure");
            var stubs = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs", "tsinst")))
                stubs = Path.GetDirectoryName(stubs);
            Copy(Path.Combine(stubs, "stubs", "tsinst"), TsInst);
            // The user's folders are only found once they exist.
            Directory.CreateDirectory(Path.Combine(Root, ".config"));
            Environment.SetEnvironmentVariable("TS_INST", TsInst);
            Environment.SetEnvironmentVariable("TS_3DPDF_PUBLISH_DIR", Path.Combine(TsInst, "publish"));
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, ".config"));
        }

        public string ConfigPath => Path.Combine(TsInst, "data", "config");
        public string PropsFile => Path.Combine(TsInst, "bin", "TheoremProps.txt");

        /// <summary>
        /// App.Main's steps: settings file, Settings, the user folder with options.dtd, then the
        /// translators (-all or -display NAME).
        /// </summary>
        public StartCondition Start(bool all = false, string single = null)
        {
            TheoremPropsService.CreateInstance(Path.Combine(TsInst, "bin"));
            Settings.Initialise(TsInst, TheoremPropsService.Instance);
            Directory.CreateDirectory(Settings.UserConfigPath);
            var dtd = Path.Combine(Settings.UserConfigPath, "options.dtd");
            if (!File.Exists(dtd))
                File.Copy(Path.Combine(TsInst, "configure", "options.dtd"), dtd);
            return single != null ? TranslatorService.CreateSingleInstance(single) : TranslatorService.CreateInstance(all);
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
