/*
 * Code-behind for a Xamarin.Forms table cell whose view tree comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORVELOR.Controls.Table.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleLinkCell : ViewCell
    {
		public TitleLinkCell()
		{
			// Builds the XAML-declared views; named elements stay null until this runs.
			InitializeComponent();
		}
    }
}
