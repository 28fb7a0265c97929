/*
 * Table cell whose visual tree is defined in XAML and created on construction.
 */
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    public partial class TitleValueCell : ViewCell
    {
        public TitleValueCell()
        {
            InitializeComponent();
        }
    }
}
