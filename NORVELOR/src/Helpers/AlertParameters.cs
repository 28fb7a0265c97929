using System;

namespace NORVELOR.Helpers
{
    /// <summary>
    /// Describes an alert for IAlertPresenter: with no Accept text it has a single (cancel)
    /// button, otherwise Handler receives true when Accept was tapped.
    /// </summary>
    public class AlertParameters
    {
        public string Title { get; }

        public string Message { get; }

        /// <summary>
        /// Text of the cancel button.
        /// </summary>
        public string Cancel { get; }

        /// <summary>
        /// Text of the accept button; null for a one-button alert.
        /// </summary>
        public string Accept { get; }

        public Action<bool> Handler { get; }

        /// <summary>
        /// A one-button alert.
        /// </summary>
        public AlertParameters(string title, string message, string cancelButtonTitle = "OK")
        {
            Title = title;
            Message = message;
            Cancel = cancelButtonTitle;
        }

        /// <summary>
        /// A two-button alert; action receives true when the continue button was tapped, false
        /// for the cancel button.
        /// </summary>
        public AlertParameters(string title, string message, string cancelButtonText, string continueButtonText, Action<bool> action)
        {
            Title = title;
            Message = message;
            Cancel = cancelButtonText;
            Accept = continueButtonText;
            Handler = action;
        }
    }
}
