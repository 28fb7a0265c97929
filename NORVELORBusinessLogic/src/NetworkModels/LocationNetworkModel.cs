/*
 * A service location's ID paired with its address text.
 */
namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class LocationNetworkModel
    {
        public int ID { get; set; }
        public string Address { get; set; }
    }
}
