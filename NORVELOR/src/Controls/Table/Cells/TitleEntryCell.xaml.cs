using NORVELOR.Controls.Table.ViewModels;
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.Cells
{
    /// <summary>
    /// Title and entry of a TitleEntryCellViewModel; the view model's Behavior is attached to the
    /// entry.
    /// </summary>
    public partial class TitleEntryCell : ViewCell
    {
        /// <summary>
        /// The Behavior now attached to ValueEntry, taken off again when the cell is rebound.
        /// </summary>
        private Behavior attachedBehavior;

        public TitleEntryCell()
        {
            // Title, Value (two-way), Keyboard and IsInvalid bind to the BindingContext.
            InitializeComponent();
        }

        /// <summary>
        /// Behaviors are not bindable, so the view model's Behavior is moved onto the entry here.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (attachedBehavior != null)
            {
                ValueEntry.Behaviors.Remove(attachedBehavior);
            }

            attachedBehavior = (BindingContext as TitleEntryCellViewModel)?.Behavior;
            if (attachedBehavior != null)
            {
                ValueEntry.Behaviors.Add(attachedBehavior);
            }
        }
    }
}
