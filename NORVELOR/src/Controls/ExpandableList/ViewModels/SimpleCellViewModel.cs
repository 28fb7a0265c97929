using NORVELOR.Helpers;
using NORVELOR.ViewModels;

namespace NORVELOR.Controls.ExpandableList.ViewModels
{
    /// <summary>
    /// A row that only shows an HTML body (SimpleCell), e.g. the list of e-mail addresses.
    /// </summary>
    public class SimpleCellViewModel : BaseViewModel
    {
        /// <summary>
        /// The body after the transformer.
        /// </summary>
        public string HtmlContent { get; }

        public SimpleCellViewModel(string htmlText, IContentTransformer htmlContentTransformer)
        {
            HtmlContent = htmlContentTransformer.Transform(htmlText);
        }
    }
}
