/*
 * Returns all FAQ entries, reporting call status through outResult.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using System.Collections.Generic;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IFAQsNetworkService
    {
        IList<FAQNetworkModel> GetAllFAQs(out NetworkServiceResult outResult);
    }
}
