// Stand-in for CefSharp's Cef class (the embedded Chromium is not served and is a renderer): it marks
// itself started and holds the one cookie store that the stand-in ChromiumWebBrowser uses.
namespace CefSharp
{
    using CefSharp.WinForms;

    public static class Cef
    {
        private static readonly CookieManager GlobalCookieManager = new CookieManager();

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Nothing to set here: the stand-in draws no pages, so it has no DPI to follow.
        /// </summary>
        public static void EnableHighDPISupport()
        {
        }

        public static bool Initialize(CefSettings cefSettings)
        {
            IsInitialized = true;
            return true;
        }

        public static CookieManager GetGlobalCookieManager()
        {
            return GlobalCookieManager;
        }
    }
}
