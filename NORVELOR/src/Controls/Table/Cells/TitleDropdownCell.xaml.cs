using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    /// <summary>
    /// Title and picker of a TitleDropdownCellViewModel.
    /// </summary>
    public partial class TitleDropdownCell : ViewCell
    {
        public TitleDropdownCell()
        {
            // Items and SelectedItem (two-way) feed the picker; a pick raises the view model's
            // SelectedItemChangedEvent.
            InitializeComponent();
        }
    }
}
