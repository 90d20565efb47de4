/*
 * Holds a file path and a description entered by the user and reports validation errors through
 * IDataErrorInfo: the name must be an existing file and the description must not be empty. Error
 * joins both messages, so it is empty only when both checks pass.
 */
using System;
using System.IO;
using System.ComponentModel;
using ConfigurationManager.MVVM;

namespace ConfigurationManager.Model
{
    class FileNameDescription : PropertyNotifyBase, IDataErrorInfo
    {
        private string _name;

        public FileNameDescription()
        {
            this.Name = string.Empty;
            this.Description = string.Empty;
        }

        public string Name 
        {
            get { return _name; }
            set 
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        
        public string Description { get; set; }

        public string Error { get { return this["Name"] + this["Description"]; } }

        public string this[string propertyName]
        {
            get
            {
                string result = "";
                // File.Exists is checked on every query, so the result can change as files appear
                // or vanish without Name changing.
                if ((propertyName == "Name") && !File.Exists(_name))
                {
                    result = "The file is not valid";
                }
                if ((propertyName == "Description") && String.IsNullOrEmpty(this.Description))
                {
                    result = "The description is mandatory";
                }
                return result;
            }
        }
    }
}
