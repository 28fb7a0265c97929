namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class PaymentMethodNetworkModel : AuthenticatedUserNetworkModel
    {
        public int locationID;
        /// <summary>
        /// "CC" for a credit card, "ECHECK" for a bank account.
        /// </summary>
        public string method;

        //b,c bank account
        public string routingNumber;
        public string accNumber;

        public string accType;

        public string bankName;
        public string bankAccName;

        //c credit card
        public string ccNumber;
        public string ccCode;

        /// <summary>
        /// Zero when not set, since these are ints.
        /// </summary>
        public int ccExpMonth;
        public int ccExpYear;

        public string fName;
        public string lName;
        public string address;
        public string state;
        public string zip;
        public string sourceClientType;
    }
}
