/*
 * Request to change a user's address, phone, email and e-bill choice; the state travels both as a
 * name and as stateId.
 */
namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class UpdateProfileInfoNetworkModel : AuthenticatedUserNetworkModel
    {
        public string address;
        public string address2;
        public string city;
        public string state;
        public string zip;
        public string country;

        public string areacode;
        public string phone;
        public string email;

        public string clientType;
        public bool eletronicBill;

        public int stateId;
    }
}
