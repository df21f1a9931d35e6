using System.Diagnostics;


namespace Galdalor.ToolUpdater
{
    class UrlRedirector
    {
        internal static void RedirectToUrl(string url)
        {
            // The URL is started through the shell, which opens it in the user's default browser.
            Process.Start(url);
        }
    }
}
