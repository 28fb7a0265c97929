using NORVELOR.ViewModels;
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// An editable row (TitleEntryCell): a title and an entry bound two-way to Value. The entry uses
    /// Keyboard, gets Behavior attached (e.g. an input mask) and is shown in red while IsInvalid.
    /// </summary>
    public class TitleEntryCellViewModel : BaseViewModel
    {
        private string title;
        private string value;
        private Keyboard keyboard = Keyboard.Default;
        private bool isInvalid;
        private Behavior behavior;

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        /// <summary>
        /// The text as typed (after the Behavior has shaped it); read back by validation and
        /// the requests.
        /// </summary>
        public string Value
        {
            get => this.value;
            set => SetProperty(ref this.value, value);
        }

        public Keyboard Keyboard
        {
            get => keyboard;
            set => SetProperty(ref keyboard, value);
        }

        /// <summary>
        /// Set by the page's validation; the cell turns the title and the text red.
        /// </summary>
        public bool IsInvalid
        {
            get => isInvalid;
            set => SetProperty(ref isInvalid, value);
        }

        /// <summary>
        /// Attached to the cell's entry when the cell is bound to this view model.
        /// </summary>
        public Behavior Behavior
        {
            get => behavior;
            set => SetProperty(ref behavior, value);
        }
    }
}
