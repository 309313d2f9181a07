namespace eDischarge
{
    using GP2GP;
    using GP2GP.Utility;
    using System.Xml.Linq;

    /// <summary>
    /// Warfarin Management
    /// </summary>
    public sealed class WarfarinManagement : Level2Section
    {
        internal const string SEC_CODE = "44610-0";
        internal const string SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.5";
        internal const string SEC_TITLE = "Warfarin Management";

        /// <summary>
        /// Default constructor for this Level2 section item.
        /// </summary>

        public WarfarinManagement()
        {
            // The section title, LOINC code and template are fixed here, so every instance
            // identifies itself the same way.
            SetUpL2();
        }

        /// <summary>
        /// Constructor that takes an existing XML element and parses it into a WarfarinManagement object.
        /// </summary>
        /// <param name="xSection">The existing XML object.</param>
        public WarfarinManagement(XElement xSection)
        {
            this.SetUpL2();
            // Defaults come before parsing, so values found in the XML can overwrite them.
            this.Parse(xSection);
        }

        private void SetUpL2()
        {
            title = SEC_TITLE;
            sectionCode = new Code
            {
                code = SEC_CODE,
                displayName = SEC_TITLE,
                codeSystem = "2.16.840.1.113883.6.1",
                codeSystemName = "LOINC STATIC"
            };
            // Appends the template. Calling set-up again would add a duplicate.
            this.templates.Add(new Template { oid = SEC_TEMPLATE });
        }

    }
}
