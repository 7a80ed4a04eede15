using System.ComponentModel;

namespace BelbeRio.Utility
{
    /// <summary>
    /// Base of the plug-in's models and view models: raises PropertyChanged by property name.
    /// </summary>
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
