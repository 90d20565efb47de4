/*
 * Builds the singleton catalogue of translator configurations. A Create method gathers user option
 * files from the user, common and shipped directories into a dictionary keyed by option name. It
 * then lists the definition XML files and passes both to the private constructor. The constructor
 * filters each definition by name, executable, parse result and license, attaches matching user
 * options, and files it as a direct, read or write translator. StartState records the outcome, and
 * the instance then answers list queries and proposes unique user option names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ConfigurationManager.Model;
using Microsoft.Win32;

namespace ConfigurationManager.Services
{
    internal class TranslatorService
    {
        /// <summary>
        /// All accepted configurations in the order direct, read, write; built at the end of the
        /// constructor and used only by the name uniqueness check.
        /// </summary>
        private readonly List<ICADverter> _allCadverters;
        private readonly List<ICADverter> _readTranslators = new List<ICADverter>();
        private readonly List<ICADverter> _writeTranslators = new List<ICADverter>();
        private readonly List<ICADverter> _directTranslators = new List<ICADverter>();

        /// <summary>
        /// Assigned only by CreateInstance or CreateSingleInstance, and left untouched when they
        /// return NoConfigFiles, so after such a call it may be null or an earlier instance.
        /// </summary>
        public static TranslatorService Instance { get; private set; }

        private TranslatorService(bool isShowingAll, Dictionary<string, UserOptionsModel> allUserOptions, string[] xmlFiles, string singleConfig)
        {
            string name, exe;
            ConfigDefinitionsModel defs;

            // These flags record how far any file got through the filter chain; the earliest stage
            // that no file passed decides StartState at the end.
            bool foundExecutables = false;
            bool foundConfigurations = false;
            bool hasLicense = false;

            bool considerSingle = false;

            // An empty singleConfig, as CreateInstance passes, disables the name filter so every
            // file is considered.
            if (!string.IsNullOrEmpty(singleConfig))
                considerSingle = true;

            foreach(var xmlFile in xmlFiles)
            {
                name = Path.GetFileNameWithoutExtension(xmlFile);
                if (considerSingle && name != singleConfig)
                    continue;
                if (name.Contains("_Read") || name.Contains("Write_"))
                    continue;  // no legs in this version

                // When isShowingAll is true the executable check is skipped, so every file that
                // reaches this point counts as having an executable.
                if (!isShowingAll)
                {
                    // The executable path comes from the properties file, so
                    // TheoremPropsService.CreateInstance must have run before this constructor.
                    exe = TheoremPropsService.Instance.GetProperty("Theorem.TransExecute." + name);
                    if (exe == null) // not available
                    {
                        LogService.Info("Translator not available: " + name);
                        continue;
                    }

                    // A configured path that does not exist may still hold an unexpanded
                    // environment variable; the values under the 64-bit LocalMachine registry
                    // subkey below are tried as substitutes.
                    if (exe != null && !File.Exists(exe))
                    {
                        using var reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                        using var regKey = reg.OpenSubKey(@"SOFTWARE\PelmeRio\CADVerter", false);
                        if (regKey != null)
                        {
                            var valueNames = regKey.GetValueNames();

                            LogService.Info("Searching for CADverter entry in registry: " + name);
                            foreach(string s in valueNames)
                            {
                                // The text between the first two percent signs is compared with
                                // each registry value name; on a match everything up to the last
                                // percent sign is replaced by that value's data. For example
                                // %ROOT%\bin\t.exe with ROOT = C:\App becomes C:\App\bin\t.exe,
                                // used only if that file exists.
                                if(exe.Contains("%") && exe.Split('%')[1] == s)
                                {
                                    var keyValue = (string)regKey.GetValue(s);
                                    var substring = exe.Substring(exe.LastIndexOf('%') + 1);
                                    
                                    substring = keyValue + substring;
                                    if(File.Exists(substring))
                                    {
                                        exe = substring;
                                        break;
                                    }
                                }
                            }
                        }
                        // If the subkey is absent or no registry value produced an existing file,
                        // the configuration is skipped as unavailable.
                        if(exe == null || !File.Exists(exe))
                        {
                            LogService.Info("Translator not available: " + name);
                            continue;
                        }  
                    }
                }
                foundExecutables = true;

                try
                {
                    // Parsing and validation are left to ConfigDefinitionsModel; a file it rejects
                    // is logged and skipped without setting foundConfigurations.
                    defs = new ConfigDefinitionsModel(xmlFile);
                }
                catch(Exception e)
                {
                    LogService.Warning("Exception processing CADverter configuration file [" + xmlFile + "]: " + e.Message);
                    continue;
                }
                foundConfigurations = true;

                // The definition's CADFamily and CADFamilyWrite are passed to
                // LicenseService.Check; an unlicensed definition is logged and skipped.
                if (!LicenseService.Check(defs.CADFamily, defs.CADFamilyWrite))
                {
                    LogService.Warning("Translator not licensed: " + name);
                    continue;
                }
                hasLicense = true;
               
                //To get our User Options, we do not have to care where we got them from
                //Just find all with the CADverter that match this configuration
                var usersForThisConfig = new List<UserOptionsModel>();
                // Each translator's option list starts with an entry built from the definition
                // name alone, followed by every loaded user option whose CADverter equals this
                // file name.
                usersForThisConfig.Add(
                    new UserOptionsModel(defs.Name, null, null)
                );
                foreach (var userOptions in allUserOptions.Values)
                {
                    if (userOptions.CADverter == name)
                        usersForThisConfig.Add(userOptions);
                }

                //Put this configuration into the relevant list based on which decoders/encoders it has
                if (defs.IsDirect)
                    _directTranslators.Add(new CADverterModel(name, defs, usersForThisConfig.ToArray()));
                else if (defs.IsReadLeg)
                    _readTranslators.Add(new CADverterModel(name, defs, usersForThisConfig.ToArray()));
                else
                    _writeTranslators.Add(new CADverterModel(name, defs, usersForThisConfig.ToArray()));
            }

            // The if-chain above gives IsDirect precedence over IsReadLeg and sends everything
            // else to the write list; here the three lists are copied into one, direct first.
            _allCadverters = new List<ICADverter>(_directTranslators);
            _allCadverters.AddRange(_readTranslators);
            _allCadverters.AddRange(_writeTranslators);

            LogService.Info("Direct translators: " + _directTranslators.Count);
            LogService.Info("Read translators:   " + _readTranslators.Count);
            LogService.Info("Write translators:  " + _writeTranslators.Count);

            // Example: if every file had an executable and parsed but none was licensed, the
            // result is NoLicense; Ok needs only one file to pass every check.
            if (!foundExecutables)
                StartState = StartCondition.NoExecutables;
            else if (!foundConfigurations)
                StartState = StartCondition.NoDefinitions;
            else if (!hasLicense)
                StartState = StartCondition.NoLicense;
            else
                StartState = StartCondition.Ok;
        }

        /// <summary>
        /// Create the singleton instance by checking and loading the CADverter definitions to memory
        /// Note that the *Model classes perform checks for validity, so we don't have to
        /// </summary>
        /// <param name="isShowingAll">Whether to show all configurations (not just the ones with executables)</param>
        public static StartCondition CreateInstance(bool isShowingAll)
        {
            string[] xmlFiles;

            var allUserOptions = new Dictionary<string, UserOptionsModel>();

            // Each optional directory must pass FileService.IsPathValid before its settings flag
            // counts; a common path that fails this also disables writing to it.
            var commonPath = Settings.CommonConfigPath;
            var commonPathOk = FileService.IsPathValid(commonPath, false);
            var canWriteCommon = commonPathOk && Settings.CanWriteCommon;
            var shippedPath = Settings.ShippedConfigPath;
            var shippedPathOk = FileService.IsPathValid(shippedPath, false);
            var readShipped = shippedPathOk && Settings.ReadShipped;

            //Read configs with user options, from this user, shipped, and/or common
            //The priority order is:
            //  Common - if not allowed to write
            //  User
            //  Common - if allowed to write and has entry
            //  Shipped - if allowed to read
            if (!canWriteCommon)
            {
                // User option files are loaded only when the common directory is not writable. Two
                // files with the same option name make Add throw, which is caught, so the later
                // file is logged and dropped.
                xmlFiles = Directory.GetFiles(Settings.UserConfigPath, "*.xml");
                foreach (var userOptionsPath in xmlFiles)
                {
                    try
                    {
                        UserOptionsModel userOptions = new UserOptionsModel(userOptionsPath, false);
                        allUserOptions.Add(userOptions.Name, userOptions);
                    }
                    catch (Exception e)
                    {
                        LogService.Warning("A problem occurred processing user configuration file [" + userOptionsPath + "]: " + e.Message);
                    }
                }
            }
            if (commonPathOk)
            {
                xmlFiles = Directory.GetFiles(commonPath, "*.xml");
                foreach (var userOptionsPath in xmlFiles)
                {
                    try
                    {
                        // Common files take !canWriteCommon as the second constructor argument and
                        // replace any user entry with the same name, so on a clash the common
                        // version wins.
                        UserOptionsModel userOptions = new UserOptionsModel(userOptionsPath, !canWriteCommon);
                        if (allUserOptions.ContainsKey(userOptions.Name))
                            allUserOptions[userOptions.Name] = userOptions;
                        else
                            allUserOptions.Add(userOptions.Name, userOptions);
                    }
                    catch (Exception e)
                    {
                        LogService.Warning("A problem occurred processing user configuration file [" + userOptionsPath + "]: " + e.Message);
                    }
                }
            }
            if (readShipped)
            {
                xmlFiles = Directory.GetFiles(shippedPath, "*.xml");
                foreach (var userOptionsPath in xmlFiles)
                {
                    try
                    {
                        // Shipped files go through Add, so they never replace an earlier entry; a
                        // clashing name throws, is logged as a warning and that shipped file is
                        // ignored.
                        UserOptionsModel userOptions = new UserOptionsModel(userOptionsPath, true);
                        allUserOptions.Add(userOptions.Name, userOptions);
                    }
                    catch (Exception e)
                    {
                        LogService.Warning("A problem occurred processing user configuration file [" + userOptionsPath + "]: " + e.Message);
                    }
                }
            }

            //Read configs without user options, from the shipped CADverter configuration path
            xmlFiles = Directory.GetFiles(Settings.ConfigPath, "*.xml");

            // With no definition files the method returns before constructing anything, so
            // Instance is not assigned.
            if (xmlFiles.Length == 0)
                return StartCondition.NoConfigFiles;

            Instance = new TranslatorService(isShowingAll, allUserOptions, xmlFiles, "");
            return Instance.StartState;
        }

        /// <summary>
        /// Loads options exactly as CreateInstance does, but the constructor keeps only the
        /// definition file whose name equals singleConfig and always checks for executables.
        /// </summary>
        public static StartCondition CreateSingleInstance(string singleConfig)
        {
            string[] xmlFiles;

            var allUserOptions = new Dictionary<string, UserOptionsModel>();

            var commonPath = Settings.CommonConfigPath;
            var commonPathOk = FileService.IsPathValid(commonPath, false);
            var canWriteCommon = commonPathOk && Settings.CanWriteCommon;
            var shippedPath = Settings.ShippedConfigPath;
            var shippedPathOk = FileService.IsPathValid(shippedPath, false);
            var readShipped = shippedPathOk && Settings.ReadShipped;

            //Read configs with user options, from this user, shipped, and/or common
            //The priority order is:
            //  Common - if not allowed to write
            //  User
            //  Common - if allowed to write and has entry
            //  Shipped - if allowed to read
            if (!canWriteCommon)
            {
                xmlFiles = Directory.GetFiles(Settings.UserConfigPath, "*.xml");
                foreach (var userOptionsPath in xmlFiles)
                {
                    try
                    {
                        UserOptionsModel userOptions = new UserOptionsModel(userOptionsPath, false);
                        allUserOptions.Add(userOptions.Name, userOptions);
                    }
                    catch (Exception e)
                    {
                        LogService.Warning("A problem occurred processing user configuration file [" + userOptionsPath + "]: " + e.Message);
                    }
                }
            }
            if (commonPathOk)
            {
                xmlFiles = Directory.GetFiles(commonPath, "*.xml");
                foreach (var userOptionsPath in xmlFiles)
                {
                    try
                    {
                        UserOptionsModel userOptions = new UserOptionsModel(userOptionsPath, !canWriteCommon);
                        if (allUserOptions.ContainsKey(userOptions.Name))
                            allUserOptions[userOptions.Name] = userOptions;
                        else
                            allUserOptions.Add(userOptions.Name, userOptions);
                    }
                    catch (Exception e)
                    {
                        LogService.Warning("A problem occurred processing user configuration file [" + userOptionsPath + "]: " + e.Message);
                    }
                }
            }
            if (readShipped)
            {
                xmlFiles = Directory.GetFiles(shippedPath, "*.xml");
                foreach (var userOptionsPath in xmlFiles)
                {
                    try
                    {
                        UserOptionsModel userOptions = new UserOptionsModel(userOptionsPath, true);
                        allUserOptions.Add(userOptions.Name, userOptions);
                    }
                    catch (Exception e)
                    {
                        LogService.Warning("A problem occurred processing user configuration file [" + userOptionsPath + "]: " + e.Message);
                    }
                }
            }

            //Read configs without user options, from the shipped CADverter configuration path
            xmlFiles = Directory.GetFiles(Settings.ConfigPath, "*.xml");

            if (xmlFiles.Length == 0)
                return StartCondition.NoConfigFiles;

            // With isShowingAll false, a single configuration whose executable cannot be found is
            // dropped and StartState reports NoExecutables.
            Instance = new TranslatorService(false, allUserOptions, xmlFiles, singleConfig);
            return Instance.StartState;
        }

        public StartCondition StartState { get; private set; }
        /// <summary>
        /// These return the live lists, so a caller that modifies one changes the service's own
        /// state; _allCadverters is a separate list and does not see such changes.
        /// </summary>
        public List<ICADverter> ReadLegs { get { return _readTranslators; } }
        public List<ICADverter> WriteLegs { get { return _writeTranslators; } }
        public List<ICADverter> DirectTranslators { get { return _directTranslators; } }

        /// <summary>
        /// Every character invalid in a file name becomes an underscore, then a space and a counter
        /// are appended until the name is free. Example: a/b becomes a_b; if a_b is taken but a_b 1
        /// is not, a_b 1 is returned, and if both are taken the loop moves on to a_b 2.
        /// </summary>
        public string GetValidUserConfigName(string name)
        {
            foreach(var c in System.IO.Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            if (!IsUserConfigNameUnique(name))
            {
                int i = 1;
                for (; !IsUserConfigNameUnique(name + " " + i); i++);
                name = name + " " + i;
            }
            return name;
        }

        /// <summary>
        /// Comparison is case-insensitive against every option in each accepted translator's
        /// ConfigOptions and against the .xml file names in the user config directory; the common
        /// and shipped directories are not checked.
        /// </summary>
        private bool IsUserConfigNameUnique(string name)
        {
            //Check that this name does not match the name of a configuration's options
            foreach (var configInfo in _allCadverters)
            {
                foreach (var option in configInfo.ConfigOptions)
                    if (option.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        return false;
            }
            //... nor the filename of any existing options files
            foreach(var file in Directory.EnumerateFiles(Settings.UserConfigPath, "*.xml"))
            {
                // The directory is enumerated afresh on every call, so files written since startup
                // are counted.
                if (Path.GetFileNameWithoutExtension(file).Equals(name, StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }
    }
}
