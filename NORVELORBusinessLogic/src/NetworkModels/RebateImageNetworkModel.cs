/*
 * An image attached to a rebate, linked back through RebateID.
 */
namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class RebateImageNetworkModel
    {
        public string CustomerAccountNumber;
        public string FileName;
        public int Id;
        public int RebateID;
    }
}
