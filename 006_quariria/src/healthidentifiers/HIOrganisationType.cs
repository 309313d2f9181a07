/*
 * Holds one organisation type read by HIOrganisationTypes: the code kept here, plus the name and
 * status inherited from DataItem, with text forms that put the code before the name.
 */
using quariria.model;
using quariria.setup;

namespace quariria.healthidentifiers {
    public class HIOrganisationType : DataItem {

        #region attributes
        private string _orgTypeCode = "";

        // ---------------------------------------------------------------
        public string OrgTypeCode {
            get { return this._orgTypeCode; }
            // The setter assigns only on change and raises no notification, unlike the address
            // setters of HealthcareOrganisation.
            set { if (value != this._orgTypeCode) this._orgTypeCode = value; }
        }
        #endregion

        #region methods
        // ---------------------------------------------------------------
        public override string ToString() {
            // Example: code "X1" and name "Clinic" give "X1: Clinic".
            return this._orgTypeCode + ": " + this._name;
        }

        // ---------------------------------------------------------------
        public override string[] ToStringArray(int columnMode) {
            return new string[] { this._orgTypeCode, this._name};
        }
        #endregion
    }
}
