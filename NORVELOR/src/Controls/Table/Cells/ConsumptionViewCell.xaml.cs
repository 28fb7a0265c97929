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
            // DateText, ConsumptionText and ConsumptionLineWidth come from the BindingContext.
            InitializeComponent();
        }
    }
}
