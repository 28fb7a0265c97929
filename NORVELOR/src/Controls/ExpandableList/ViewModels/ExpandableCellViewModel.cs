using NORVELOR.Helpers;
using NORVELOR.ViewModels;

namespace NORVELOR.Controls.ExpandableList.ViewModels
{
    /// <summary>
    /// A collapsible row (ExpandableCell): the title is always shown, the HTML body only while
    /// IsContentVisible. A tap replaces the row with a Copy whose visibility is flipped.
    /// </summary>
    public class ExpandableCellViewModel : BaseViewModel
    {
        private readonly string htmlText;
        private readonly IContentTransformer htmlContentTransformer;
        private bool isContentVisible;

        public string Title { get; }

        /// <summary>
        /// The body after the transformer (the text as given when there is none).
        /// </summary>
        public string HtmlContent { get; }

        public bool IsContentVisible
        {
            get => isContentVisible;
            set => SetProperty(ref isContentVisible, value);
        }

        public ExpandableCellViewModel(string title, string htmlText, bool isContentVisible = false, IContentTransformer htmlContentTransformer = null)
        {
            this.htmlText = htmlText;
            this.htmlContentTransformer = htmlContentTransformer;
            this.isContentVisible = isContentVisible;
            Title = title;
            HtmlContent = htmlContentTransformer != null ? htmlContentTransformer.Transform(htmlText) : htmlText;
        }

        /// <summary>
        /// A new row with the same title, body, transformer and visibility.
        /// </summary>
        public ExpandableCellViewModel Copy()
        {
            return new ExpandableCellViewModel(Title, htmlText, IsContentVisible, htmlContentTransformer);
        }
    }
}
