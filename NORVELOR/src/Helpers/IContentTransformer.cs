namespace NORVELOR.Helpers
{
    /// <summary>
    /// Turns content text from the server into what a view shows.
    /// </summary>
    public interface IContentTransformer
    {
        /// <summary>
        /// content may be null.
        /// </summary>
        string Transform(string content);
    }
}
