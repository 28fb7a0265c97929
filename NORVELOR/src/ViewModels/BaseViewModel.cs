using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NORVELOR.ViewModels
{
    /// <summary>
    /// Base of every view model the pages and cells bind to: a setter stores its value through
    /// SetProperty, which tells the bindings about the change.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged for the calling property; an equal value changes nothing.
        /// </summary>
        /// <returns>true when the value was changed.</returns>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
