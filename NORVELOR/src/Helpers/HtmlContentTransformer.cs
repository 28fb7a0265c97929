namespace NORVELOR.Helpers
{
    /// <summary>
    /// Wraps an HTML fragment from the server (tip, news body, FAQ answer, contact details) into
    /// a whole HTML page with the style sheet of the screen that shows it, ready for an
    /// HtmlWebViewSource. One preset per kind of content.
    /// </summary>
    public class HtmlContentTransformer : IContentTransformer
    {
        /// <summary>
        /// Shared by every preset; the link colour is GlobalResources.BlueTextColor.
        /// </summary>
        private const string BaseStyle = "body { margin: 0; padding: 8px 15px; font-family: sans-serif; font-size: 14px; color: #333333; } a { color: #1B5E9E; }";

        private readonly string style;

        /// <summary>
        /// Line breaks in the text become &lt;br/&gt;, for fields typed as plain lines (the office
        /// hours of a contact).
        /// </summary>
        private readonly bool keepsLineBreaks;

        private HtmlContentTransformer(string style, bool keepsLineBreaks = false)
        {
            this.style = BaseStyle + " " + style;
            this.keepsLineBreaks = keepsLineBreaks;
        }

        public static IContentTransformer DefaultTipsTransformer()
        {
            return new HtmlContentTransformer("body { font-size: 16px; }");
        }

        public static IContentTransformer DefaultNewsTransformer()
        {
            return new HtmlContentTransformer("p { margin: 0 0 8px 0; }");
        }

        public static IContentTransformer DefaultFAQTransformer()
        {
            return new HtmlContentTransformer("body { color: #808080; }");
        }

        /// <summary>
        /// Also used for the billing-history rows.
        /// </summary>
        public static IContentTransformer DefaultContactsTransformer()
        {
            return new HtmlContentTransformer(".header { font-weight: bold; color: #1B5E9E; }", keepsLineBreaks: true);
        }

        public string Transform(string content)
        {
            var body = content ?? "";
            if (keepsLineBreaks)
            {
                body = body.Replace("\r\n", "<br/>").Replace("\n", "<br/>");
            }

            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"/>" +
                   "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\"/>" +
                   $"<style>{style}</style></head><body>{body}</body></html>";
        }
    }
}
