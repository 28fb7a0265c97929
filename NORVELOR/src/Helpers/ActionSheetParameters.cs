using System;

namespace NORVELOR.Helpers
{
    /// <summary>
    /// Describes an action sheet for IAlertPresenter; InnerHandler receives the text of the
    /// tapped button (null when the sheet is dismissed).
    /// </summary>
    public class ActionSheetParameters
    {
        public string Title { get; }

        public string Cancel { get; }

        public string Destruction { get; }

        public string[] InnerButtons { get; }

        public Action<string> InnerHandler { get; }

        public ActionSheetParameters(string title, string cancel, string destruction, string[] innerButtons, Action<string> innerHandler)
        {
            Title = title;
            Cancel = cancel;
            Destruction = destruction;
            InnerButtons = innerButtons;
            InnerHandler = innerHandler;
        }
    }
}
