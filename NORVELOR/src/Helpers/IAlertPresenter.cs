using System.Threading.Tasks;

namespace NORVELOR.Helpers
{
    /// <summary>
    /// Shows alerts and action sheets on behalf of a view model; a page implements it.
    /// </summary>
    public interface IAlertPresenter
    {
        /// <summary>
        /// Completes after the alert is dismissed and its Handler has run.
        /// </summary>
        Task ShowAlert(AlertParameters param);

        /// <summary>
        /// Completes after a button of the sheet is tapped and its InnerHandler has run.
        /// </summary>
        Task ShowActionSheet(ActionSheetParameters param);
    }
}
