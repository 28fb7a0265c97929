using Xamarin.Forms;

namespace NORVELOR.Controls.ExpandableList.Cells
{
    /// <summary>
    /// A collapsible row of an ExpandableCellViewModel: the title, and the HTML body while
    /// IsContentVisible.
    /// </summary>
    public partial class ExpandableCell : ViewCell
    {
        public ExpandableCell()
        {
            // A tap is handled by the page's ItemTapped, which swaps in a copy of the row.
            InitializeComponent();
        }
    }
}
