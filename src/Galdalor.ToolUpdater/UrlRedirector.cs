using System;
using System.Diagnostics;


namespace Galdalor.ToolUpdater
{
    class UrlRedirector
    {
        internal static void RedirectToUrl(string url)
        {
            // The URL is started through the shell, which opens it in the user's default browser.
            // Mono's shell start does not hand a URL on to xdg-open, so on Unix it is started
            // through xdg-open directly.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", "\"" + url + "\"");
            else
                Process.Start(url);
        }
    }
}
