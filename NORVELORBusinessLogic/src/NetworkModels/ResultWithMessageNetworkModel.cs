/*
 * Outcome of a payment call: a success flag and a message.
 */
namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class ResultWithMessageNetworkModel
    {
        public bool Success;
        public string Message;
    }
}
