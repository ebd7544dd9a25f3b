// Stand-in for the WebView2 browser control (Microsoft.Web.WebView2), a renderer that does not run
// here: the control keeps the HTML document it is given and shows it as plain text. Printing to
// PDF makes no PDF and says so.
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// The browser core of a WebView2: the document it holds.
    /// </summary>
    public sealed class CoreWebView2
    {
        private readonly WinForms.WebView2 owner;

        internal CoreWebView2(WinForms.WebView2 owner)
        {
            this.owner = owner;
        }

        public void NavigateToString(string htmlContent)
        {
            owner.Document = htmlContent ?? string.Empty;
        }

        /// <summary>
        /// No renderer runs here, so no PDF is made: always false.
        /// </summary>
        public Task<bool> PrintToPdfAsync(string resultFilePath)
        {
            return Task.FromResult(false);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    /// <summary>
    /// Shows the document it is given as read-only text.
    /// </summary>
    public class WebView2 : TextBox
    {
        private string document = string.Empty;

        public WebView2()
        {
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Both;
        }

        public CoreWebView2? CoreWebView2 { get; private set; }

        /// <summary>
        /// The HTML document last given.
        /// </summary>
        public string Document
        {
            get => document;
            internal set
            {
                document = value;
                Text = value;
            }
        }

        public Task EnsureCoreWebView2Async(object? environment = null)
        {
            CoreWebView2 ??= new CoreWebView2(this);
            return Task.CompletedTask;
        }
    }
}
