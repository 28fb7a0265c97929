using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    /// <summary>
    /// The "use my current location" button of a UseCurrentLocationCellViewModel.
    /// </summary>
    public partial class UseCurrentLocationCell : ViewCell
    {
        public UseCurrentLocationCell()
        {
            // The button runs the view model's ClickedCommand.
            InitializeComponent();
        }
    }
}
