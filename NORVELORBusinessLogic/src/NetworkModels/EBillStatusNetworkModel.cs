/*
 * Request to set the e-bill flag for one customer location.
 */
namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class EBillStatusNetworkModel : AuthenticatedUserNetworkModel
    {
        public int customerID;
        public bool eBillStatus;
        public int locationNumber;
        public string clientType;
    }
}
