/*
 * Loads a key/value properties file once and serves lookups through a static singleton.
 * CreateInstance must run before Instance is used; it finds the file in the user profile or else
 * the given bin directory, throws if neither exists, and parses every line in the constructor.
 * GetProperty returns null for any missing key.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ConfigurationManager.Services
{
    internal class TheoremPropsService
    {
        public static TheoremPropsService Instance { get; private set; }
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        private const string theoremProps = "TheoremProps.txt";
        /// <summary>
        /// Keys for GetProperty; TranslatorService also builds keys by prefixing
        /// Theorem.TransExecute. to a configuration name.
        /// </summary>
        public const string COMMON_CONFIG_PATH = "Theorem.CommonConfigurations";
        public const string CAN_WRITE_COMMON = "Theorem.WriteToCommonConfigurations";
        public const string CAT_VIEW = "Theorem.TransExecute.CatView";
        public const string READ_SHIPPED = "Theorem.ReadShippedConfigurations";
        public const string SHIPPED_CONFIG_PATH = "Theorem.ShippedConfigurationsPath";

        // allow for static creation
        public static void CreateInstance(string binPath)
        {
            Instance = new TheoremPropsService(binPath);
        }
        private TheoremPropsService(string binPath)
        {
            var fileName = GetFileLocation(binPath);
            if(fileName == null || !File.Exists(fileName))
                throw new Exception("Failed to locate " + fileName);
            LoadProperties(fileName);
        }

        public string GetProperty(string key)
        {
            return _properties.ContainsKey(key) ? _properties[key] : null;
        }

        private string GetFileLocation(string binPath)
        {
            // The profile copy takes precedence; the bin path is returned even when that file is
            // absent, and the constructor's existence check then throws.
            string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), theoremProps);
            
            //Check for the file (and fall back to bin directory if not)
            if (!File.Exists(fileName))
            {
                fileName = Path.Combine(binPath, theoremProps);
            }
            return fileName;
        }

        //Load all key/value properties into the dictionary
        private void LoadProperties(string fileName)
        {
            string line;
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var sr = new StreamReader(fs))
                while ((line = sr.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;
                    // Only a # in the first column marks a comment; an indented # line is parsed
                    // as an entry.
                    if (line.StartsWith("#"))
                        continue;
                    var index = line.IndexOf('=');
                    // The first = needs at least one character on each side, so =x and key= are
                    // logged as invalid, while a=b=c gives key a and value b=c.
                    if (index > 0 && index < line.Length - 1)
                        try
                        {
                            // The key is trimmed but the value is not, and environment variables
                            // in the value are expanded: A =1 gives key A and value 1, but A= 1
                            // keeps the leading space. A repeated key makes Add throw, so the
                            // first value is kept and a warning is logged.
                            _properties.Add(line.Substring(0, index).Trim(), Environment.ExpandEnvironmentVariables(line.Substring(index + 1)));
                        }
                        catch { LogService.Warning("Error processing line in TheoremProps.txt: " + line); }
                    else
                        LogService.Warning("Invalid Entry in TheoremProps.txt: " + line);
                }
        }
    }
}
