/*
 * A short tip made of a title and text.
 */
namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class TipNetworkModel
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }
}
