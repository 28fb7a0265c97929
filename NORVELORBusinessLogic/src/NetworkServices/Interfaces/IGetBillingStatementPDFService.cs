/*
 * Resolves a statement ID from billing history to a PDF Uri.
 */
using System;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IGetBillingStatementPDFService
    {
        Uri GetBillingStatementPDFUri(string token, string username, string accountNo, int statementID, out NetworkServiceResult outResult);
    }
}
