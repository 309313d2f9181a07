// Stand-in for CefSharp's global cookie manager: the cookies the stand-in browser keeps between pages.
namespace CefSharp
{
    using System;
    using System.Net;

    public interface IDeleteCookiesCallback
    {
        void OnComplete(int numDeleted);
    }

    public class CookieManager
    {
        public CookieContainer Cookies { get; private set; } = new CookieContainer();

        /// <summary>
        /// Deletes every cookie. The stand-in has no filter by URL or name (the part passes none).
        /// </summary>
        public bool DeleteCookies(string url = null, string name = null, IDeleteCookiesCallback callback = null)
        {
            if (url != null || name != null)
            {
                throw new NotSupportedException("The stand-in deletes all cookies only.");
            }

            var deleted = Cookies.Count;
            Cookies = new CookieContainer();
            callback?.OnComplete(deleted);
            return true;
        }
    }
}
