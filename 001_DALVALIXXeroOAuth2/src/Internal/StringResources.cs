/*
 * Fetches a resource string for the current culture, logs its name, and fills in any arguments; a
 * missing string becomes empty.
 */
namespace DALVALIX.Xero.OAuth2.Internal
{
    using System.Globalization;

    internal static class StringResources
    {
        public static string FormatString(string name, params object[] args)
        {
            DALVALIXDebug.WriteLine("Resources", "Message=" + name);
            string message = Resources.ResourceManager.GetString(name, CultureInfo.CurrentCulture) ?? string.Empty;

            // Without arguments the text is returned unformatted, so braces in it need no
            // escaping.
            if (args == null || args.Length == 0)
            {
                return message;
            }

            return string.Format(CultureInfo.CurrentCulture, message, args);
        }
    }
}
