using System;
using NORVELOR.ViewModels;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// A check box with its text (CheckboxCell). Each change of IsChecked raises ToggledEvent,
    /// after the new state is stored.
    /// </summary>
    public class CheckboxCellViewModel : BaseViewModel
    {
        private string text;
        private bool isChecked;

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (SetProperty(ref isChecked, value))
                {
                    ToggledEvent?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ToggledEvent;
    }
}
