/*
 * Returns every contact entry, with call status in outResult.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using System.Collections.Generic;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IContactsNetworkService
    {
        IList<ContactNetworkModel> GetAllContacts(out NetworkServiceResult outResult);
    }
}
