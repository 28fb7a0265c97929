/*
 * Xamarin.Forms table cell whose content is defined in its paired XAML markup.
 */
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    public partial class LocationOptionCell : ViewCell
    {
        public LocationOptionCell()
        {
            // Builds the XAML-declared views; without this call the cell stays empty.
            InitializeComponent();
        }
    }
}
