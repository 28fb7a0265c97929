/*
 * Holds one tip's text as HTML produced by the supplied content transformer, set once during
 * construction and stored through the inherited SetProperty.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.Helpers;
using NORVELOR.ViewModels;

namespace NORVELOR.Views
{
    public class TipItemViewModel : BaseViewModel
    {
        private string htmlContent;

        public string HtmlContent
        {
            get => htmlContent;
            set => SetProperty(ref htmlContent, value);
        }

        public TipItemViewModel(TipNetworkModel model, IContentTransformer contentTransformer)
        {
            HtmlContent = contentTransformer.Transform(model.Text);
        }
    }
}
