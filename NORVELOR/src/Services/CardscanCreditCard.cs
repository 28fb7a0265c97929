namespace NORVELOR.Services
{
    /// <summary>
    /// A card as the scanner read it, all as text.
    /// </summary>
    public class CardscanCreditCard
    {
        /// <summary>
        /// The digits of the card number.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// "1" to "12", possibly with a leading zero or space ("07"); null or empty when not read.
        /// </summary>
        public string ExpiryMonth { get; set; }

        /// <summary>
        /// 2 or 4 digits ("27" or "2027"); null or empty when not read.
        /// </summary>
        public string ExpiryYear { get; set; }
    }
}
