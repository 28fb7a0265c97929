namespace NORVELOR.Helpers
{
    /// <summary>
    /// A page whose content the home page hosts: told when its content is shown and before it is
    /// replaced.
    /// </summary>
    public interface IDisplayable
    {
        /// <summary>
        /// The content is in place; the page starts loading its data.
        /// </summary>
        void DidAppear();

        /// <summary>
        /// The content is about to be replaced; the page stops loading.
        /// </summary>
        void WillDisappear();
    }
}
