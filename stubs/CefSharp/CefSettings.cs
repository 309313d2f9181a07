// Stand-in for CefSharp.WinForms.CefSettings: holds the two settings the part sets.
namespace CefSharp.WinForms
{
    using System;

    public class CefSettings : IDisposable
    {
        public string CachePath { get; set; }

        public bool PersistSessionCookies { get; set; }

        public void Dispose()
        {
        }
    }
}
