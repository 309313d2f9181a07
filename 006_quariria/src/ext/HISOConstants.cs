/*
 * Holds the string names and XML namespace shared by the HISO form code, together with the list of
 * modules a form URL can be built for.
 */
using System.Xml.Linq;

namespace quariria.ext
{
    public static class HISOConstants
    {
        /// <summary>
        /// The ToString of these values is sent to the HISO mode and parts procedures, so renaming
        /// a member changes what the database receives.
        /// </summary>
        public enum HisoModules
        {
            CLAIM,
            CareSelect,
            Unknown
        }

        public const string ConceptId = "conceptID";
        public const string ConceptName = "conceptName";
        public const string NoOfRows = "numRows";
        public const string MinDateTime = "minDateTime";
        public const string MaxDateTime = "maxDateTime";
        public const string GroupOrder = "order";
        public const string SearchString = "searchString";
        public const string ListItemId = "listItemID";
        public const string ListItemName = "listItemName";
        public const string GroupOrderDirectionDesc = "datedescend";
        public const string ReferenceId = "referenceID";
        public const string QualifierId = "qualifierID";
        public const string Name = "name";
        public const string Refresh = "refresh";
        public const string FieldEntity = "field";
        public const string GroupEntity = "group";
        public static XNamespace FormNameSpace = "urn:net.healthlink.genericform.model";
    }
}
