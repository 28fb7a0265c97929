using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using NORVELOR.ViewModels;

namespace NORVELOR.Controls.ExpandableList.ViewModels
{
    /// <summary>
    /// One group of a grouped list: its rows, and the header (GroupHeaderViewCell) with the group's
    /// title and an optional button, e.g. "Scan credit card".
    /// </summary>
    public class GroupHeaderCellViewModel : ObservableCollection<BaseViewModel>
    {
        public string Header { get; }

        /// <summary>
        /// Null when the header has no button.
        /// </summary>
        public string ButtonTitle { get; }

        public ICommand ButtonCommand { get; }

        public bool IsButtonVisible => ButtonTitle != null;

        public GroupHeaderCellViewModel(string header)
        {
            Header = header;
        }

        public GroupHeaderCellViewModel(string header, string buttonTitle, ICommand buttonCommand)
        {
            Header = header;
            ButtonTitle = buttonTitle;
            ButtonCommand = buttonCommand;
        }

        /// <summary>
        /// Appends the rows in order.
        /// </summary>
        public void AddItems(IEnumerable<BaseViewModel> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }
}
