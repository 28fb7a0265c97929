using NORVELOR.ViewModels;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// Read-only row: a title on the left and its value on the right (TitleValueCell).
    /// </summary>
    public class TitleValueCellViewModel : BaseViewModel
    {
        private string title;
        private string value;

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        /// <summary>
        /// May change while the row is shown, e.g. the state filled in from the current location.
        /// </summary>
        public string Value
        {
            get => this.value;
            set => SetProperty(ref this.value, value);
        }
    }
}
