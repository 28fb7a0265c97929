/*
 * Describes a saved payment profile that holds card fields and bank fields side by side. Two
 * profiles are compared by value across all of their fields rather than by reference.
 */
using System;

namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class PaymentProfileNetworkModel
    {
        public int Type;
        public string PaymentProfileID;
        public string ProfileID;
        public int CustomerID;
        public int LocationID;
        public string AccountNo;
        public string LocationNo;
        public decimal PayAmount;
        public string Method;
        public string Mode;

        public string FName;
        public string LName;

        public string Address;
        public string Zip;
        public string City;
        public string State;

        public string CCNumber;
        public int CCExpMonth;
        public int CCExpYear;
        public string CCCode;

        public string BankAbaCode;
        public string BankAcctNum;
        public string BankAcctType;
        public string BankName;
        public string NameInTheAccount;

        public string ExpDate;

        public string SourceClientType;

        public string Description;

        public override bool Equals(object obj)
        {
            // Rejects null and any object that is not this type or a subclass of it; a subclass
            // instance with matching fields still counts as equal.
            if(obj == null || !(obj is PaymentProfileNetworkModel))
            {
                return false;
            }

            var other = (PaymentProfileNetworkModel)obj;

            // Compares every field. Strings use ordinal, case-sensitive ==, so "Visa" and "VISA"
            // differ, while the decimal PayAmount treats 10.0 and 10.00 as equal.
            return
                Type == other.Type && PaymentProfileID == other.PaymentProfileID &&
                ProfileID == other.ProfileID && CustomerID == other.CustomerID &&
                LocationID == other.LocationID && AccountNo == other.AccountNo &&
                LocationNo == other.LocationNo && PayAmount == other.PayAmount &&
                Method == other.Method && Mode == other.Mode &&
                FName == other.FName && LName == other.LName &&
                Address == other.Address && Zip == other.Zip &&
                City == other.City && State == other.State &&
                CCNumber == other.CCNumber && CCExpMonth == other.CCExpMonth &&
                CCExpYear == other.CCExpYear && CCCode == other.CCCode &&
                BankAbaCode == other.BankAbaCode && BankAcctNum == other.BankAcctNum &&
                BankAcctType == other.BankAcctType && BankName == other.BankName &&
                NameInTheAccount == other.NameInTheAccount && ExpDate == other.ExpDate &&
                SourceClientType == other.SourceClientType && Description == other.Description;
        }

        /// <summary>
        /// A constant is consistent with Equals, since equal profiles always share a hash, but
        /// every instance falls into the same bucket of a hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}
