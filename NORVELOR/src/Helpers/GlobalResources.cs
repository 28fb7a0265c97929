using Xamarin.Forms;

namespace NORVELOR.Helpers
{
    /// <summary>
    /// Theme values for code; each equals the App.xaml resource of the same name.
    /// </summary>
    public static class GlobalResources
    {
        public static Color BlueTextColor { get; } = Color.FromHex("#1B5E9E");
    }
}
