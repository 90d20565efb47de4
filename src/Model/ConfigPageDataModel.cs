/*
 * Represents one option on a settings page: its fixed definition (type, command text, true and
 * false commands, start and default values, choice items and dependent child options) plus the
 * user's current value. Values travel both ways between the user and a translator command line.
 * SetValueFromCommand parses a command fragment into Value, and CommandValue builds the fragment
 * back from Value, using Items to map choice names to commands. Setting Value checks numeric
 * types, updates child enablement through SetWhenEnabled, and for mask-file options loads child
 * values from the mask file. Reset, Reload and Clear choose between the reset value and the last
 * value read from a command line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ConfigurationManager.Services;
using ConfigurationManager.MVVM;

namespace ConfigurationManager.Model
{
    internal class ConfigPageDataModel : PropertyNotifyBase, IConfigPageData
    {
        #region Members

        // Description level data/properties
        private readonly string _name;
        private readonly string _description;
        private readonly OptionType _type;
        /// <summary>
        /// The parent value that enables this option. It is normalised to "True" or "False" when it
        /// reads as a boolean or as on/off.
        /// </summary>
        private readonly string _when;
        private readonly string _command;
        private readonly string _cmdTrue;
        private readonly string _cmdFalse;
        private readonly string _startValue;
        private readonly string _defaultValue;
        /// <summary>
        /// _startValue when it is not null, otherwise _defaultValue; Choice and Bool fall back to
        /// "False" when this is blank. Reset and Clear restore it.
        /// </summary>
        private readonly string _resetValue;
        private readonly List<IConfigPageData> _children = new List<IConfigPageData>();
        private readonly ObservableCollection<IConfigDataItem> _items = new ObservableCollection<IConfigDataItem>();

        // User level data/properties
        private bool _isEnabled = true;
        /// <summary>
        /// Value last read by SetValueFromCommand when it differed from the reset value; null means
        /// nothing was loaded, and Reload then uses the reset value.
        /// </summary>
        private string _reloadValue;
        private string _userValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Copy constructor used by Clone. The copy gets its own lists, filled with clones of each
        /// item and child, and no property-change events are raised.
        /// </summary>
        private ConfigPageDataModel(ConfigPageDataModel copy)
        {
            _cmdFalse = copy._cmdFalse;
            _cmdTrue = copy._cmdTrue;
            _command = copy._command;
            _defaultValue = copy._defaultValue;
            _description = copy._description;
            _isEnabled = copy._isEnabled;
            _name = copy._name;
            _reloadValue = copy._reloadValue;
            _resetValue = copy._resetValue;
            _startValue = copy._startValue;
            _type = copy._type;
            _userValue = copy._userValue;
            _when = copy._when;
            foreach (var item in copy._items)
            {
                _items.Add(item.Clone() as IConfigDataItem);
            }
            foreach (var child in copy._children)
            {
                _children.Add(child.Clone() as IConfigPageData);
            }
        }

        public ConfigPageDataModel(string name, string description, OptionType type, string when, string command, string cTrue, string cFalse, string value, string defaultValue)
        {
            _name = name;
            _description = description;
            _type = type;
            _when = when;
            _command = command;
            _cmdTrue = cTrue;
            _cmdFalse = cFalse;
            _startValue = value;
            _defaultValue = defaultValue;

            // Choice and Bool values must read as booleans. A bad start value throws, but a bad
            // default is only logged and blanked; a null or blank default becomes "False", and a
            // start value of "on" becomes "True".
            if ((type == OptionType.Choice) || (type == OptionType.Bool))
            {
                // A blank start value is not checked, so a null start value stays null and can
                // fall back to the default below.
                if (!string.IsNullOrWhiteSpace(_startValue) && !IsBool(ref _startValue))
                {
                    throw new Exception("Invalid attribute setting, 'value=" + value + "' for config data item, name=" + name);
                }
                if (!IsBool(ref _defaultValue))
                {
                    LogService.Warning("Invalid attribute setting, 'default=" + defaultValue + "' for config data item, name=" + name);
                    _defaultValue = "";
                }
            }

            if (!string.IsNullOrWhiteSpace(_when))
            {
                // The result is ignored: a condition that is not a boolean stays as written and is
                // compared as raw text in SetWhenEnabled.
                IsBool(ref _when);
            }

            // A start value of null falls back to the default; an empty start value does not, and
            // Choice/Bool then resets to "False".
            _resetValue = _startValue ?? _defaultValue;
            if (string.IsNullOrWhiteSpace(_resetValue))
            {
                if ((type == OptionType.Choice) || (type == OptionType.Bool))
                {
                    _resetValue = bool.FalseString;
                }
            }
            // Runs the Value setter, so the initial value is checked, children (none yet) are
            // updated and a Value change is raised.
            this.Reset();
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return _description; }
        }

        public OptionType Type
        {
            get { return _type; }
        }

        public string Value
        {
            get { return _userValue; }
            set
            {
                var changed = _userValue != value;
                if (changed)
                {
                    // Check numeric value
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Int, Float or CatMod text that does not parse is rejected silently: the
                        // old value stays and no event fires. Null or empty is always accepted.
                        if ((_type == OptionType.Int) && !IsInteger(value))
                            return;
                        if ((_type == OptionType.Float) && !IsFloat(value))
                            return;
                        if ((_type == OptionType.CatMod) && !IsInteger(value))
                            return;
                    }
                    // CanReset is read before and after the store, so its change event fires only
                    // when the result flips.
                    var canReset = this.CanReset;
                    _userValue = value;
                    if (this.CanReset != canReset)
                    {
                        OnPropertyChanged("CanReset");
                    }
                    EnableChildren();
                }

                // Check if we should load new mask information. This comes before Value is raised,
                // because storing the set on that change rewrites the mask file from the children.
                if (_type == OptionType.MFile && System.IO.File.Exists(_userValue))
                {
                    // This runs on every set with an existing file path, even when the value did
                    // not change, so reloading a mask-file option rereads the file.
                    LoadMaskFile();
                }
                if (changed)
                {
                    OnPropertyChanged("Value");
                }
            }
        }

        public string Command
        {
            get { return _command; }
        }

        /// <summary>
        /// Compares ignoring case; a user value "TRUE" against a reset value "True" gives false.
        /// With no user value, reset is possible only when there is a non-empty reset value to
        /// return to.
        /// </summary>
        public bool CanReset
        {
            get
            {
                if (!string.IsNullOrEmpty(_userValue))
                {
                    return !_userValue.Equals(_resetValue, StringComparison.OrdinalIgnoreCase);
                }
                return !string.IsNullOrEmpty(_resetValue);
            }
        }

        public ObservableCollection<IConfigDataItem> Items
        {
            get { return _items; }
        }

        public List<IConfigPageData> Children
        {
            get { return _children; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    this.OnPropertyChanged("IsEnabled");
                    EnableChildren();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the command-line fragment for the current value, with tabs as separators. Most
        /// branches call methods on _userValue directly, so they need a non-null value.
        /// </summary>
        public string CommandValue()
        {
            switch (_type)
            {
                case OptionType.Text:
                    // With a command, the value is trimmed and quoted when it still has an inner
                    // space: command "-o" and value " my file " give -o, a tab, then "my file" in
                    // quotes.
                    if (_command != null)
                    {
                        string tmpT = _userValue.Trim();
                        if (tmpT.IndexOf(" ") > 0)
                        {
                            tmpT = "\"" + tmpT + "\"";
                        }
                        return _command + '\t' + tmpT;
                    }
                    else
                    {
                        // Without a command, the value is itself a command line: spaces outside
                        // double quotes become tabs, so a b "c d" becomes a, tab, b, tab, "c d".
                        char[] chars = _userValue.ToCharArray();
                        bool skip = false;
                        for (int c = 0; c < chars.Length; c++)
                        {
                            if (chars[c] == '"')
                            {
                                skip = !skip;
                            }
                            if (!skip && (chars[c] == ' '))
                            {
                                chars[c] = '\t';
                            }
                        }
                        return new string(chars);
                    }
                // Same handling as Text.
                case OptionType.Password:
                    if (_command != null)
                    {
                        string tmpT = _userValue.Trim();
                        if (tmpT.IndexOf(" ") > 0)
                        {
                            tmpT = "\"" + tmpT + "\"";
                        }
                        return _command + '\t' + tmpT;
                    }
                    else
                    {
                        char[] chars = _userValue.ToCharArray();
                        bool skip = false;
                        for (int c = 0; c < chars.Length; c++)
                        {
                            if (chars[c] == '"')
                            {
                                skip = !skip;
                            }
                            if (!skip && (chars[c] == ' '))
                            {
                                chars[c] = '\t';
                            }
                        }
                        return new string(chars);
                    }
                case OptionType.Int:
                case OptionType.Float:
                    return _command + '\t' + _userValue;
                case OptionType.Bool:
                    // Compares exactly with "True", the form the constructor and IsBool normalise
                    // boolean values to.
                    return _userValue == bool.TrueString ? _cmdTrue : _cmdFalse;
                case OptionType.Flag:
                    // A flag emits its command only when set; otherwise it adds nothing.
                    return _userValue == bool.TrueString ? _command : "";
                case OptionType.Choice:
                case OptionType.ExtChoice:
                    // Maps the selected item name to its command and turns the command's spaces
                    // into tabs; an unknown name gives an empty string.
                    return _userValue != null ? GetItemCommand(_userValue).Replace(' ', '\t') : "";
                case OptionType.Menu:
                    // Menu values are comma-separated item names. Each maps to its command and the
                    // commands are joined by single spaces, so "A,B" with commands "-a" and "-b"
                    // gives "-a -b".
                    var split = _userValue.Split(',');
                    var cmd = "";
                    for (int c = 0; c < split.Length; c++)
                    {
                        cmd += GetItemCommand(split[c]) + " ";
                    }
                    return cmd.TrimEnd();
                case OptionType.File:
                case OptionType.RFile:
                case OptionType.WFile:
                case OptionType.MFile:
                case OptionType.Path:
                case OptionType.Paths:
                case OptionType.CatMod:
                case OptionType.FileList:
                case OptionType.TemplateList:
                case OptionType.TemplateSelection:
                    // The value is wrapped in quotes when it contains any space at all, including
                    // a leading or trailing one.
                    bool instring = _userValue.IndexOf(" ") != -1;
                    return _command + '\t' + (instring ? "\"" : "") + _userValue + (instring ? "\"" : "");
                case OptionType.CatSet:
                    // The command is repeated before each space-separated entry: command "-c" and
                    // value "1 2" give -c, tab, 1, tab, -c, tab, 2.
                    var strs = _userValue.Split(' ');
                    string ret = _command + '\t' + strs[0];
                    for (int cs = 1; cs < strs.Length; cs++)
                    {
                        ret += '\t' + _command + '\t' + strs[cs];
                    }
                    return ret;
                case OptionType.Layers:
                    // Layers options emit only their command, whatever the value.
                    return _command;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Re-applies this option's value and enabled state to every child, including the new one.
        /// </summary>
        public void AddOption(IConfigPageData data)
        {
            _children.Add(data);
            this.EnableChildren();
        }

        public void AddItem(IConfigDataItem item)
        {
            _items.Add(item);
        }

        public void Reset()
        {
            Value = _resetValue;
        }

        /// <summary>
        /// Inverse of CommandValue for one fragment. It throws when the fragment does not start
        /// with the expected command and returns true on every other path; for types with no case
        /// here, Value is left unchanged.
        /// </summary>
        public bool SetValueFromCommand(string command)
        {
            switch (_type)
            {
                case OptionType.Text:
                case OptionType.Password:
                    if (_command == null)
                    {
                        Value = command.Replace('\t', ' ');
                    }
                    else
                    {
                        if (!command.StartsWith(_command))
                        {
                            throw new Exception("Invalid command line for option");
                        }
                        // Skips the command and the one separator character after it. Trim strips
                        // every leading and trailing double quote, even unmatched ones.
                        string val = command.Substring(_command.Length+1);
                        Value = val.Trim('"');
                    }
                    break;
                case OptionType.Int:
                case OptionType.Float:
                case OptionType.File:
                case OptionType.RFile:
                case OptionType.WFile:
                case OptionType.MFile:
                case OptionType.Path:
                case OptionType.Paths:
                case OptionType.CatMod:
                case OptionType.FileList:
                case OptionType.TemplateList:
                case OptionType.TemplateSelection:
                    if (!command.StartsWith(_command))
                    {
                        throw new Exception("Invalid command line for option");
                    }
                    // Unlike the Text branch, quotes are removed only when they are present at
                    // both ends.
                    string tmpS = command.Substring(_command.Length+1);
                    if (tmpS.StartsWith("\"") && tmpS.EndsWith("\""))
                    {
                        Value = tmpS.Substring(1, tmpS.Length - 2);
                    }
                    else
                    {
                        Value = tmpS;
                    }
                    break;
                case OptionType.CatSet:
                    // Expects alternating command and value fields split on tabs, with the command
                    // compared ignoring case; -c, tab, 1, tab, -c, tab, 2 becomes "1 2".
                    var split = command.Split('\t');
                    string cat = "";
                    for (int c = 0; c < split.Length; c += 2)
                    {
                        if (!split[c].Equals(_command, StringComparison.InvariantCultureIgnoreCase))
                        {
                            throw new Exception("Invalid command line for option");
                        }
                        cat += ((c == 0) ? "" : " ") + split[c + 1];
                    }
                    Value = cat;
                    break;
                case OptionType.Bool:
                    // Any fragment other than the true command counts as False, ignoring case.
                    Value = command.Equals(_cmdTrue, StringComparison.InvariantCultureIgnoreCase) ? bool.TrueString : bool.FalseString;
                    break;
                case OptionType.Flag:
                    Value = command.Equals(_command, StringComparison.InvariantCultureIgnoreCase) ? bool.TrueString : bool.FalseString;
                    break;
                case OptionType.Choice:
                case OptionType.ExtChoice:
                    Value = GetItemName(command);
                    break;
                case OptionType.Menu:
                    // Commands are split on spaces and each is mapped back to an item name; an
                    // unknown command leaves an empty name between the commas.
                    var split2 = command.Split(' ');
                    var cmd = "";
                    for (int c = 0; c < split2.Length; c++)
                    {
                        cmd += (c > 0 ? "," : "") + GetItemName(split2[c]);
                    }
                    Value = cmd;
                    break;
            }

            // The loaded value is kept for Reload only when it differs from the reset value. Value
            // is raised again here even if the setter already raised it.
            if (this.CanReset)
            {
                _reloadValue = Value;
                this.OnPropertyChanged("Value");
            }
            return true;
        }

        /// <summary>
        /// Called by the parent with its value. With a condition, the child is enabled only on an
        /// exact match; without one, any non-empty parent value other than "False" enables it, so
        /// "True" enables and "" disables.
        /// </summary>
        public void SetWhenEnabled(string value)
        {
            if (!string.IsNullOrWhiteSpace(_when))
            {
                this.IsEnabled = (_when == value);
            }
            else
            {
                this.IsEnabled = !string.IsNullOrEmpty(value) && value != bool.FalseString;
            }
        }

        /// <summary>
        /// With nothing loaded this falls back to CanReset. Otherwise it is true when the current
        /// value differs from the loaded one (ignoring case), and always for a mask-file option
        /// whose file exists, since reloading rereads it.
        /// </summary>
        public bool CanReload()
        {
            if (_reloadValue == null)
            {
                return this.CanReset;
            }
            return !_reloadValue.Equals(_userValue, StringComparison.OrdinalIgnoreCase) ||
                ((_type == OptionType.MFile) && System.IO.File.Exists(_userValue));
        }

        public void Reload()
        {
            Value = _reloadValue ?? _resetValue;
        }

        /// <summary>
        /// Forgets the loaded value first, so a later Reload also returns to the reset value.
        /// </summary>
        public void Clear()
        {
            _reloadValue = null;
            Value = _resetValue;
        }

        /// <summary>
        /// Collects mask settings from the children found by name and writes them to the file named
        /// by this option's value. A child contributes only when it differs from its reset value
        /// (CanReset). The layer and named-drawing children are used only when their NO SHOW
        /// Geometry or ALL Drawings flag was set just above.
        /// </summary>
        public void SaveMaskFile()
        {
            var model = new CADverterMaskModel();
            IConfigPageData child;

            child = GetChild("Entity Types Translated");
            if ((child != null) && child.CanReset)
            {
                model.SetEntityMask(child.Value);
            }

            child = GetChild("Layers Translated");
            if ((child != null) && child.CanReset)
            {
                model.LayerMask = child.Value;
            }
            
            child = GetChild("Filter Layers using filter");
            if ((child != null) && child.CanReset)
            {
                model.FilterMask = child.Value;
            }

            child = GetChild("Convert NO SHOW Geometry");
            if ((child != null) && child.CanReset)
            {
                model.NoShowGeomMasked = Boolean.Parse(child.Value);
            }

            child = GetChild("Convert NO SHOW Geometry to layer");
            if ((child != null) && child.CanReset && model.NoShowGeomMasked)
            {
                model.SetNoShowGeomLay(Int32.Parse(child.Value));
            }

            child = GetChild("Convert NO SHOW Structure");
            if ((child != null) && child.CanReset)
            {
                model.NoShowStructMasked = Boolean.Parse(child.Value);
            }

            child = GetChild("Convert NO SHOW PMI");
            if ((child != null) && child.CanReset)
            {
                model.NoShowPMIMasked = Boolean.Parse(child.Value);
            }

            child = GetChild("Convert ALL Drawings");
            if ((child != null) && child.CanReset)
            {
                model.DrawingMasked = Boolean.Parse(child.Value);
            }

            child = GetChild("Convert Named Drawing");
            if ((child != null) && child.CanReset && model.DrawingMasked)
            {
                model.Drawing = child.Value;
            }

            model.SaveMaskFile(_userValue);
        }

        public object Clone()
        {
            return new ConfigPageDataModel(this);
        }

#endregion

#region Private methods

        /// <summary>
        /// An enabled parent passes its value to each child's SetWhenEnabled, and a disabled parent
        /// disables every child. A child's IsEnabled setter passes the change on to its own
        /// children when its state changes.
        /// </summary>
        private void EnableChildren()
        {
            foreach (var child in _children)
            {
                if (_isEnabled)
                {
                   child.SetWhenEnabled(_userValue);
                }
                else
                {
                    child.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Accepts any text bool.TryParse accepts, blank text, "on" or "off" (ignoring case), and
        /// rewrites the value to "True" or "False". Other text returns false and leaves the value
        /// untouched. For example, " " and "OFF" become "False", and "true" becomes "True".
        /// </summary>
        private bool IsBool(ref string value)
        {
            var result = new bool();
            if (!bool.TryParse(value, out result))
            {
                if (string.IsNullOrWhiteSpace(value) || (value.Equals("off", StringComparison.OrdinalIgnoreCase)))
                {
                    value = bool.FalseString;
                }
                else if (value.Equals("on", StringComparison.OrdinalIgnoreCase))
                {
                    value = bool.TrueString;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                value = bool.Parse(value).ToString();
            }
            return true;
        }

        private bool IsInteger(string value)
        {
            var result = new int();
            return int.TryParse(value, out result);
        }

        private bool IsFloat(string value)
        {
            // Parsing uses the current culture, so the accepted decimal separator depends on
            // system settings.
            var result = new float();
            return float.TryParse(value, out result);
        }

        /// <summary>
        /// The first item whose name matches exactly wins; no match gives an empty string.
        /// </summary>
        private string GetItemCommand(string itemName)
        {
            foreach (var item in _items)
            {
                if (item.Name == itemName)
                {
                    return item.Command;
                }
            }
            return "";
        }

        private string GetItemName(string itemCommand)
        {
            // Tabs become spaces and the ends are trimmed, reversing the space-to-tab change
            // CommandValue makes, so the fragment can match the stored item commands.
            itemCommand = itemCommand.Replace('\t', ' ').Trim();
            foreach (var item in _items)
            {
                if (item.Command == itemCommand)
                {
                    return item.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Copies settings from the mask file named by the value into the matching children. A
        /// child is set only when the mask marks that setting, so unmarked children keep their
        /// current values.
        /// </summary>
        private void LoadMaskFile()
        {
            var model = new CADverterMaskModel();
            model.LoadMaskFile(_userValue);
            IConfigPageData child;

            if (model.IsEntityMasked)
            {
                child = GetChild("Entity Types Translated");
                if (child != null)
                {
                    child.Value = model.GetEntityMask(child.Items.ToArray());
                }
            }
            if (model.IsLayersMasked)
            {
                child = GetChild("Layers Translated");
                if (child != null)
                {
                    child.Value = model.LayerMask;
                }
            }
            if (model.IsLayerFilterMasked)
            {
                child = GetChild("Filter Layers using filter");
                if (child != null)
                {
                    child.Value = model.FilterMask;
                }
            }

            if (model.NoShowGeomMasked)
            {
                child = GetChild("Convert NO SHOW Geometry");
                if (child != null)
                {
                    child.Value = bool.TrueString;

                    // A negative NoShowMask carries a layer number: -1 gives layer 0 and -5 gives
                    // layer 4.
                    if (model.NoShowMask < 0)
                    {
                        child = GetChild("Convert NO SHOW Geometry to layer");
                        if (child != null)
                        {
                            child.Value = (-model.NoShowMask - 1).ToString();
                        }
                    }
                }
            }

            if (model.NoShowStructMasked)
            {
                child = GetChild("Convert NO SHOW Structure");
                if (child != null)
                {
                    child.Value = bool.TrueString;
                }
            }

            if (model.NoShowPMIMasked)
            {
                child = GetChild("Convert NO SHOW PMI");
                if (child != null)
                {
                    child.Value = bool.TrueString;
                }
            }

            if (model.DrawingMasked)
            {
                child = GetChild("Convert ALL Drawings");
                if (child != null)
                {
                    child.Value = bool.TrueString;

                    if (model.Drawing != null)
                    {
                        child = GetChild("Convert Named Drawing");
                        if (child != null)
                        {
                            child.Value = model.Drawing;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches direct children and then their children by trimmed name, and the first match
        /// wins. Any exception during the search is logged as a missing setting, and null is
        /// returned, as when nothing matches.
        /// </summary>
        private IConfigPageData GetChild(string name)
        {
            try
            {
                // Sometimes masks are in group nodes
                foreach (var data in Children)
                {
                    if (data.Name.Trim() == name)
                    {
                        return data;
                    }
                    // Search group for mask data
                    foreach (var item in data.Children)
                    {
                        if (item.Name.Trim() == name)
                        {
                            return item;
                        }
                    }
                }

            }
            catch
            {
                LogService.Warning("No setting is available for mask data: " + name);
            }
            return null;
        }

        #endregion
    }
}
