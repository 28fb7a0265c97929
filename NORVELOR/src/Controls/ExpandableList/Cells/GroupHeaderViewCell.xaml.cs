using Xamarin.Forms;

namespace NORVELOR.Controls.ExpandableList.Cells
{
    /// <summary>
    /// The header of a group (GroupHeaderCellViewModel): its title and, when it has one, its
    /// button.
    /// </summary>
    public partial class GroupHeaderViewCell : ViewCell
    {
        public GroupHeaderViewCell()
        {
            // Header, ButtonTitle, ButtonCommand and IsButtonVisible bind to the group.
            InitializeComponent();
        }
    }
}
