namespace NORVELOR.Services
{
    /// <summary>
    /// The platform's credit-card scanner (DependencyService); the platform head implements it.
    /// </summary>
    public interface ICardscanService
    {
        /// <summary>
        /// Opens the scanner; the delegate is told the scanned card, or that the user cancelled.
        /// </summary>
        void ShowCardscanPicker(ICardscanServiceDelegate cardscanDelegate);
    }
}
