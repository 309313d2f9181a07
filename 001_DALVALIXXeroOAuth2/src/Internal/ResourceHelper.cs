/*
 * Opens an embedded resource from the assembly that called GetResource, matching the name prefixed
 * with that assembly's simple name. It throws InvalidOperationException with the formatted
 * MissingResource message when there is no match.
 */
namespace DALVALIX.Xero.OAuth2.Internal
{
    using System.IO;
    using System.Linq;
    using System.Reflection;

    internal class ResourceHelper
    {
        public static Stream GetResource(string name)
        {
            var callingAssembly = Assembly.GetCallingAssembly();
            // Manifest names carry the assembly name as a prefix, e.g. name x.html in assembly A
            // is looked up as A.x.html, compared case-sensitively.
            var compareName = $"{callingAssembly.GetName().Name}.{name}";

            var resource = callingAssembly.GetManifestResourceNames()
                .FirstOrDefault(x => x.Equals(compareName, System.StringComparison.InvariantCulture));

            Stream stream = null;

            if (resource != null)
            {
                stream = callingAssembly.GetManifestResourceStream(resource);
            }

            if (stream == null)
            {
                throw new System.InvalidOperationException(StringResources.FormatString(nameof(Resources.MissingResource), name));
            }

            return stream;
        }
    }
}
