namespace NORVELOR.BusinessLogic.NetworkModels
{
    /// <summary>
    /// This is a Bill Payment Network Model that inherits the Payment Method attributes
    /// Parameters should be same as in Web API RestModel with corresponding binding
    /// </summary>
    public class BillPaymentNetworkModel : PaymentMethodNetworkModel
    {
        /// <summary>
        /// Amount to be Paid
        /// </summary>
        public decimal payAmount;

        /// <summary>
        /// Constructor of Bill Payment Network Model using a Payment Method Model
        /// </summary>
        /// <param name="model"></param>
        public BillPaymentNetworkModel(PaymentMethodNetworkModel model)
        {
            // Every inherited field is copied one by one; a field added to
            // PaymentMethodNetworkModel must also be added here or it is sent empty.
            token = model.token;
            username = model.username;
            accountNo = model.accountNo;
            locationID = model.locationID;

            method = model.method;
            routingNumber = model.routingNumber;
            accNumber = model.accNumber;
            accType = model.accType;
            bankName = model.bankName;
            bankAccName = model.bankAccName;

            // Card and bank fields are both copied whatever the method, so the unused set goes
            // along as given.
            ccNumber = model.ccNumber;
            ccCode = model.ccCode;
            ccExpMonth = model.ccExpMonth;
            ccExpYear = model.ccExpYear;

            fName = model.fName;
            lName = model.lName;
            address = model.address;
            state = model.state;
            zip = model.zip;
            sourceClientType = model.sourceClientType;
        }
    }
}
