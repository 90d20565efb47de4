/*
 * Loads one translator definition from a DTD-validated XML file; the file name also supplies the
 * translator kind and the CAD system names. The public constructor derives those from the file
 * name. ReadConfig then reads the <config> attributes and each <page>, ReadPage reads its <data>
 * trees through the recursive ReadData and ReadItem, and ReadExternalChoice fills choice lists
 * from files named by environment variables. Every page's Changed event is forwarded as
 * DefinitionChanged, for loaded pages and for the copies made by Clone alike, and Dispose detaches
 * those handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.IO;
using ConfigurationManager.Services;

namespace ConfigurationManager.Model
{
    class ConfigDefinitionsModel : IConfigDefinition, ICloneable, IDisposable
    {
        #region const values
        /// <summary>
        /// Element and attribute names the reader expects; any other attribute on a config, data or
        /// item element throws.
        /// </summary>
        private const string E_ROOT = "config";
        private const string E_PAGE = "page";
        private const string E_DATA = "data";
        private const string E_ITEM = "item";
        private const string A_NAME = "name";
        private const string A_FAMILY = "family";
        private const string A_FAMILY_WRITE = "family_write";
        private const string A_ICON = "icon";
        private const string A_ICON_WRITE = "icon_write";
        private const string A_HELP = "help";
        private const string A_FILTER = "filter";
        private const string A_FILTER_WRITE = "filter_write";
        private const string A_DESC = "description";
        private const string A_TYPE = "type";
        private const string A_WHEN = "when";
        private const string A_COMMAND = "command";
        private const string A_CTRUE = "command_true";
        private const string A_CFALSE = "command_false";
        private const string A_VALUE = "value";
        private const string A_DEFAULT = "default";
        private const string A_EXCLUDE_WRITE = "exclude_write";
        #endregion

        private string _name;
        private string _cadSystem;
        private string _cadSystemWrite;
        private string _cadFamily;
        private string _cadFamilyWrite;
        private TranslatorType _type;
        private string _title;
        private string _icon;
        private string _iconWrite;
        private string _help;
        private string _filter;
        private string _filterWrite;
        private string _excludeWrite;
        private readonly ObservableCollection<IConfigPage> _pages = new ObservableCollection<IConfigPage>();

        public event Action DefinitionChanged;

        /// <summary>
        /// Used by Clone. Scalar fields are copied, and each page is cloned and hooked to this
        /// copy's OnPageChanged, so edits to the copy raise only the copy's DefinitionChanged.
        /// </summary>
        private ConfigDefinitionsModel(ConfigDefinitionsModel copy)
        {
            _cadFamily = copy._cadFamily;
            _cadFamilyWrite = copy._cadFamilyWrite;
            _cadSystem = copy._cadSystem;
            _cadSystemWrite = copy._cadSystemWrite;
            _filter = copy._filter;
            _filterWrite = copy._filterWrite;
            _help = copy._help;
            _icon = copy._icon;
            _iconWrite = copy._iconWrite;
            _name = copy._name;
            _title = copy._title;
            _type = copy._type;
            _excludeWrite = copy._excludeWrite;

            foreach (IConfigPage page in copy._pages)
            {
                var clone = page.Clone() as IConfigPage;
                clone.Changed += new Action(OnPageChanged);
                _pages.Add(clone);
            }
        }

        /// <summary>
        /// Three name forms are recognised. "Cat_Read" is a read leg with system "Cat", and
        /// "Write_Step" is a write leg with system "Step". Any other name is direct and is split at
        /// its first '_', so "Cat_Step" gives "Cat" and "Step". A direct name without '_' makes
        /// Substring throw.
        /// </summary>
        public ConfigDefinitionsModel(string fileName)
        {
            // [name].trans.xml
            int i = fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1;
            // The name is the file name cut at its first dot, so C:\d\Cat_Read.trans.xml gives
            // "Cat_Read".
            _name = fileName.Substring(i, fileName.IndexOf('.', i) - i);

            // read, write or direct
            if (_name.EndsWith("_Read"))
            {
                _type = Model.TranslatorType.ReadLeg;
                _cadSystem = _name.Substring(0, _name.IndexOf('_'));
            }
            else if (_name.StartsWith("Write_"))
            {
                _type = Model.TranslatorType.WriteLeg;
                _cadSystem = _name.Substring(_name.IndexOf('_') + 1);
            }
            else
            {
                _type = Model.TranslatorType.Direct;
                _cadSystem = _name.Substring(0, _name.IndexOf('_'));
                _cadSystemWrite = _name.Substring(_name.IndexOf('_') + 1);
            }

            // Saves the current directory so the finally block can restore it even when parsing
            // throws; the change applies to the whole process while the file is being read.
            string cwd = System.IO.Directory.GetCurrentDirectory();

            // dtd files are next to xml files
            Directory.SetCurrentDirectory(fileName.Substring(0, fileName.LastIndexOf(Path.DirectorySeparatorChar)));

            try
            {
                // parse the file
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTD validation runs while the file is read, so a file that breaks its DTD makes
                // XmlReader throw out of this constructor.
                settings.ValidationType = ValidationType.DTD;
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.XmlResolver = new XmlUrlResolver();
                settings.IgnoreComments = true;
                settings.IgnoreWhitespace = true;

                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (XmlReader xml = XmlReader.Create(fs, settings))
                    {
                        // Each top-level element is handed to ReadConfig as a subtree.
                        while (xml.Read())
                            if (xml.NodeType == XmlNodeType.Element)
                                ReadConfig(xml.ReadSubtree());
                    }
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        #region IConfigDefinition
        public string Title
        {
            get { return _title; }
        }

        public string Help
        {
            get { return _help; }
        }

        public string Icon
        {
            get { return _icon; }
        }

        public string IconWrite
        {
            get { return _iconWrite; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string CADSystem
        {
            get { return _cadSystem; }
        }

        public string CADSystemWrite
        {
            get { return _cadSystemWrite; }
        }

        public string CADFamily
        {
            get { return _cadFamily; }
        }

        public string CADFamilyWrite
        {
            get { return _cadFamilyWrite; }
        }

        public string Filter
        {
            get { return _filter; }
        }

        public string FilterWrite
        {
            get { return _filterWrite; }
        }

        public TranslatorType TranslatorType
        {
            get { return _type; }
        }

        public bool IsReadLeg
        {
            get { return _type == Model.TranslatorType.ReadLeg; }
        }

        public bool IsWriteLeg
        {
            get { return _type == Model.TranslatorType.WriteLeg; }
        }

        public bool IsDirect
        {
            get { return _type == Model.TranslatorType.Direct; }
        }

        public ObservableCollection<IConfigPage> Pages
        {
            get { return _pages; }
        }

        public string ExcludeWrite
        {
            get { return _excludeWrite; }
        }

        /// <summary>
        /// Returns the text after the last comma of the write filter, or of the read filter when
        /// the write filter is blank; "Parts,prt,asm" gives "asm", and a filter with no comma is
        /// returned whole.
        /// </summary>
        public string GetFileExtension()
        {
            if (!String.IsNullOrWhiteSpace(_filterWrite))
                return _filterWrite.Substring(_filterWrite.LastIndexOf(',') + 1);
            else if (!String.IsNullOrWhiteSpace(_filter))
                return _filter.Substring(_filter.LastIndexOf(',') + 1);
            else
                return null;
        }

        /// <summary>
        /// The first comma-separated part is the description and each later part is an extension,
        /// so "Parts,prt,asm" gives "All Files|*.*|Parts|*.prt|Parts|*.asm"; a part starting with
        /// '_' is used as the pattern exactly as written. Direct translators use the write filter,
        /// and all others use the read filter.
        /// </summary>
        public string FileFilterWrite()
        {
            string sFilter = "All Files|*.*";
            string sFile = IsDirect ? _filterWrite : _filter;
            if (!String.IsNullOrEmpty(sFile))
            {
                string[] parts = sFile.Split(',');
                for (int i = 1; i < parts.Length; i++)
                {
                    sFilter += "|" + parts[0] + (parts[i].StartsWith("_") ? "|" : "|*.") + parts[i];
                }
            }
            return sFilter;
        }

        /// <summary>
        /// Compares only the read family, using ordinal, case-sensitive equality.
        /// </summary>
        public bool AcceptFamily(string family)
        {
            return _cadFamily == family;
        }

        #endregion

        #region IDisposable
        /// <summary>
        /// A new delegate for the same method removes the handler added earlier, because delegates
        /// compare by target and method. An exception from any page is swallowed, and the pages
        /// after it are neither detached nor disposed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (IConfigPage page in _pages)
                {
                    page.Changed -= new Action(OnPageChanged);
                    page.Dispose();
                }
            }
            catch
            { }
        }
        #endregion

        public object Clone()
        {
            return new ConfigDefinitionsModel(this);
        }

        #region XML Processing
        /// <summary>
        /// Expects the subtree to start with &lt;config&gt;; its attributes fill the title,
        /// families, icons, help and filters. Each child &lt;page&gt; with exactly one attribute is
        /// read by ReadPage, and any other child element or unknown attribute throws.
        /// </summary>
        private void ReadConfig(XmlReader xml)
        {
            xml.Read();

            if (xml.Name != E_ROOT)
                throw new Exception("Invalid Config XML file format - expected <config> but found <" + xml.Name + ">: " + xml.BaseURI);

            xml.MoveToFirstAttribute();
            do
            {
                switch (xml.Name)
                {
                    case A_NAME:
                        _title = xml.Value;
                        break;

                    case A_FAMILY:
                        _cadFamily = xml.Value;
                        break;

                    case A_FAMILY_WRITE:
                        _cadFamilyWrite = xml.Value;
                        break;

                    case A_ICON:
                        _icon = xml.Value;
                        break;

                    case A_ICON_WRITE:
                        _iconWrite = xml.Value;
                        break;

                    case A_HELP:
                        _help = xml.Value;
                        break;

                    case A_FILTER:
                        _filter = xml.Value;
                        break;

                    case A_FILTER_WRITE:
                        _filterWrite = xml.Value;
                        break;

                    default:
                        throw new Exception("Error processing " + xml.BaseURI + " (unknown attribute: " + xml.Name + ")");
                }
            }
            while (xml.MoveToNextAttribute());

            // A missing read family falls back to the CAD system from the file name. The write
            // family falls back only when a write system exists, which happens only for direct
            // translators.
            if (String.IsNullOrEmpty(_cadFamily))
                _cadFamily = _cadSystem;
            if (!String.IsNullOrEmpty(_cadSystemWrite) && String.IsNullOrEmpty(_cadFamilyWrite))
                _cadFamilyWrite = _cadSystemWrite;

            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.Element)
                {
                    if (xml.Name != E_PAGE)
                        throw new Exception("Invalid Config XML file format - expected <page> but found <" + xml.Name + ">: " + xml.BaseURI);

                    // Exactly one attribute is allowed here, and ReadPage then requires that
                    // attribute to be name.
                    if (!xml.HasAttributes || xml.AttributeCount != 1)
                        throw new Exception("Invalid Config XML file format - node <page> must contain one attribute: " + xml.BaseURI);

                    _pages.Add(ReadPage(xml.ReadSubtree()));
                }
            }
        }

        /// <summary>
        /// Each &lt;data&gt; tree is added to the page as its root, then its children and then its
        /// grandchildren, in document order; deeper levels are not added to the page here. Only
        /// grandchildren that AddOption rejects are logged and skipped; a rejected root or child
        /// aborts the load. The page's Changed event is hooked only after all options are added.
        /// </summary>
        private IConfigPage ReadPage(XmlReader xml)
        {
            xml.Read();
            xml.MoveToFirstAttribute();

            if (xml.Name != A_NAME)
                throw new Exception("Invalid Config XML file format for " + _name + " - expected attribute 'name' but found '" + xml.Name + "'");

            IConfigPage page = new ConfigPageModel(xml.Value);

            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.Element)
                {
                    // element must be <data>
                    if (xml.Name != E_DATA)
                        throw new Exception("Invalid Config XML file format - expected <data> but found <" + xml.Name + ">: " + xml.BaseURI);

                    ConfigPageDataModel root = ReadData(xml.ReadSubtree());
                    page.AddOption(root);

                    // add the root options children separately so that the root can be 'top-level'
                    foreach (ConfigPageDataModel child1 in root.Children)
                    {
                        page.AddOption(child1);

                        foreach (ConfigPageDataModel child2 in child1.Children)
                        {
                            try
                            {
                                page.AddOption(child2);
                            }
                            catch (Exception e)
                            {
                                LogService.Warning("Invalid configuration item [" + xml.BaseURI + "] : " + e.Message);
                            }
                        }
                    }
                }
            }

            page.Changed += new Action(OnPageChanged);
            return page;
        }

        /// <summary>
        /// Reads one &lt;data&gt; element and its nested &lt;data&gt; and &lt;item&gt; children
        /// recursively, with childDepth counting the nesting. Attribute values have environment
        /// variables such as %NAME% expanded before use. The type attribute must name an
        /// OptionType, ignoring case, and a missing type throws.
        /// </summary>
        private ConfigPageDataModel ReadData(XmlReader xml, int childDepth = 0)
        {
            string sName = null, sDesc = null, sType = null, sWhen = null, sCommand = null, sTrue = null, sFalse = null, sValue = null, sDefault = null;
            string sMore;
            OptionType type;
            Tuple <string, string>[] extchoices = null;

            xml.Read();
            xml.MoveToFirstAttribute();

            do
            {
                sMore = Environment.ExpandEnvironmentVariables(xml.Value);
                switch (xml.Name)
                {
                    case A_NAME:
                        sName = sMore;
                        break;

                    case A_DESC:
                        sDesc = sMore;
                        break;

                    case A_TYPE:
                        sType = sMore;
                        break;

                    case A_WHEN:
                        sWhen = sMore;
                        break;

                    case A_COMMAND:
                        sCommand = sMore;
                        break;

                    case A_CTRUE:
                        sTrue = sMore;
                        break;

                    case A_CFALSE:
                        sFalse = sMore;
                        break;

                    case A_VALUE:
                        sValue = sMore;
                        break;

                    case A_DEFAULT:
                        sDefault = sMore;
                        break;

                    default:
                        throw new Exception("Error processing " + xml.BaseURI + " (unknown attribute: " + xml.Name + ")");
                }
            }
            while (xml.MoveToNextAttribute());

            if (!Enum.TryParse(sType, true, out type))
                throw new Exception("Error processing " + xml.BaseURI + " (unknown value for type attribute: " + sType + ")");

            // For ExtChoice, the value attribute names the environment variable and the command
            // attribute gives the prefix passed to ReadExternalChoice; the first choice becomes
            // the value. When the list cannot be read, the value and default are cleared and the
            // error message takes the place of the command.
            if (type == OptionType.ExtChoice)
            {
                try
                {
                    extchoices = ReadExternalChoice(sValue, sCommand);

                    if (extchoices != null && extchoices.Length > 0)
                        sValue = extchoices[0].Item1;
                    else
                        sValue = null;
                }
                catch (Exception e)
                {
                    sValue = null;
                    sDefault = null;
                    sCommand = e.Message;
                }
            }

            // Nested names are indented two spaces per level, so an option at depth 2 gets four
            // leading spaces.
            if (childDepth > 0)
                sName = "".PadLeft(childDepth * 2) + sName;

            // create config item
            ConfigPageDataModel optset = new ConfigPageDataModel(sName, sDesc, type, sWhen, sCommand, sTrue, sFalse, sValue, sDefault);

            if (type == OptionType.ExtChoice)
            {
                // A null list means the read failed, so the option is disabled; a readable but
                // empty file leaves it enabled with no items.
                if (extchoices != null)
                {
                    // child nodes should not be specified
                    foreach (Tuple<string, string> choice in extchoices)
                        optset.AddItem(new ConfigDataItemModel(choice.Item1, choice.Item2));
                }
                else
                {
                    optset.IsEnabled = false;
                }
            }

            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.Element)
                {
                    // child nodes must be <data> or <item>
                    if ((xml.Name != E_DATA) && (xml.Name != E_ITEM))
                        throw new Exception("Invalid Config XML file format - expected <data> or <item> but found <" + xml.Name + ">: " + xml.BaseURI);

                    // Nested options are read with childDepth + 1, so their names are indented one
                    // level further.
                    if (xml.Name == E_DATA)
                        optset.AddOption(ReadData(xml.ReadSubtree(), childDepth + 1));
                    else // xml.Name == E_ITEM
                        optset.AddItem(ReadItem(xml.ReadSubtree()));
                }
            }
            return optset;
        }

        /// <summary>
        /// Reads the name and command attributes of an &lt;item&gt;. Unlike in ReadData, values are
        /// not expanded, and a missing attribute stays null.
        /// </summary>
        private ConfigDataItemModel ReadItem(XmlReader xml)
        {
            string name = null, cmd = null;

            xml.Read();
            xml.MoveToFirstAttribute();

            do
            {
                switch (xml.Name)
                {
                    case A_NAME:
                        name = xml.Value;
                        break;

                    case A_COMMAND:
                        cmd = xml.Value;
                        break;

                    default:
                        throw new Exception("Error processing: " + xml.BaseURI + " (unknown attribute: " + xml.Name + " for element <item>)");
                }

            } while (xml.MoveToNextAttribute());

            return new ConfigDataItemModel(name, cmd);
        }

        /// <summary>
        /// Reads the file whose path is held in the environment variable envVar, with one choice
        /// per line, blank lines included. Each line is paired with a command made of the prefix, a
        /// space and the line, quoted when the line contains a space: with prefix -load, "Part A"
        /// gives -load "Part A" and PartB gives -load PartB. An unset variable or an unreadable
        /// file throws.
        /// </summary>
        private Tuple<string, string>[] ReadExternalChoice(string envVar, string command)
        {
            List<Tuple<string, string>> listData = new List<Tuple<string, string>>();

            // get the external choice file path from the environment variable
            string sFile = System.Environment.GetEnvironmentVariable(envVar);

            if (sFile != null)
            {
                try
                {
                    string line;
                    using (FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            while ((line = sr.ReadLine()) != null)
                                listData.Add(Tuple.Create<string, string>(line, command + " " + (line.IndexOf(' ') == -1 ? line : ("\"" + line + "\""))));
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Exception reading external choice file: " + sFile, e);
                }
            }
            else
            {
                throw new Exception("Failed to read external choice environment variable: " + envVar);
            }

            return listData.ToArray();
        }
        #endregion

        /// <summary>
        /// Forwards any page change as DefinitionChanged; nothing is raised when no handler is
        /// attached.
        /// </summary>
        private void OnPageChanged()
        {
            if (DefinitionChanged != null)
                DefinitionChanged();
        }
    }
}
