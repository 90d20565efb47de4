/*
 * Pairs a fixed item name with a selection flag that raises an IsSelected change only when the
 * flag actually changes.
 */
using ConfigurationManager.MVVM;

namespace ConfigurationManager.Model
{
    class OptionMenuItem : PropertyNotifyBase
    {
        private readonly string _name;
        private bool _isSelected;

        public OptionMenuItem(string name, bool isSelected)
        {
            _name = name;
            _isSelected = isSelected;
        }

        public string Name
	    {
		    get { return _name; }
	    }
        
        public bool IsSelected
	    {
		    get { return _isSelected; }
		    set 
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
	    }
    }
}
