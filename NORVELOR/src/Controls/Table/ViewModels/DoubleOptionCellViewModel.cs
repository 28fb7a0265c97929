using NORVELOR.ViewModels;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// A choice between two options (DoubleOptionCell), one check box each; OptionValue tells which
    /// one is chosen. Checking one option unchecks the other.
    /// </summary>
    public class DoubleOptionCellViewModel : BaseViewModel
    {
        public enum ValueType
        {
            option1,
            option2,
        }

        private string title;
        private string option1Title;
        private string option2Title;
        private ValueType optionValue;

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public string Option1Title
        {
            get => option1Title;
            set => SetProperty(ref option1Title, value);
        }

        public string Option2Title
        {
            get => option2Title;
            set => SetProperty(ref option2Title, value);
        }

        public ValueType OptionValue
        {
            get => optionValue;
            set
            {
                if (SetProperty(ref optionValue, value))
                {
                    OnPropertyChanged(nameof(IsOption1Selected));
                    OnPropertyChanged(nameof(IsOption2Selected));
                }
            }
        }

        /// <summary>
        /// Bound to the first check box: checking it chooses option 1, unchecking it option 2.
        /// </summary>
        public bool IsOption1Selected
        {
            get => OptionValue == ValueType.option1;
            set => OptionValue = value ? ValueType.option1 : ValueType.option2;
        }

        /// <summary>
        /// Bound to the second check box: checking it chooses option 2, unchecking it option 1.
        /// </summary>
        public bool IsOption2Selected
        {
            get => OptionValue == ValueType.option2;
            set => OptionValue = value ? ValueType.option2 : ValueType.option1;
        }
    }
}
