/*
 * Holds the three visibility flags that page view models use to switch between loading, content
 * and retry states, each raising change notification through the inherited SetProperty.
 */
using System;

namespace NORVELOR.ViewModels
{
    public class LoadingViewModel : BaseViewModel
    {
        private Boolean isContentVisible;
        
        /// <summary>
        /// Starts true so a newly created page shows the loading indicator before any load begins;
        /// the other two flags start false.
        /// </summary>
        private bool isLoadingIndicatorVisible = true;

        private bool isRetryButtonVisible;

        public Boolean IsContentVisible
        {
            get
            {
                return this.isContentVisible;
            }
            set
            {
                this.SetProperty(ref isContentVisible, value);
            }
        }

        public bool IsLoadingIndicatorVisible
        {
            get
            {
                return this.isLoadingIndicatorVisible;
            }
            set
            {
                this.SetProperty(ref isLoadingIndicatorVisible, value);
            }
        }

        public bool IsRetryButtonVisible
        {
            get
            {
                return this.isRetryButtonVisible;
            }
            set
            {
                this.SetProperty(ref isRetryButtonVisible, value);
            }
        }
    }
}
