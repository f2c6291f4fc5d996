/*
 * Wraps an alias string as a bindable name that raises a property-change notification only when
 * the assigned value actually differs.
 */
using ObdaRia.ModelView;

namespace ObdaRia.Model
{
    public class Alias : ViewModel
    {
        public Alias(string alias)
        {
            _name = alias;
        }

        public string _name;
        public string Name
        {
            get { return _name; }
            set { if (_name != value) 
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                } 
            }
        }
    }
}
