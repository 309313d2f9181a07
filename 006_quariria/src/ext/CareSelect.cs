/*
 * Supplies the directory path, definition id and version query pieces that HisoUrlMaker joins into
 * the URL for a CareSelect form. The identifier is empty.
 */
namespace quariria.ext
{
    public class CareSelect : IModuleSpecificUrl
    {
        public string FormName
        {
            get { return "/hisoformsdirectory"; }
        }


        public string FormDefinition
        {
            get { return "hiso_formDefinitionId=hisoformsdirectory"; }
        }

        public string FormVersion
        {
            get { return "&hiso_formDefinitionVersion=1.7"; }
        }

        public string FormIdentifier
        {
            get { return ""; }
        }
    }
}
