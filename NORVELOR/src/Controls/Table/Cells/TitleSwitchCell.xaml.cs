/*
 * Table cell whose whole layout comes from its XAML, built in the constructor.
 */
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    public partial class TitleSwitchCell : ViewCell
    {
        public TitleSwitchCell()
        {
            InitializeComponent();
        }
    }
}
