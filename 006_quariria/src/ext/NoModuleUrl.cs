/*
 * Empty form pieces for modules without a form, so MakeUrl builds a URL from just the host stub
 * and the shared query pieces.
 */
namespace quariria.ext
{
    public class NoModuleUrl : IModuleSpecificUrl
    {
        public string FormName
        {
            get { return ""; }
        }

        public string FormDefinition
        {
            get { return ""; }
        }

        public string FormVersion
        {
            get { return ""; }
        }

        public string FormIdentifier
        {
            get { return ""; }
        }
    }
}
