using System;
using System.Windows.Input;
using NORVELOR.ViewModels;
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// A title with a link-styled button (TitleLinkCell). The cell binds LinkClickCommand, the
    /// page listens to LinkClickedEvent: the command raises the event.
    /// </summary>
    public class TitleLinkCellViewModel : BaseViewModel
    {
        private string title;
        private string link;

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        /// <summary>
        /// The text of the link button.
        /// </summary>
        public string Link
        {
            get => link;
            set => SetProperty(ref link, value);
        }

        public ICommand LinkClickCommand { get; }

        public event EventHandler LinkClickedEvent;

        public TitleLinkCellViewModel()
        {
            LinkClickCommand = new Command(() => LinkClickedEvent?.Invoke(this, EventArgs.Empty));
        }
    }
}
