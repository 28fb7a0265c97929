namespace NORVELOR.Services
{
    /// <summary>
    /// Platform actions the shared code asks for (DependencyService); the platform head
    /// implements it.
    /// </summary>
    public interface IPlatformActionsService
    {
        /// <summary>
        /// Hides the soft keyboard.
        /// </summary>
        void DismissKeyboard();
    }
}
