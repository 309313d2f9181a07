namespace DALVALIX.Xero.OAuth2.Internal.Controls
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using CefSharp;
    using CefSharp.WinForms;

    /// <summary>
    /// Shows the sign-in page in the embedded browser and hands each address that starts with the
    /// redirect URI to the auth flow handler. Closing the form before that cancels the sign-in.
    /// </summary>
    internal class LoginForm : Form
    {
        private readonly TokenHelperOptions _options;
        private readonly AuthFlowHandler<XeroToken> _handler;
        private CancellationToken _cancellationToken;
        private CancellationTokenRegistration _cancelRegistration;
        private volatile bool _redirected;

        public LoginForm(TokenHelperOptions options, AuthFlowHandler<XeroToken> handler)
        {
            _options = options;
            _handler = handler;
            Text = "Xero";
            Width = 800;
            Height = 700;
            StartPosition = FormStartPosition.CenterScreen;
        }

        public async Task Display(string url, CancellationToken cancellationToken)
        {
            CefHelper.InitialiseCef(_options);
            _cancellationToken = cancellationToken;

            var browser = new ChromiumWebBrowser(url) { Dock = DockStyle.Fill };
            browser.AddressChanged += OnAddressChanged;
            browser.LoadError += OnLoadError;
            Controls.Add(browser);

            await this.ShowDialogAsync().ConfigureAwait(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _cancelRegistration = _cancellationToken.Register(CloseFromAnyThread);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _cancelRegistration.Dispose();
            // Has no effect when the redirect has already given the handler its result.
            _handler.Cancel();
            base.OnFormClosed(e);
        }

        private async void OnAddressChanged(object sender, AddressChangedEventArgs e)
        {
            if (!e.Address.StartsWith(_options.RedirectUri!.OriginalString, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            DALVALIXDebug.WriteLine("Login", "Redirect");
            _redirected = true;
            // The form stays open until the exchange is done, so closing it can't cancel a sign-in
            // that has succeeded.
            await _handler.Handle(new Uri(e.Address), _cancellationToken).ConfigureAwait(false);
            CloseFromAnyThread();
        }

        private void OnLoadError(object sender, LoadErrorEventArgs e)
        {
            // After the redirect the browser may fail to load the redirect address itself; that is
            // no error of the sign-in.
            if (_redirected)
            {
                return;
            }

            DALVALIXDebug.WriteLine("Login", $"Load error: {e.FailedUrl} {e.ErrorText}");
            _handler.Error(new InvalidOperationException(e.ErrorText));
            CloseFromAnyThread();
        }

        private void CloseFromAnyThread()
        {
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke((Action)Close);
            }
        }
    }
}
