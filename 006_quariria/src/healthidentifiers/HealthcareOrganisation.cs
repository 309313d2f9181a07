/*
 * Extends FinancialOrganisation with facility identifiers, an HPIO number, a phone and a postal
 * address made of building box, street number, street name and town. HealthcareOrganisations fills
 * these from its database query. The address parts feed AddressDescription, and the short code and
 * name form both text representations.
 */
using quariria.fin.orgs;
using quariria.setup;

namespace quariria.healthidentifiers {
    public class HealthcareOrganisation : FinancialOrganisation {
        #region attributes

        private string _facilityCode = "";
        private string _facilityId = "";
        private string _hpioNumber	 = "";

        // ---------------------------------------------------------------
        public string FacilityCode {
            get { return this._facilityCode; }
            set { if (value != this._facilityCode) this._facilityCode = value; }
        }

        // ---------------------------------------------------------------
        public string FacilityId {
            get { return this._facilityId; }
            set { if (value != this._facilityId) this._facilityId = value; }
        }

        // ---------------------------------------------------------------
        public string HPIONumber {
            get { return this._hpioNumber; }
            set { if (value != this._hpioNumber) this._hpioNumber = value; }
        }

        public string Phone { get; set; }

        private string _buildingBox	= null;
        private string _streetNumber = null;
        private string _streetName = null;
        /// <summary>
        /// Town supplies both the name and the postcode used at the end of AddressDescription.
        /// </summary>
        private Town _town = null;

        /// <summary>
        /// The address setters raise DoDataChanged.
        /// </summary>
        public string BuildingBox { get { return this._buildingBox; } set { if (value != this._buildingBox) { this._buildingBox = value; DoDataChanged(); } } }
        public string StreetNumber { get { return this._streetNumber; } set { if (value != this._streetNumber) { this._streetNumber = value; DoDataChanged(); } } }
        public string StreetName { get { return this._streetName; } set { if (value != this._streetName) { this._streetName = value; DoDataChanged(); } } }
        public Town Town { get { return this._town; } set { if (value != this._town) { this._town = value; DoDataChanged(); } } }

        /// <summary>
        /// Joins the non-empty parts as box, "/", number, street, then town and postcode. Each part
        /// is trimmed except the building box, and the whole result is trimmed at the end. Example:
        /// box "3", number " 12 ", street "S", town "T" with postcode "9" give "3/12 S T 9"; with
        /// only the town set, the result is "T 9".
        /// </summary>
        public string AddressDescription {
            get {
               string address = "";
               if (!string.IsNullOrEmpty(this._buildingBox)) {  address = address + this._buildingBox + "/"; }
               if (!string.IsNullOrEmpty(this._streetNumber)) { address = address + this._streetNumber.Trim() + " "; }
               if (!string.IsNullOrEmpty(this._streetName)) { address = address + this._streetName.Trim() + " "; }
               if (this._town != null) { address = address + this._town.Name.Trim() + " " + this._town.Postcode.Trim(); }
               return address.Trim();
            }
        }
        
        #endregion

        #region methods

        // ---------------------------------------------------------------
        public override string[] ToStringArray(int columnMode) {
            // Short code and name, in the order given by HealthcareOrganisations.ColumnNames.
            return new string[] { this._shortCode, this._name };
        }

        // ---------------------------------------------------------------
        public override string ToString() {
            // Comma-separated, unlike the colon used by the reference item types;
            // HealthcareOrganisations.Filter tests the start of this text against the filter text.
            return this._shortCode + ", " + this._name;
        }
        #endregion
    }
}
