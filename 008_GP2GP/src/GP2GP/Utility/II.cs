using System;
using System.Xml.Linq;

namespace GP2GP.Utility
{
	/// <summary>
	/// An instance identifier (II) element made of a root and an extension
	/// </summary>
	public class II : Base
	{
		/// <summary>
		/// Creates an II element with a nullFlavor equal to 'NI'
		/// </summary>
		public II()
		{
			// Starts with nullFlavor 'NI' so an unfilled id still renders as a valid null element
			// rather than an empty root.
			setUp();
		}
		/// <summary>
		/// Creates an II element with an empty root, an empty extension and a nullFlavor = 'NI'
		/// </summary>
		public void setUp()
		{
			// Setting root and extension clears nullFlavor as a side effect, so nullFlavor must be
			// assigned after them or it would be wiped.
			root = string.Empty;
			extension = string.Empty;
			nullFlavor = string.Empty;
			nullFlavor = "NI";
		}

		private string _root = String.Empty;
		private string _extension = String.Empty;

		/// <summary>
		/// Getter and setter for root
		/// </summary>
		public string root
		{
			get { return _root; }
			set
			{
				_root = value;
				// Any assignment, even an empty string, marks the id as carrying a value by
				// clearing nullFlavor.
				nullFlavor = String.Empty;
			}
		}

        /// <summary>
        /// Convenient method
        /// </summary>
        public string getKey
        {
            get
            {
                // Plain concatenation with no separator, so root "12" with extension "3" gives the
                // same key as root "1" with extension "23".
                return root+extension;
            }
        }

		/// <summary>
		/// Getter and setter for extension
		/// </summary>
		public string extension
		{
			get { return _extension; }
			set
			{
				_extension = value;
				// Like root, any assignment clears nullFlavor, including assigning null or empty.
				nullFlavor = String.Empty;
			}
		}

		private string _nullFlavor;
		/// <summary>
		/// The nullFlavor of the element
		/// </summary>
		public string nullFlavor
		{
            get { return _nullFlavor; }
            set { _nullFlavor = value; }
		}

		/// <summary>
		/// Construct an II element from a root and extension value
		/// </summary>
		/// <param name="iroot">The root value</param>
		/// <param name="iextension">The extension (may be null) value</param>
		public II(string iroot, string iextension)
		{
			// No nullFlavor is set here; assigning root and extension leaves it empty, so an empty
			// pair later renders as nullFlavor 'NA'.
			root = iroot;
			extension = iextension;
		}
		/// <summary>
		/// Construct an II element from a root value (no extension)
		/// </summary>
		/// <param name="iroot">The root value</param>
		public II(string iroot)
		{
			root = iroot;
			extension = String.Empty;
		}
		/// <summary>
		/// Construct an II element from an Xml element
		/// </summary>
		/// <param name="ii">The XElement with the II in it - can be null</param>
		public II(XElement ii)
		{
			// set nullFlavor to empty and set root and extension to empty-strings
			root = String.Empty;
			// Both setters clear nullFlavor, so a null element yields an id with no nullFlavor
			// that renders as 'NA'.
			extension = String.Empty;
			if (ii != null)
			{
				// set the nullFlavor attribute of the element from the xml element (whether it has a value or not)
				nullFlavor = ii.Attribute("nullFlavor").safeValue();
				// Root and extension are read only when no nullFlavor is present; a flavoured
				// element keeps both empty.
				if (String.IsNullOrEmpty(nullFlavor))
				{
					// the nullFlavor is empty so look for the values that should be in the Xml element
					extension = ii.Attribute("extension").safeValue();
					// Root is assigned last; its setter clears nullFlavor, which is already empty
					// on this path.
					root = ii.Attribute("root").safeValue();
				}
            }
		}
        /// <summary>
        /// Renders as an II XML element
        /// </summary>
        /// <returns></returns>
        public XElement Render()
        {
            // An explicit nullFlavor wins over any root or extension; with neither value the
            // output falls back to nullFlavor 'NA'.
            if (!string.IsNullOrEmpty(nullFlavor))
                return new XElement(ns + "id", new XAttribute("nullFlavor", nullFlavor));
            else if (string.IsNullOrEmpty(root) && string.IsNullOrEmpty(extension))
                return new XElement(ns + "id", new XAttribute("nullFlavor", "NA"));

            // Reached with an empty root when only the extension is set, which writes root="".
            var x = new XElement(ns + "id", new XAttribute("root", root));
            if (!string.IsNullOrEmpty(extension))
                x.Add(new XAttribute("extension", extension));
            return x;
        }

	}
}
