/*
 * One billing history entry. Amounts arrive as strings, and StatementID identifies the statement
 * PDF to fetch.
 */
using System;

namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class BillingHistoryRecordNetworkModel
    {
        public DateTime TransactionDate;
        public string Type;
        public string Amount;
        public string Balance;
        public string StatementURL;
        public int StatementID;
    }
}
