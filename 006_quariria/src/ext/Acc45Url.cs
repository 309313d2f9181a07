/*
 * Supplies the form path, definition id and version query pieces that HisoUrlMaker joins into the
 * URL for a CLAIM form. The identifier is empty.
 */
namespace quariria.ext
{
    public class Acc45Url : IModuleSpecificUrl
    {
        public string FormName
        {
            get { return "/acc45form/PrepopulateForm.action"; }
        }

        public string FormDefinition
        {
            get { return "hiso_formDefinitionId=acc45"; }
        }

        public string FormVersion
        {
            get { return "&hiso_formDefinitionVersion=1.0"; }
        }

        public string FormIdentifier
        {
            get { return ""; }
        }
    }
}
