using Xamarin.Forms;

namespace NORVELOR.Controls.ExpandableList.Cells
{
    /// <summary>
    /// The HTML body of a SimpleCellViewModel.
    /// </summary>
    public partial class SimpleCell : ViewCell
    {
        public SimpleCell()
        {
            // HtmlContent, a whole HTML page, is shown in a web view.
            InitializeComponent();
        }
    }
}
