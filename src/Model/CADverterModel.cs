/*
 * Presents one translator to the UI by pairing its name and user options with the config
 * definition it was built from. Name, family and icons are read from that definition on each
 * access, and AcceptFamily defers to it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using ConfigurationManager.Services;

namespace ConfigurationManager.Model
{
    internal class CADverterModel : ConfigurationManager.MVVM.PropertyNotifyBase, ICADverter
    {
        private readonly string _cadverter;
        private readonly IConfigDefinition _configDefinition;
        private readonly ObservableCollection<IUserOptions> _userOptions;

        public CADverterModel(string cadverter, IConfigDefinition configDefinition, IUserOptions[] userOptions)
        {
            _cadverter = cadverter;
            _configDefinition = configDefinition;
            // Copies the options array into a new observable collection, so later changes to the
            // collection leave the array untouched.
            _userOptions = new ObservableCollection<IUserOptions>(userOptions);
        }

        #region Properties

        public string CADverterName
        {
            get { return _cadverter; }
        }

        public string Name
        {
            get { return _configDefinition.Title; }
        }

        public string Family
        {
            get { return _configDefinition.CADFamily; }
        }

        /// <summary>
        /// Returns the title text before "-&gt;", so "A-&gt;B" gives "A"; a title without "-&gt;"
        /// makes Substring throw.
        /// </summary>
        public string ReadName
        {
            get { return _configDefinition.Title.Substring(0, _configDefinition.Title.IndexOf("->")); }
        }

        /// <summary>
        /// Both icon URIs join Settings.IconPath and the definition's icon file name with the
        /// platform path separator.
        /// </summary>
        public Uri Image
        {
            get { return new Uri(Settings.IconPath + Path.DirectorySeparatorChar + _configDefinition.Icon); }
        }

        public Uri ImageWrite
        {
            get { return new Uri(Settings.IconPath + Path.DirectorySeparatorChar + _configDefinition.IconWrite); }
        }

        public ObservableCollection<IUserOptions> ConfigOptions
        {
            get { return _userOptions; }
        }

        public IConfigDefinition ConfigDefinition
        {
            get { return _configDefinition; }
        }

        #endregion

        public bool AcceptFamily(string family)
        {
            return _configDefinition.AcceptFamily(family);
        }
    }
}
