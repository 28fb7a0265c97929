/*
 * Contract for sending a payment survey; Parameters is the nested type of
 * SendPaymentSurveyService, brought in by this static import.
 */
using static NORVELOR.BusinessLogic.NetworkServices.SendPaymentSurveyService;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface ISendPaymentSurveyService
    {
        string SendPaymentSurvey(Parameters parameters, out NetworkServiceResult outResult);
    }
}
