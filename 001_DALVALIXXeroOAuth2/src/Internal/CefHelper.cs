/*
 * Sets up the embedded Chromium browser once per process, with a per-user cache folder, optional
 * persisted session cookies and optional high-DPI support, and wipes its cookies to clear a login.
 */
using System.IO;
using DALVALIX.Xero.OAuth2.License;
using CefSharp;
using CefSharp.WinForms;

namespace DALVALIX.Xero.OAuth2.Internal;

internal static class CefHelper
{
    public static void InitialiseCef(TokenHelperOptions options)
    {
        if (!Cef.IsInitialized)
        {
            // Determine the cache path
            var cachePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                "DALVALIX.Xero", "CEF");
            using var cefSettings = new CefSettings { CachePath = cachePath };
            if (options.CacheCookies)
            {
                cefSettings.PersistSessionCookies = true;
            }

            if (options.HighDPI)
            {
                // Enabled here, while CEF is still uninitialised, before Cef.Initialize runs
                // below.
                Cef.EnableHighDPISupport();
            }

            Cef.Initialize(cefSettings);
        }
    }

    public static void ClearLogin(TokenHelperOptions options)
    {
        InitialiseCef(options);
        // Null URL and cookie name delete every cookie.
        Cef.GetGlobalCookieManager()?.DeleteCookies(null, null, null);
    }
}
