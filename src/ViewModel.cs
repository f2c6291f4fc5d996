using System.ComponentModel;

namespace ObdaRia
{
    /// <summary>
    /// Base of the bindable classes: raises PropertyChanged for the named property.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
