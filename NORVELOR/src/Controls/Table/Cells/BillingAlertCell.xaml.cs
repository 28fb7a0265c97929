using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    /// <summary>
    /// The e-billing banner of a BillingAlertCellViewModel.
    /// </summary>
    public partial class BillingAlertCell : ViewCell
    {
        public BillingAlertCell()
        {
            // Message and ButtonTitle follow the alert type; the button runs
            // UpdateEBillingClickedCommand.
            InitializeComponent();
        }
    }
}
