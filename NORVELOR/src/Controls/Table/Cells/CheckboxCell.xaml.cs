using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    /// <summary>
    /// Text and check box of a CheckboxCellViewModel.
    /// </summary>
    public partial class CheckboxCell : ViewCell
    {
        public CheckboxCell()
        {
            // Ticking the box writes IsChecked back, which raises the view model's ToggledEvent.
            InitializeComponent();
        }
    }
}
