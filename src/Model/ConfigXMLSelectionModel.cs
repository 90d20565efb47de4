/*
 * Tracks which XML templates are selected for a template-selection option. The constructor reads
 * the earlier selection. This is either a .txt list file, whose first line gives the template
 * folder and whose lines give the selected file names, or a single file name in the folder named
 * by an environment variable. A missing or unknown single name falls back to a default manifest.
 * GetTemplateFiles lists the XML files in the template folder that carry a description element,
 * marking those that are selected. GetTemplateSelection turns the user's choices back into either
 * one template path or a list file.
 */
using System.Collections.Generic;
using System.IO;
using ConfigurationManager.Services;
using System.Xml;
using System;

namespace ConfigurationManager.Model
{
    class ConfigXMLSelectionModel
    {
        private const string DEFAULT_TEMPLATE = "defaultManifest.xml";
        /// <summary>
        /// XML files without an element of exactly this qualified name are not offered as
        /// templates.
        /// </summary>
        private const string XML_DESCRIPTION_ELEMENT = "TS_PDF:TemplateFileDescription";
        private readonly string _defaultPath;
        private string _templateSelection;
        private readonly List<string> _selectedNames = new List<string>();
        private string _templatePath;

        public ConfigXMLSelectionModel(string templateSelection)
        {
            // Lookup default path for xml templates
            _defaultPath = Environment.GetEnvironmentVariable("TS_3DPDF_PUBLISH_DIR");
            // Only a missing variable throws; an empty value is accepted.
            if (_defaultPath == null)
            {
                throw new ArgumentNullException("TS_3DPDF_PUBLISH_DIR", "Missing environment variable.");
            }

            _templateSelection = templateSelection;
            if (!string.IsNullOrEmpty(_templateSelection) && _templateSelection.EndsWith(".txt") && File.Exists(_templateSelection))
            {
                string line;
                bool firstline = true;
                // An empty list file keeps the publish folder.
                _templatePath = _defaultPath;
                using (var fs = new FileStream(_templateSelection, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var file = new StreamReader(fs))
                {
                    while ((line = file.ReadLine()) != null)
                    {
                        if (firstline == true)
                        {
                            // Only the first line sets the folder. Later lines contribute just
                            // their file names, which are matched against files in that first
                            // folder.
                            _templatePath = Path.GetDirectoryName(line);
                            firstline = false;
                        }
                        _selectedNames.Add(Path.GetFileName(line));
                    }
                }
                return;
            }
            else if(string.IsNullOrEmpty(_templateSelection) || !File.Exists(Path.Combine(_defaultPath, _templateSelection)))
            {
                // A name that is not a file in the publish folder, or no name at all, is replaced
                // by the default manifest name.
                _templateSelection = DEFAULT_TEMPLATE;
            }
            _selectedNames.Add(Path.GetFileName(_templateSelection));
            _templatePath = _defaultPath;
        }

        public string TemplatePath
        {
            get { return _templatePath; }
            set { _templatePath = value; }
        }

        public List<SelectableName> GetTemplateFiles()
        {
            var templates = new List<SelectableName>();
            if (Directory.Exists(_templatePath))
            {
                foreach (var file in Directory.EnumerateFiles(_templatePath, "*.xml"))
                {
                    var description = this.ReadDescription(file);
                    if (!string.IsNullOrEmpty(description))
                    {
                        var name = Path.GetFileName(file);
                        templates.Add(new SelectableName() { Name = name, Description = description, IsSelected = _selectedNames.Contains(name) });
                    }
                }
            }
            return templates;
        }

        /// <summary>
        /// A single selection in the publish folder is returned as its full path. Anything else
        /// (several selections, none, or a different folder) is written to a list file of full
        /// paths, one per line, and that file's path is returned.
        /// </summary>
        public string GetTemplateSelection(IEnumerable<SelectableName> xmlFiles)
        {
            string path;
            bool defaultpath = _templatePath == _defaultPath;
            var selectedNames = new List<string>();

            foreach (var name in (xmlFiles))
            {
                if (name.IsSelected)
                {
                    selectedNames.Add(name.Name);
                }
            }

            if (defaultpath && selectedNames.Count == 1)
            {
                path = Path.Combine(_templatePath, selectedNames[0]);
            }
            else
            {
                // An existing list file is overwritten in place; otherwise a new file name is
                // derived from templates_1.txt in the user configuration folder.
                if (_templateSelection.EndsWith(".txt"))
                {
                    path = _templateSelection;
                }
                else
                {
                    path = FileService.GetUniqueFileName(Path.Combine(Settings.UserConfigPath, "templates_1.txt"));
                }
                using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var file = new StreamWriter(fs))
                {
                    foreach (var name in selectedNames)
                    {
                        file.WriteLine(Path.Combine(_templatePath, name));
                    }
                }
            }
            return path;
        }

        #region Private methods

        /// <summary>
        /// Returns the text of the first description element. It returns null when the element is
        /// missing, or when the file cannot be opened or parsed, because every exception is
        /// swallowed.
        /// </summary>
        private string ReadDescription(string xmlFile)
        {
            var settings = new XmlReaderSettings();
            var description = (string)null;
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            try
            {
                using (var fs = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = XmlReader.Create(fs, settings))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == XML_DESCRIPTION_ELEMENT)
                        {
                            description = reader.ReadElementContentAsString();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }

            return description;
        }
        #endregion
    }
}
