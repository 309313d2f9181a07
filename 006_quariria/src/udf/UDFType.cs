/*
 * Provides a fixed catalogue of user-defined form types, each with a code, a display name, a form
 * width and height, and three description texts, all written in code rather than read from a
 * database. UDFTypes.All creates and loads one shared list on first access and returns that same
 * instance afterwards. Load clears the list and re-adds every entry between DoBeginUpdate and
 * DoEndUpdate. Callers look types up by name through the inherited name lookup or by code through
 * FindByCode, and a UDFType's values are set only in its constructor.
 */
using System.Linq;

using quariria.model;

namespace quariria.udf
{
    public class UDFTypes : DataList
    {
        #region Privates

        /// <summary>
        /// The shared instance behind All, null until the first access.
        /// </summary>
        private static UDFTypes _all;

        #endregion

        #region Properties

        /// <summary>
        /// Static property for global reference
        /// </summary>
        public static UDFTypes All
        {
            get
            {
                // The list is created and loaded only once; later calls return the same object,
                // and nothing in this getter loads it again.
                if (_all == null)
                {
                    // Built with a null owner, since the catalogue belongs to no particular item.
                    _all = new UDFTypes(null);
                    _all.Load();
                }
                return _all;
            }
        }

        #endregion

        #region Constructor

        public UDFTypes(DataItem owner) : base(owner) 
        {
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// With an empty body, a Refresh call leaves the loaded entries as they are; only Load
        /// rebuilds them.
        /// </summary>
        public override void Refresh()
        {
            // undo taking refresh from base class
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clearing first means a second call rebuilds the same twelve entries instead of appending
        /// duplicates. DoBeginUpdate and DoEndUpdate bracket every addition in between.
        /// </summary>
        public void Load()
        {
            DoBeginUpdate();
            Clear();

            // Arguments run code, display name, width, height, short description, detailed text
            // and extended text. The code is the key FindByCode matches against.
            Add(new UDFType("MD", "Medical Desktop", 1010, 588, "A User Defined Form for the Medical Desktop (F11) screen.",
                "Creates a User Defined Form for the Medical Desktop and is available to any Security Group. You may give it any name you wish, for example, Ophthalmology or Orthopaedics. (Refer to Security Groups in F1 Help for more information on this great new feature in VIP.net.)",
                "An overview from the vitals of the patient’s medical condition. If you were in Diabetics you may put HbA1c. In Ophthalmology it might be IOP. In General Practice Blood Pressure or any combination of the above. Note: The major difference between these RSB and LSB UDFs and the others discussed is that they are attached to the Medical Record and as such are time and date stamped. Calculations can be made and or numeric values graphed over time."));

            Add(new UDFType("MDP", "Medical Desktop Page", 1010, 564, "A User Defined Form linked to the Medical Desktop (F11) screen.",
                "Creates multiple User Defined Forms which are available in the Medical Desktop and available to any Security Group. You may give them any names you wish, for example, in Ophthalmology, Optics or Anterior Segment. (Refer to Security Groups in F1 Help for more information on this great new feature in VIP.net.)",
                "In Orthopaedics, ROM, Pain Scale. In Ophthalmology, Visual Acuities. In diabetics you may put in information relating to weight and compliance. Forms can be further defined as Medical, Pre, Op and Post Op so notes can be audited. While the Medical Desktop LSB provides an overview of the patient’s vital information the Medical Desktop RSB provides more information at more depth. Note: The major difference between these RSB and LSB UDFs and the others discussed is that they are attached to the Medical Record and provide for sequential note taking. Each record is time and date stamped. Calculations can be made and or numeric values graphed over time."));

            // An empty string, not null, marks a missing extended text, in line with the ""
            // defaults of the UDFType fields.
            Add(new UDFType("PD", "Patient Details", 635, 404, "A User Defined Form for the Patient Details (F3) screen.",
                "Creates a User Defined Form available at the bottom of the Patient Details (F3) page. This page is used to reference vital billing information; for Australia, Medicare and DVA numbers and for NZ, NHI and CSC numbers. As the name is vital for the functioning of invoices and referrals it must not be renamed. In Australia, AUSnumbers and in NZ, NZnumbers are the reserved names.",
                ""));

            Add(new UDFType("PDP", "Patient Details Page", 1010, 564, "A User Defined Form linked to the Patient Details (F3) screen.",
                "You may like to include brief instructions to staff on what data must be kept. You can insert any other Pre-defined field that you may wish to have presented on the main page, for example allergies but if you delete any field required by any invoice or claim the invoice or claim will fail. As in all UDF types other than Medical Desktop RSB and Medical Desktop LSB information is only stored once. Like a phone number, or an address, any new information replaces any old information.",
                ""));

            Add(new UDFType("PDM", "Patient Details More",  364, 534, "A User Defined Form for the Patient Details (F3) screen.",
                "Creates additional User Defined Forms available as additional Tabs to the right of the Patients Demographics (F3) screen and available to any Security Group. You may give any names you wish, for example, More or Financial or Marketing. (Refer to Security Groups in F1 Help for more information on this great new feature in VIP.net.)",
                "Additional information for which there was not enough space on Patient Details. Perhaps there could be marketing information, why have you come to this practice. For Day Surgery, what insurance cover do you have. While, in most cases the UDF type Patient Details Main is available to all staff these additional More pages can, if desired, be limited to certain groups. As in all UDF types other than Medical Desktop RSB and Medical Desktop LSB information is only stored once. Like a phone number, or an address, any new information replaces any old information."));

            Add(new UDFType("PO", "Organisation Details", 312, 328, "A User Defined Form for the Organisation Details (F3) screen.",
                "Creates a User Defined Form available at the bottom of the Organisation Details (F3) page.",
                ""));

            Add(new UDFType("CD", "Practice Details", 1010, 564, "A User Defined Form for the Practice.",
                "Creates a User Defined Form available under Tool Bar, Help, Practice Information, Your Practice which is available to the entire practice. You may give it any name you wish, for example, Your Practice.",
                "Links to accreditation documentation, technical and medical Journals or staff employment conditions. Important practice contact phone numbers like hardware support. After hours emergency numbers or perhaps even a hyperlink for airline bookings or the morning newspaper. As in all UDF types other than Medical Desktop RSB and Medical Desktop LSB information is only stored once. Like a phone number, or an address, any new information replaces any old information."));

            // The remaining types pass empty detail texts, and the CL entry passes an empty short
            // description as well.
            Add(new UDFType("CDP", "Practice Details Page", 1010, 564, "A User Defined Form linked to the Practice Details UDF.", "", ""));
            Add(new UDFType("VD", "Provider Details", 1010, 588, "A User Defined Form linked to an individual provider/location combination.", "Creates a single User Defined Form available in the Providers - This Clinic and Providers - Other forms.", "Storing custom data specific to that provider/location."));
            Add(new UDFType("KM", "Kiosk Main", 1024, 768, "A User Defined Form for kiosks.", "", ""));
            Add(new UDFType("KP", "Kiosk Page", 1024, 768, "A User Defined Form for additional kiosk pages.", "", ""));
            Add(new UDFType("CL", "Claims Page", 1000, 422, "", "", ""));

            // Closes the update opened by DoBeginUpdate at the start of Load.
            DoEndUpdate();
        }

        /// <summary>
        /// Find reference to UDFType by name
        /// </summary>
        /// <param name="name">name of type to locate</param>
        /// <returns>UDFType or null if not found</returns>
        public UDFType FindByName(string name)
        {
            // Delegates to the generic name lookup inherited from DataList, typed to UDFType.
            return FindByName<UDFType>(name);
        }

        /// <summary>
        /// Find reference to UDFType by code
        /// </summary>
        public UDFType FindByCode(string code)
        {
            // An exact, case-sensitive match on Code that returns the first match or null, so "md"
            // finds nothing while "MD" finds the Medical Desktop entry.
            return _list.OfType<UDFType>().FirstOrDefault(t => t.Code == code);
        }

        #endregion
    }

    public class UDFType : DataItem
    {
        #region Fields

        /// <summary>
        /// Written only by the constructor; no property has a setter.
        /// </summary>
        private string _code;
        private int _width = 0;
        private int _height = 0;
        private string _description;
        /// <summary>
        /// The "" defaults are always overwritten by the constructor with whatever is passed,
        /// including null.
        /// </summary>
        private string _description2 = "";
        private string _description3 = "";

        #endregion

        #region Properties

        /// <summary>
        /// Read-only: a type's code, size and texts cannot change once it is built.
        /// </summary>
        public string Code { get { return _code; } }

        public int Width { get { return _width; } }

        public int Height { get { return _height; } }

        public string Description { get { return _description; } }

        public string Description2 { get { return _description2; } }

        public string Description3 { get { return _description3; } }

        #endregion

        /// <param name="description">short displayed next to the tree check box</param>
        /// <param name="description2">detailed, shown in details field when selected (main only)</param>
        /// <param name="description3">extended details, shown in lower detail field when scrolled (main only)</param>
        public UDFType(string code, string name, int width, int height, string description, string description2, string description3)
        {
            // set constants from params
            _code = code;
            // _name is inherited from DataItem and receives the display name, such as "Patient
            // Details".
            _name = name;
            // Width and height are stored as given, for example 635 by 404 for the PD type.
            _width = width;
            _height = height;
            _description = description;
            _description2 = description2;
            _description3 = description3;
        }

    }
}
