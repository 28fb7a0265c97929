/*
 * Returns the latest news items, reporting call status through outResult.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using System.Collections.Generic;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface INewsNetworkService
    {
        IList<NewsNetworkModel> GetLatestNews(out NetworkServiceResult outResult);
    }
}
