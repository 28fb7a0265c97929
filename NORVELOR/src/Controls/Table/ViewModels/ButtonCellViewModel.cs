using System;
using System.Windows.Input;
using NORVELOR.ViewModels;
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// A full-width button row (ButtonCell); a click raises ButtonClickedEvent.
    /// </summary>
    public class ButtonCellViewModel : BaseViewModel
    {
        private string text;
        private Color? color;
        private Color? borderColor;

        /// <summary>
        /// The height of the app's other buttons (LocationOptionCell, PayMyBillCell).
        /// </summary>
        private double height = 45;

        /// <summary>
        /// The margin of the app's other button rows (PayMyBillCell).
        /// </summary>
        private Thickness margin = new Thickness(15);

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        /// <summary>
        /// Background colour of the button; null keeps the app's blue (BlueBackgroundColor).
        /// </summary>
        public Color? Color
        {
            get => color;
            set => SetProperty(ref color, value);
        }

        /// <summary>
        /// Border colour of the button; null keeps the app's BlueButtonBorderColor.
        /// </summary>
        public Color? BorderColor
        {
            get => borderColor;
            set => SetProperty(ref borderColor, value);
        }

        public double Height
        {
            get => height;
            set => SetProperty(ref height, value);
        }

        public Thickness Margin
        {
            get => margin;
            set => SetProperty(ref margin, value);
        }

        public ICommand ButtonClickedCommand { get; }

        public event EventHandler ButtonClickedEvent;

        public ButtonCellViewModel()
        {
            ButtonClickedCommand = new Command(() => ButtonClickedEvent?.Invoke(this, EventArgs.Empty));
        }
    }
}
