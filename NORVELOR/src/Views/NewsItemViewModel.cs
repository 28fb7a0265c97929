/*
 * Maps a news network model to display-ready values: the mapping constructor fills each property
 * once, and every setter stores its value through the inherited SetProperty.
 */
using System;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.Helpers;
using NORVELOR.ViewModels;

namespace NORVELOR.Views
{
    public class NewsItemViewModel : BaseViewModel
    {
        private string title;
        private string subtitle;
        private bool isSubtitleVisible;
        private string eventDate;
        private string htmlContent;

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public string Subtitle
        {
            get => subtitle;
            set => SetProperty(ref subtitle, value);
        }

        public bool IsSubtitleVisible
        {
            get => isSubtitleVisible;
            set => SetProperty(ref isSubtitleVisible, value);
        }

        public string EventDate
        {
            get => eventDate;
            set => SetProperty(ref eventDate, value);
        }

        public string HtmlContent
        {
            get => htmlContent;
            set => SetProperty(ref htmlContent, value);
        }

        /// <summary>
        /// Parameterless constructor leaves every string null and IsSubtitleVisible false.
        /// </summary>
        public NewsItemViewModel()
        { }

        public NewsItemViewModel(NewsNetworkModel model, IContentTransformer contentTransformer)
        {
            Title = model.Title;
            // A null SubTitle becomes an empty string, while IsSubtitleVisible stays false for
            // both null and empty.
            Subtitle = model.SubTitle ?? "";
            IsSubtitleVisible = !String.IsNullOrEmpty(model.SubTitle);
            // "D" is the long date pattern of the current culture, so this text changes with that
            // culture.
            EventDate = model.EventDate.ToString("D");
            HtmlContent = contentTransformer.Transform(model.Body);
        }
    }
}
