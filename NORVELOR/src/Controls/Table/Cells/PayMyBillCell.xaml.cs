/*
 * Table cell for a Xamarin.Forms list, its layout defined entirely in the paired XAML markup.
 */
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    public partial class PayMyBillCell : ViewCell
    {
        public PayMyBillCell()
        {
            InitializeComponent();
        }
    }
}
