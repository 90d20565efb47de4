/*
 * Starts the program: reads command-line switches, finds the install directory from the TS_INST
 * environment variable or, if it is unset, from the "set" lines of a ts_env.bat file, then sets up
 * the services from that directory. It registers which window shows each view model and makes sure
 * the user configuration folder exists and holds options.dtd. It then asks TranslatorService for a
 * start condition and runs the WPF application only when that is Ok; every other outcome ends with
 * an error message box. Unhandled exceptions anywhere are reported in a message box and end the
 * process with exit code 1.
 */
using System;
using System.IO;
using System.Windows;
using ConfigurationManager.Services;

namespace ConfigurationManager
{
    /// <summary>
    /// Interaction logic for App.xaml. Also the start-up class.
    /// </summary>
    public partial class App : Application
    {
        [STAThread]
        public static void Main()
        {
            // Registered before anything else so that exceptions raised during start-up, such as
            // while reading the batch file, also reach the handler.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);
            
            LogService.Message("START: " + Environment.CommandLine);
            
            // Index 0 holds the program path, which matches none of the switches. For "-debug 3
            // -display X" the loop gives logLevel 3, singleTranslator true and translatorName "X".
            var args = Environment.GetCommandLineArgs();
            bool allTranslators = false;
            bool singleTranslator = false;
            string translatorName = "";
            int logLevel = 0;

            for (int i = 0; i < args.Length; ++i)
            {
                // The bounds check makes a trailing "-debug" with no value be ignored, and ++i
                // consumes the value so it is not read again as a switch. If the value is not a
                // number, TryParse leaves logLevel at 0.
                if (args[i] == "-debug" && i + 1 < args.Length)
                {
                    Int32.TryParse(args[++i], out logLevel);
                }
                else if (args[i] == "-all")
                {
                    allTranslators = true;
                }
                else if (args[i] == "-display" && i + 1 < args.Length)
                {
                    // When both "-display" and "-all" are given, "-display" wins, because
                    // singleTranslator is tested first further down.
                    singleTranslator = true;
                    translatorName = args[++i];
                }
            }

            LogService.LogLevel = logLevel;

            // The batch file is read only when the variable is missing. A variable that is defined
            // but empty skips this block and then fails the check further down.
            var tsInst = Environment.GetEnvironmentVariable("TS_INST");
            if (tsInst == null)
            {
                // The batch file is looked for in the parent of the current working directory, so
                // the result depends on where the program was started from.
                string batFile = Directory.GetParent(Environment.CurrentDirectory).ToString() + "\\ts_env.bat";
                if (File.Exists(batFile))
                {
                    foreach (var line in File.ReadLines(batFile))
                    {
                        // Matching is case-insensitive, so "SET" and "set" lines are both used.
                        if (line.StartsWith("set", StringComparison.OrdinalIgnoreCase) && line.Contains('='))
                        {
                            // Takes the text between the first space and the first '=', so "set
                            // TS_INST=C:\ts" gives the key "TS_INST". Lines without '=', such as
                            // "setlocal", are skipped.
                            string key = line.Substring(line.IndexOf(' ') + 1);
                            key = key.Substring(0, key.IndexOf('='));
                            string value = line.Substring(line.IndexOf('=') + 1);
                            // handle things like PATH=%PATH%;
                            if (value.IndexOf("%") < value.LastIndexOf("%"))
                            {
                                string var = value.Substring(value.IndexOf("%") + 1, value.LastIndexOf("%") - value.IndexOf("%") - 1);
                                string val = Environment.GetEnvironmentVariable(var);
                                // If the variable is undefined, val is null, and Replace with null
                                // removes the "%name%" text.
                                value = value.Replace("%" + var + "%", val);
                            }
                            // Sets the variable only for this process and the processes it starts,
                            // so later lines of the same file can refer to it.
                            Environment.SetEnvironmentVariable(key, value);
                        }
                    }
                    // Re-read after every line has been applied, because any line of the file may
                    // have set TS_INST.
                    tsInst = Environment.GetEnvironmentVariable("TS_INST");
                }
            }

            // Returning from Main here ends the program before any App object or window has been
            // created.
            if (String.IsNullOrEmpty(tsInst) || !Directory.Exists(tsInst))
            {
                MessageBox.Show("The TS_INST environment variable has not been defined.",
                                "Environment Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);

                return;
            }

            var binPath = Path.Combine(tsInst, "bin");

            // Must run before Settings.Initialise, which is given the instance this call creates.
            TheoremPropsService.CreateInstance(binPath);

            Services.Settings.Initialise(tsInst, TheoremPropsService.Instance);

            // Each inner array pairs a view model type with the window type registered for it.
            DialogService.SetViewMappings(new Type[][] {
                new Type[] { typeof(ViewModel.CatiaFileViewModel),         typeof(View.CatiaFileView) },
                new Type[] { typeof(ViewModel.ConfigFileListViewModel),    typeof(View.ConfigFileListView) },
                new Type[] { typeof(ViewModel.ConfigTemplateListViewModel),typeof(View.ConfigTemplateListView) },
                new Type[] { typeof(ViewModel.ConfigXMLSelectionViewModel),typeof(View.ConfigXMLSelectionView) },
                new Type[] { typeof(ViewModel.MaskLayersViewModel),        typeof(View.MaskLayersView) },
                new Type[] { typeof(ViewModel.OptionMenuViewModel),        typeof(View.OptionMenuView) },
                new Type[] { typeof(ViewModel.SearchPathsViewModel),       typeof(View.SearchPathsView) }});

            // UserConfigPath is read only after Settings.Initialise has run.
            if (InitialiseUserConfigPath(tsInst, Services.Settings.UserConfigPath))
            {
                Model.StartCondition startCond;

                if (singleTranslator)
                {
                    // In single-translator mode the translator name from "-display" is passed on
                    // as given, and may be empty.
                    startCond = TranslatorService.CreateSingleInstance(translatorName);
                }
                else
                {
                    startCond = TranslatorService.CreateInstance(allTranslators);
                }

                if (startCond == Model.StartCondition.Ok)
                {
                    // The App object is created only on success, so every error box above and
                    // below is shown without a running Application. Run blocks until the
                    // application shuts down.
                    App app = new App();
                    app.InitializeComponent();
                    app.Run();
                }
                else if (startCond == Model.StartCondition.NoConfigFiles)
                {
                    MessageBox.Show("The configuration data files could not be found." + 
                                    "\nPlease repair or reinstall the software.",
                                    "Configuration Manager",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                }
                else if (startCond == Model.StartCondition.NoExecutables)
                {
                    MessageBox.Show("No translator executables could be found." + 
                                    "\nPlease repair or reinstall the software.",
                                    "Configuration Manager",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                }
                else if (startCond == Model.StartCondition.NoDefinitions)
                {
                    MessageBox.Show("No valid configuration data files could not be found." + 
                                    "\nPlease repair or reinstall the software.",
                                    "Configuration Manager",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                }
                else if (startCond == Model.StartCondition.NoLicense)
                {
                    MessageBox.Show("The Configuration License feature is not available." + 
                                    "\nPlease contact Northwind Software for more information.",
                                    "Configuration Manager",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                }
                else
                {
                    // Covers every start condition not tested above.
                    MessageBox.Show("No Translators are available to configure!",
                                    "Configuration Manager",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("The Configuration path is not valid:\n\n" + Services.Settings.UserConfigPath,
                                "Configuration Manager",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the exception message and ends the process. The finally block makes sure the
        /// shutdown still happens if the cast or the message box throws. It calls Shutdown(1) when
        /// a WPF Application exists, and otherwise calls Environment.Exit(1).
        /// </summary>
        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = (Exception)e.ExceptionObject;
                Console.WriteLine("Exception:\n" + ex.Message);
                MessageBox.Show("Exception detected - Please contact your System Administrator with the following information:\n\n" + ex.Message,
                                "Fatal Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
            finally
            {
                if (Application.Current != null)
                {
                    // This will stop the Application gracefully...
                    Application.Current.Shutdown(1);
                }
                else
                {
                    // There is no Application environment
                    // Forcefully stops the AppDomain/Application
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// Returns true only when the folder exists or could be created, passes
        /// FileService.IsPathValid, and holds options.dtd. Any exception, including a failed copy
        /// because the source file is missing, is logged and turns into false.
        /// </summary>
        private static bool InitialiseUserConfigPath(string tsInst, string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                if (!Services.FileService.IsPathValid(path, true))
                {
                    LogService.Error("Invalid configuration path: " + path);
                    return false;
                }

                string optFile = Path.Combine(path, "options.dtd");
                // An existing options.dtd in the user folder is kept and never overwritten with
                // the installed copy.
                if (!File.Exists(optFile))
                {
                    File.Copy(Path.Combine(tsInst, "configure", "options.dtd"), optFile);
                }
            }
            catch (Exception e)
            {
                LogService.Error("Failed to validate configuration path: " + e.Message);
                return false;
            }

            return true;
        }
    }
}
