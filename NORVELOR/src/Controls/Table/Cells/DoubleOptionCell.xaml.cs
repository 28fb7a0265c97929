using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    /// <summary>
    /// Title and the two options of a DoubleOptionCellViewModel, one check box each.
    /// </summary>
    public partial class DoubleOptionCell : ViewCell
    {
        public DoubleOptionCell()
        {
            // Each box writes its IsOptionNSelected back; the view model keeps exactly one checked.
            InitializeComponent();
        }
    }
}
