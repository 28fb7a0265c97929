/*
 * A scored address match with an X/Y position.
 */
namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class AddressCandidate
    {
        public string Address { get; set; }
        public int Score { get; set; }
        public double GeoPositionX { get; set; }
        public double GeoPositionY { get; set; }
        /// <summary>
        /// Gives '1.5,2' for X 1.5 and Y 2.
        /// </summary>
        public string GeoPositionString => $"'{GeoPositionX},{GeoPositionY}'";
    }
}
