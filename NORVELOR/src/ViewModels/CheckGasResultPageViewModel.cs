/*
 * Backs the modal that shows a gas-availability outcome. Its header and content text come from
 * DisplayedResultType, and its Yes, No and Cancel commands only raise matching events. The page's
 * owner subscribes to those events and decides what each button does. Setting DisplayedResultType
 * rewrites both texts at once, and the constructor fills them for the default Success value before
 * anything is assigned.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace NORVELOR.ViewModels
{
    public class CheckGasResultPageViewModel : LoadingViewModel
    {
        /// <summary>
        /// Both are written only from UpdateText, through SetProperty, so bound labels pick up each
        /// change of result type.
        /// </summary>
        string headerText, contentText;
        public string HeaderText
        {
            get
            {
                return headerText;
            }
            set
            {
                SetProperty(ref headerText, value);
            }
        }
        public string ContentText
        {
            get
            {
                return contentText;
            }
            set
            {
                SetProperty(ref contentText, value);
            }
        }

        public ICommand YesClickedCommand { get; private set; }
        public ICommand NoClickedCommand { get; private set; }
        public ICommand CancelClickedCommand { get; private set; }

        public event EventHandler YesClickedEvent;
        public event EventHandler NoClickedEvent;
        public event EventHandler CancelClickedEvent;

        /// <summary>
        /// The owner chooses the value. For example, an empty candidate list or a TooFar distance
        /// both open this page as Failure.
        /// </summary>
        public enum ResultType { Success, Possible, Failure }
        /// <summary>
        /// Success is the starting value, so the constructor's UpdateText shows the success text
        /// until an owner assigns another type.
        /// </summary>
        ResultType displayedResultType = ResultType.Success;
        public ResultType DisplayedResultType
        {
            get
            {
                return displayedResultType;
            }
            // This setter doesn't go through SetProperty. Every assignment, including one that
            // repeats the same value, re-sets the two text properties.
            set
            {
                displayedResultType = value;
                UpdateText();
            }
        }

        public CheckGasResultPageViewModel()
        {
            // This page hides retry and shows its content immediately; the loading indicator is
            // switched on only while the owner posts an order.
            IsRetryButtonVisible = false;
            IsLoadingIndicatorVisible = false;
            IsContentVisible = true;
            
            UpdateText();

            // Each command raises its event with null args, and if no handler is attached the tap
            // does nothing.
            YesClickedCommand = new Command((obj) =>
            {
                YesClickedEvent?.Invoke(this, null);
            });
            NoClickedCommand = new Command((obj) =>
            {
                NoClickedEvent?.Invoke(this, null);
            });
            CancelClickedCommand = new Command((obj) =>
            {
                CancelClickedEvent?.Invoke(this, null);
            });
        }

        /// <summary>
        /// Each ResultType case sets both strings, so the header and content always match the same
        /// outcome.
        /// </summary>
        private void UpdateText()
        {
            switch (DisplayedResultType)
            {
                case ResultType.Success:
                    HeaderText = "Great news!";
                    ContentText = "GO GREEN with Natural gas...\nIt appears gas service is available to your address!\nSend us your contact information and a Marketing Representative will call you with details.";
                    break;
                case ResultType.Possible:
                    HeaderText = "Service may be available!";
                    ContentText = "Send us your contact information and a Marketing Representative will call you.";
                    break;
                case ResultType.Failure:
                    HeaderText = "We do not have gas service near the address that was entered";
                    ContentText = "Send us your contact information or check back with us in the future for updates.";
                    break;
            }
        }
    }
}
