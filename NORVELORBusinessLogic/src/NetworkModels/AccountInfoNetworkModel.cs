/*
 * Carries account, customer and location details returned by IAccountService.GetAccountInfo,
 * including phone numbers, billing amounts and e-bill flags. Money values such as Balance and
 * PastDue are kept as strings, unlike BillNetworkModel, which uses decimals.
 */
using System;

namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class AccountInfoNetworkModel
    {
        public int PrimaryPhoneID { get; set; }
        public int CustomerID { get; set; }
        public int LocationID { get; set; }
        public int LocationNumber { get; set; }
        public string FName { get; set; }
        public string MName { get; set; }
        public string LName { get; set; }
        
        //Contractors
        public string CompanyName { get; set; }
        public string Email { get; set; }

        //Location
        public string CustomerAdrs1 { get; set; }
        public string CustomerAdrs2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public int StateID { get; set; }
        public string ZipCode { get; set; }
        public string CountryName { get; set; }

        public string PrimaryPhoneAreaCode { get; set; }
        public string PrimaryPhoneNumber { get; set; }

        public string SecondaryPhoneAreaCode { get; set; }
        public string SecondaryPhoneNumber { get; set; }

        public string Balance { get; set; }
        public string PastDue { get; set; }
        /// <summary>
        /// Non-nullable, so a missing value surfaces as default(DateTime) rather than null.
        /// </summary>
        public DateTime DueDate { get; set; }

        public DateTime LastBillDate { get; set; }
        public string LastBillAmount { get; set; }

        public DateTime LastPaymentDate { get; set; }
        public string LastPaymentAmount { get; set; }

        public string AccountStatus { get; set; }

        public bool EletronicBill { get; set; }

        /// <summary>
        /// Should EBill campaign be shown and checkbox selected in View?
        /// </summary>
        public bool ShowEBillCampaign { get; set; }

        public bool AskToChooseEbillOnly { get; set; }

        /// <summary>
        /// Returns FName unchanged, so it may be null.
        /// </summary>
        public string DisplayFirstName => FName;

        /// <summary>
        /// Builds the middle and last name, each prefixed by one space and skipped when null: MName
        /// "Q" and LName "Smith" give " Q Smith", and both null give an empty string.
        /// </summary>
        public string DisplayLastName =>
            (MName != null ? " " + MName : "") +
            (LName != null ? " " + LName : "");
    }
}
