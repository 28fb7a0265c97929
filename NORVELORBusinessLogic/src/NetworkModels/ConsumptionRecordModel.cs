/*
 * One usage reading: an integer amount and its date as text.
 */
namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class ConsumptionRecordModel
    {
        public int ConsumptionData { get; set; }
        public string TranDate { get; set; }
    }
}
