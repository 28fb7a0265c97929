using System;
using System.Windows.Input;
using NORVELOR.ViewModels;
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// One address candidate with a Select button (LocationOptionCell). The cell binds
    /// SelectClickedCommand, the page listens to SelectClickedEvent: the command raises the event.
    /// </summary>
    public class LocationOptionCellViewModel : BaseViewModel
    {
        /// <summary>
        /// Position of the candidate in the list, from 0.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Display text of the candidate, e.g. "12 Main St (Score: 87)".
        /// </summary>
        public string Address { get; }

        public ICommand SelectClickedCommand { get; }

        public event EventHandler SelectClickedEvent;

        public LocationOptionCellViewModel(int index, string address)
        {
            Index = index;
            Address = address;
            SelectClickedCommand = new Command(() => SelectClickedEvent?.Invoke(this, EventArgs.Empty));
        }
    }
}
