using System;
using NORVELOR.Controls.ExpandableList.Cells;
using NORVELOR.Controls.ExpandableList.ViewModels;
using Xamarin.Forms;

namespace NORVELOR.Controls.ExpandableList
{
    /// <summary>
    /// Picks the cell of each row in the expandable lists (Contact, Gas Info): a collapsible row or
    /// a plain HTML row. Each template is made once, as a ListView needs a fixed set of templates.
    /// </summary>
    public class ExpandableListTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate expandableTemplate = new DataTemplate(typeof(ExpandableCell));
        private readonly DataTemplate simpleTemplate = new DataTemplate(typeof(SimpleCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch (item)
            {
                case ExpandableCellViewModel _:
                    return expandableTemplate;
                case SimpleCellViewModel _:
                    return simpleTemplate;
                default:
                    throw new ArgumentException($"No cell for a row of type {item?.GetType().Name ?? "null"}", nameof(item));
            }
        }
    }
}
