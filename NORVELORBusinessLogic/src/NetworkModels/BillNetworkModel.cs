/*
 * Bill summary for one location: the account's selectable locations, which one is current, amounts
 * owed and autopay status.
 */
using System.Collections.Generic;

namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class BillNetworkModel
    {
        public List<LocationNetworkModel> AvailableLocations { get; set; }
        public int CurrentLocationID { get; set; }
        public decimal Balance { get; set; }
        public decimal PastDue { get; set; }
        public bool IsAutoPay { get; set; }
    }
}
