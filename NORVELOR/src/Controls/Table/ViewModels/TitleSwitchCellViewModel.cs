using NORVELOR.ViewModels;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// A title with a switch (TitleSwitchCell); the switch writes its state back to Value.
    /// </summary>
    public class TitleSwitchCellViewModel : BaseViewModel
    {
        private string title;
        private bool value;

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public bool Value
        {
            get => this.value;
            set => SetProperty(ref this.value, value);
        }
    }
}
