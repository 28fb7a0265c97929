/*
 * Payment request that charges a stored payment profile rather than raw card or bank data;
 * authentication fields come from the base class.
 */
namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class BillPaymentWithProfileNetworkModel : AuthenticatedUserNetworkModel
    {
        public string paymentProfileID;
        public string profileID;
        public int locationID;
        public decimal payAmount;
        public string fName;
        public string lName;
        public string address;
        public string state;
        public string zip;
        public string sourceClientType;
    }
}
