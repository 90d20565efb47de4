/*
 * Pairs a layer number with an on/off flag that notifies listeners only when the flag actually
 * changes. ToString shows just the number, and Toggle flips the flag through the notifying setter.
 */
using ConfigurationManager.MVVM;

namespace ConfigurationManager.Model
{
    class LayerItem : PropertyNotifyBase
    {
        private readonly int _layer;
        private bool _isOn;

        public LayerItem(int layer, bool isOn)
        {
            _layer = layer;
            _isOn = isOn;
        }

        public int Layer
	    {
		    get { return _layer; }
	    }

	    public bool IsOn
	    {
		    get { return _isOn; }
		    set 
            {
                if (_isOn != value)
                {
                    _isOn = value;
                    OnPropertyChanged("IsOn");
                }
            }
	    }

        public override string ToString()
        {
            return _layer.ToString();
        }

        public void Toggle()
        {
            this.IsOn = !_isOn;
        }
    }
}
