using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    /// <summary>
    /// The HTML description of a BillingHistoryRecordCellViewModel; only a record with a statement
    /// is enabled, so only it can be tapped.
    /// </summary>
    public partial class BillingHistoryRecordCell : ViewCell
    {
        public BillingHistoryRecordCell()
        {
            // HtmlContent is shown in a web view; IsSelectable enables the row.
            InitializeComponent();
        }
    }
}
