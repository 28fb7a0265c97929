using NORVELOR.ViewModels;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// One consumption reading (ConsumptionViewCell): the date, the amount and a bar whose length
    /// is ConsumptionLineWidth, the reading as a fraction (0 to 1) of the scale maximum.
    /// </summary>
    public class ConsumptionViewCellViewModel : BaseViewModel
    {
        private string dateText;
        private string consumptionText;
        private double consumptionLineWidth;

        /// <summary>
        /// The date of the reading, e.g. "03/2024 -".
        /// </summary>
        public string DateText
        {
            get => dateText;
            set => SetProperty(ref dateText, value);
        }

        /// <summary>
        /// The amount, e.g. "45 therm(s)".
        /// </summary>
        public string ConsumptionText
        {
            get => consumptionText;
            set => SetProperty(ref consumptionText, value);
        }

        public double ConsumptionLineWidth
        {
            get => consumptionLineWidth;
            set => SetProperty(ref consumptionLineWidth, value);
        }
    }
}
