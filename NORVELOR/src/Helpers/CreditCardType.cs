namespace NORVELOR.Helpers
{
    /// <summary>
    /// The card brands a bill can be paid with; the first is the fallback type.
    /// </summary>
    public enum CreditCardType
    {
        Visa = 0,
        MasterCard,
        AmericanExpress,
        Discover
    }
}
