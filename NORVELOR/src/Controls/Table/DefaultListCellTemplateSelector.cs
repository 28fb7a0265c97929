/*
 * Maps each row view model of a table-like list to the cell that shows it, by the row's runtime
 * type. Fifteen templates are held in fields, and the switch returns the one for the first
 * matching case. A row of any other type, or null, throws an ArgumentException, so each new row
 * view model needs both a field and a case here.
 */
using System;
using NORVELOR.Controls.Table.Cells;
using NORVELOR.Controls.Table.ViewModels;
using Xamarin.Forms;

namespace NORVELOR.Controls.Table
{
    /// <summary>
    /// Picks the cell of each row view model in the table-like lists (account, billing, payment,
    /// profile, rebates, consumption, gas availability, address candidates). One template per row
    /// type, made once, as a ListView needs a fixed set of templates.
    /// </summary>
    public class DefaultListCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template is built once per selector, so rows of one type get the same DataTemplate
        /// instance every time.
        /// </summary>
        private readonly DataTemplate titleValueTemplate = new DataTemplate(typeof(TitleValueCell));
        private readonly DataTemplate titleLinkTemplate = new DataTemplate(typeof(TitleLinkCell));
        private readonly DataTemplate titleSwitchTemplate = new DataTemplate(typeof(TitleSwitchCell));
        private readonly DataTemplate titleEntryTemplate = new DataTemplate(typeof(TitleEntryCell));
        private readonly DataTemplate titleDropdownTemplate = new DataTemplate(typeof(TitleDropdownCell));
        /// <summary>
        /// Qualified because Xamarin.Forms also has a TextCell, and both namespaces are imported,
        /// so the bare name would be ambiguous.
        /// </summary>
        private readonly DataTemplate textTemplate = new DataTemplate(typeof(Cells.TextCell));
        private readonly DataTemplate buttonTemplate = new DataTemplate(typeof(ButtonCell));
        private readonly DataTemplate checkboxTemplate = new DataTemplate(typeof(CheckboxCell));
        private readonly DataTemplate doubleOptionTemplate = new DataTemplate(typeof(DoubleOptionCell));
        private readonly DataTemplate locationOptionTemplate = new DataTemplate(typeof(LocationOptionCell));
        private readonly DataTemplate payMyBillTemplate = new DataTemplate(typeof(PayMyBillCell));
        private readonly DataTemplate billingHistoryRecordTemplate = new DataTemplate(typeof(BillingHistoryRecordCell));
        private readonly DataTemplate billingAlertTemplate = new DataTemplate(typeof(BillingAlertCell));
        private readonly DataTemplate useCurrentLocationTemplate = new DataTemplate(typeof(UseCurrentLocationCell));
        private readonly DataTemplate consumptionViewTemplate = new DataTemplate(typeof(ConsumptionViewCell));

        /// <summary>
        /// The container is not used; the choice rests only on the item's type.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Type patterns are tried top to bottom, so a row type derived from another listed
            // type would have to stand above its base to get its own cell.
            switch (item)
            {
                case TitleValueCellViewModel _:
                    return titleValueTemplate;
                case TitleLinkCellViewModel _:
                    return titleLinkTemplate;
                case TitleSwitchCellViewModel _:
                    return titleSwitchTemplate;
                // TitleEntryCell also moves the row's Behavior onto its entry when it is bound.
                case TitleEntryCellViewModel _:
                    return titleEntryTemplate;
                case TitleDropdownCellViewModel _:
                    return titleDropdownTemplate;
                case TextCellViewModel _:
                    return textTemplate;
                case ButtonCellViewModel _:
                    return buttonTemplate;
                case CheckboxCellViewModel _:
                    return checkboxTemplate;
                case DoubleOptionCellViewModel _:
                    return doubleOptionTemplate;
                case LocationOptionCellViewModel _:
                    return locationOptionTemplate;
                case PayMyBillCellViewModel _:
                    return payMyBillTemplate;
                case BillingHistoryRecordCellViewModel _:
                    return billingHistoryRecordTemplate;
                case BillingAlertCellViewModel _:
                    return billingAlertTemplate;
                case UseCurrentLocationCellViewModel _:
                    return useCurrentLocationTemplate;
                case ConsumptionViewCellViewModel _:
                    return consumptionViewTemplate;
                default:
                    // A null item matches no type pattern and lands here, which is why the message
                    // falls back to "null".
                    throw new ArgumentException($"No cell for a row of type {item?.GetType().Name ?? "null"}", nameof(item));
            }
        }
    }
}
