/*
 * One frequently asked question: its title and body text.
 */
namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class FAQNetworkModel
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }
}
