namespace GP2GP
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    using GP2GP.Utility;

    /// <summary>
    /// A class to handle the individual drug components of a mixture.
    /// </summary>
    /// <remarks>This type of entry is called substanceAdministration there is no GP2GP
    /// reference for this type of entry.</remarks>
    public class DrugComponent : Base
    {
        private Code _code = new Code();

        /// <summary>
        /// Default constructor for DrugComponent object.
        /// </summary>
        public DrugComponent() {
        }

        /// <summary>
        /// Constructor that parses a substanceAdministration object to create a DrugComponent object.
        /// </summary>
        /// <param name="dc">The substanceAdministration object.</param>
        public DrugComponent(XElement dc) {
            // Each code found overwrites the text, so the last code descendant decides the
            // displayed name.
            IEnumerable<XElement> a = dc.Descendants(ns + "code");
            foreach (XElement el in a) {
                Code c = new Code(el);
                text = c.originalText;
            }
        }

        /// <summary>
        /// Gets or sets the text displayed for the component drug. This will typically be the name of the
        /// medication.
        /// </summary>
        /// <value>A string holding the text to display.</value>
        public string text {
            get {
                return _code.originalText;
            }
            // Text and display both read the same original text, so the component's name and its
            // rendered code never disagree.
            set {
                _code.originalText = value;
            }
        }

        /// <summary>
        /// Gets the text displayed for this component drug. For instance: Bennadryl, Neo 246 etc.
        /// </summary>
        /// <value>A string holding the text to display.</value>
        public string display {
            get {
                return _code.originalText;
            }
        }

        /// <summary>
        /// Intended for internal use. Renders a drug component into an xml element.
        /// </summary>
        /// <returns>An XElement representing the drug component.</returns>
        public XElement render {
            get {
                // The component is written with only its code, carrying original text. The reader
                // keeps only that text.
                return new XElement(ns + "substanceAdministration", new XAttribute("classCode", "SBADM"), new XAttribute("moodCode", "EVN"), new XElement(ns + "consumable", new XElement(ns + "manufacturedProduct", new XElement(ns + "manufacturedLabeledDrug", _code.Render("")))));
            }
        }
    }
}
