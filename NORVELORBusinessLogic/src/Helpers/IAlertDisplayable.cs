using System.Threading.Tasks;

namespace NORVELOR.BusinessLogic.Helpers
{
    /// <summary>
    /// Alert result displayable.
    /// Declered in Business Logic to follow depedency injection and resolved in respective application code (MVC, Android, iOS) instances.
    /// </summary>
    public interface IAlertDisplayable
    {
        /// <summary>
        /// Implemented per platform; the task ends when the alert is handled there.
        /// </summary>
        Task DisplayAlert(string title, string message);
    }
}
