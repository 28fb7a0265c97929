using System.Threading.Tasks;
using Xamarin.Forms;

namespace NORVELOR.Helpers
{
    /// <summary>
    /// Shows a page over the current one, either full screen (modal navigation) or in place of
    /// the content hosted by the home page.
    /// </summary>
    public interface IPagePresenter
    {
        Task PresentModalPage(ContentPage page, bool isFullscreen = false);

        /// <summary>
        /// isFullscreen must be the value the page was presented with.
        /// </summary>
        Task DismissModalPage(bool isFullscreen = false);
    }
}
