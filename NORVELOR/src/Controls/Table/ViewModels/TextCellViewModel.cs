using NORVELOR.ViewModels;
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// A row of plain text whose size and colour the caller chooses (TextCell).
    /// </summary>
    public class TextCellViewModel : BaseViewModel
    {
        private string text;
        private Color textColor;
        private double fontSize;

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public Color TextColor
        {
            get => textColor;
            set => SetProperty(ref textColor, value);
        }

        public double FontSize
        {
            get => fontSize;
            set => SetProperty(ref fontSize, value);
        }
    }
}
