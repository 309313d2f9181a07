// Stand-in for CefSharp.WinForms.ChromiumWebBrowser. It draws nothing: once its handle exists it loads
// its address by following the HTTP redirects itself, with the global cookie store, and raises
// AddressChanged for each address it goes to, and LoadError when an address can't be fetched.
namespace CefSharp.WinForms
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using CefSharp;

    public class ChromiumWebBrowser : Control
    {
        private const int MaxRedirects = 20;
        private bool _started;

        public ChromiumWebBrowser(string address)
        {
            Address = address;
        }

        public event EventHandler<AddressChangedEventArgs> AddressChanged;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        public string Address { get; private set; }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!_started)
            {
                _started = true;
                Task.Run(() => Load(Address));
            }
        }

        private async Task Load(string address)
        {
            var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = Cef.GetGlobalCookieManager().Cookies };
            using (var client = new HttpClient(handler))
            {
                for (var i = 0; i <= MaxRedirects && !IsDisposed; i++)
                {
                    Address = address;
                    AddressChanged?.Invoke(this, new AddressChangedEventArgs(address));
                    HttpResponseMessage response;
                    try
                    {
                        response = await client.GetAsync(address).ConfigureAwait(false);
                    }
                    catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                    {
                        LoadError?.Invoke(this, new LoadErrorEventArgs(address, ex.GetBaseException().Message));
                        return;
                    }

                    using (response)
                    {
                        var location = response.Headers.Location;
                        // Stops at the first answer that is not a redirect. Unlike Chromium, it
                        // renders nothing and follows no meta refresh or script navigation.
                        if ((int)response.StatusCode / 100 != 3 || location == null)
                        {
                            return;
                        }

                        address = new Uri(new Uri(address), location).AbsoluteUri;
                    }
                }
            }
        }
    }
}
