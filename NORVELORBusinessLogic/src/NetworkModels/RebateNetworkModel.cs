/*
 * A rebate claim with appliance details, a status and its attached images.
 */
using System;
using System.Collections.Generic;

namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class RebateNetworkModel
    {
        public int ID;
        public decimal Amount;
        public string CustomerAccountNumber;
        public string CustomerUserName;
        public string Manufacturer;
        public string Model;
        public string Serial;
        public string ServiceType;
        public string Status;
        public DateTime CreatedDate;
        /// <summary>
        /// Nullable, unlike CreatedDate, so a claim never updated can carry null.
        /// </summary>
        public DateTime? UpdatedDate;
        public string UpdatedBy;

        public List<RebateImageNetworkModel> RebatesImages;
    }
}
