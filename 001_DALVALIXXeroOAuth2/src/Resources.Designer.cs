namespace DALVALIX.Xero.OAuth2
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The strings of Resources.resx. Messages with no property here are read by name through
    /// <see cref="ResourceManager"/>.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager =>
            _resourceManager ??= new ResourceManager("DALVALIX.Xero.OAuth2.Resources", typeof(Resources).Assembly);

        internal static string MissingResource => ResourceManager.GetString(nameof(MissingResource), CultureInfo.CurrentCulture);

        internal static string NullParameter => ResourceManager.GetString(nameof(NullParameter), CultureInfo.CurrentCulture);

        internal static string GetTokenBeforeRefresh => ResourceManager.GetString(nameof(GetTokenBeforeRefresh), CultureInfo.CurrentCulture);

        internal static string InvalidState => ResourceManager.GetString(nameof(InvalidState), CultureInfo.CurrentCulture);

        internal static string NoCodeReturned => ResourceManager.GetString(nameof(NoCodeReturned), CultureInfo.CurrentCulture);
    }
}
