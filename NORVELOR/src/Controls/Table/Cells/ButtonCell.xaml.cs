using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    /// <summary>
    /// The full-width button of a ButtonCellViewModel.
    /// </summary>
    public partial class ButtonCell : ViewCell
    {
        public ButtonCell()
        {
            // Text, colours, height and margin come from the BindingContext; a click runs its
            // ButtonClickedCommand.
            InitializeComponent();
        }
    }
}
