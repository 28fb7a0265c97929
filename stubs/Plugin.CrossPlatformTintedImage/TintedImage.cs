// Replacement of the Plugin.CrossPlatformTintedImage package (not served here): an image with a bindable tint colour;
// recolouring it is the platform renderer's.
using Xamarin.Forms;

namespace Plugin.CrossPlatformTintedImage.Abstractions
{
    /// <summary>
    /// An image drawn in TintColor.
    /// </summary>
    public class TintedImage : Image
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedImage), Color.Transparent);

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
