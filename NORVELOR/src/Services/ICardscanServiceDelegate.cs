namespace NORVELOR.Services
{
    /// <summary>
    /// Receives the outcome of a card scan, on the main thread.
    /// </summary>
    public interface ICardscanServiceDelegate
    {
        void UserDidScanCard(CardscanCreditCard creditCard);

        void UserDidCancel();
    }
}
