using System;
using System.Collections.Generic;
using NORVELOR.ViewModels;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// A title with a picker over Items (TitleDropdownCell). A new SelectedItem, picked by the
    /// user or set by code, raises SelectedItemChangedEvent.
    /// </summary>
    public class TitleDropdownCellViewModel : BaseViewModel
    {
        private string title;
        private List<string> items;
        private string selectedItem;
        private bool isInvalid;

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public List<string> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }

        /// <summary>
        /// May hold text that is not in Items (e.g. a state spelled otherwise by the server);
        /// the picker then shows no selection.
        /// </summary>
        public string SelectedItem
        {
            get => selectedItem;
            set
            {
                if (SetProperty(ref selectedItem, value))
                {
                    SelectedItemChangedEvent?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Set by the page's validation; the cell turns the title red.
        /// </summary>
        public bool IsInvalid
        {
            get => isInvalid;
            set => SetProperty(ref isInvalid, value);
        }

        public event EventHandler SelectedItemChangedEvent;
    }
}
