using FormsPlatform;
using NORVELOR.Services;
using Xamarin.Forms;

namespace NORVELOR.Host
{
    /// <summary>
    /// What an Android head's MainActivity does, for this machine: sets up the Xamarin.Forms platform, registers
    /// the head's DependencyService implementations and starts the app on the text screen.
    /// </summary>
    public static class MainActivity
    {
        /// <summary>
        /// Starts a fresh App (on the one platform of the process) and returns its screen once the app is idle.
        /// </summary>
        public static TextScreen Start()
        {
            Platform.Init();
            DependencyService.Register<IPlatformActionsService, PlatformActionsService>();
            DependencyService.Register<ICardscanService, CardscanService>();
            return Platform.Start(() => new App());
        }
    }

    /// <summary>
    /// The head's platform actions.
    /// </summary>
    public class PlatformActionsService : IPlatformActionsService
    {
        /// <summary>
        /// Hides the keyboard: the focused entry loses the focus.
        /// </summary>
        public void DismissKeyboard()
        {
            Platform.Focused?.Unfocus();
        }
    }
}
