using System;
using System.Windows.Input;
using NORVELOR.ViewModels;
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// The "use my current location" button of the gas-availability form
    /// (UseCurrentLocationCell); a click raises ClickedEvent.
    /// </summary>
    public class UseCurrentLocationCellViewModel : BaseViewModel
    {
        public ICommand ClickedCommand { get; }

        public event EventHandler ClickedEvent;

        public UseCurrentLocationCellViewModel()
        {
            ClickedCommand = new Command(() => ClickedEvent?.Invoke(this, EventArgs.Empty));
        }
    }
}
