using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    /// <summary>
    /// One reading of a ConsumptionViewCellViewModel: its date, its amount and its bar.
    /// </summary>
    public partial class ConsumptionViewCell : ViewCell
    {
        public ConsumptionViewCell()
        {
            // HeaderText1, HeaderText2 and ConsumptionLineWidth come from the BindingContext.
            InitializeComponent();
        }
    }
}
