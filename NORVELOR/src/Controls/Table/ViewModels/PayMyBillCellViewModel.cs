using System;
using System.Windows.Input;
using NORVELOR.ViewModels;
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// The "Pay my Bill" and refresh buttons (PayMyBillCell). The cell binds the two commands,
    /// the pages listen to PayMyBillSelected and RefreshSelected: each command raises its event.
    /// </summary>
    public class PayMyBillCellViewModel : BaseViewModel
    {
        public ICommand PayMyBillClickedCommand { get; }

        public ICommand RefreshClickedCommand { get; }

        public event EventHandler PayMyBillSelected;

        public event EventHandler RefreshSelected;

        public PayMyBillCellViewModel()
        {
            PayMyBillClickedCommand = new Command(() => PayMyBillSelected?.Invoke(this, EventArgs.Empty));
            RefreshClickedCommand = new Command(() => RefreshSelected?.Invoke(this, EventArgs.Empty));
        }
    }
}
