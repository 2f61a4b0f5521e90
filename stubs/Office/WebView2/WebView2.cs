// Stand-in for Microsoft.Web.WebView2 (WinForms control and Core environment): shows the text of the HTML it is given, with no browser engine.
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions
    {
    }

    public class CoreWebView2Environment
    {
        /// <summary>
        /// Ignores its folders and options and always succeeds; the real method locates the browser
        /// runtime and fails if none is installed.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            return Task.FromResult(new CoreWebView2Environment());
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties
    {
    }

    public class WebView2 : Control, ISupportInitialize
    {
        private readonly TextBox text = new TextBox();

        public WebView2()
        {
            text.Multiline = true;
            text.ReadOnly = true;
            text.ScrollBars = ScrollBars.Vertical;
            text.Dock = DockStyle.Fill;
            Controls.Add(text);
        }

        public CoreWebView2CreationProperties CreationProperties { get; set; }

        public Color DefaultBackgroundColor
        {
            get { return text.BackColor; }
            set { text.BackColor = value; }
        }

        /// <summary>
        /// Defaults to 0 and changes nothing; in WebView2 it defaults to 1.0 and scales the page.
        /// </summary>
        public double ZoomFactor { get; set; }

        /// <summary>
        /// Completes at once and starts nothing, unlike WebView2, which creates its browser here.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            return Task.FromResult(0);
        }

        public void NavigateToString(string htmlContent)
        {
            string html = Regex.Replace(htmlContent, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"\s+", " ");
            html = Regex.Replace(html, @"<br[^>]*>|</(p|div|tr|li|h\d|table)>", "\r\n", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"</t[dh]>", "\t", RegexOptions.IgnoreCase);
            text.Text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")).Trim();
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }
}
