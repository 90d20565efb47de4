using System;

// The following defines a set of immutable classes that encapsulate the definition of a CADverter config page
namespace ConfigurationManager.Model
{
    /// <summary>
    /// Holds one selectable item: its display Name and the Command text the translator receives.
    /// </summary>
    class ConfigDataItemModel: IConfigDataItem, ICloneable
    {
        public ConfigDataItemModel(string name, string command)
        {
            Name = name;
            Command = command;
        }

        public string Name { get; private set; }
        public string Command { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public object Clone()
        {
            return new ConfigDataItemModel(Name, Command);
        }
    }
}
