/*
 * Basic Xamarin.Forms table cell whose constructor only loads the layout from its paired XAML.
 */
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    public partial class TextCell : ViewCell
    {
        public TextCell()
        {
            InitializeComponent();
        }
    }
}
