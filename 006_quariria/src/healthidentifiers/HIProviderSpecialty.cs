/*
 * Holds one provider specialty: its code and the provider type it belongs to, alongside the
 * inherited name and status. HIProviderSpecialtyList sets both fields when loading, and
 * HIProviderSpecialisationList copies the provider type from here onto each specialisation.
 */
using quariria.model;
using quariria.setup;

namespace quariria.healthidentifiers {  
    public class HIProviderSpecialty : DataItem {

        #region attributes
        

        private string _providerSpecialtyCode = "";
        /// <summary>
        /// Null when the type key was not resolved, so the specialty is left out of any
        /// type-filtered specialty list and passes no type to its specialisations.
        /// </summary>
        private HIProviderType _hiProviderType = null;

        // ---------------------------------------------------------------
        public string ProviderSpecialtyCode {
            get { return this._providerSpecialtyCode; }
            set { if (value != this._providerSpecialtyCode) this._providerSpecialtyCode = value; }
        }
        
        // ---------------------------------------------------------------
        public HIProviderType HIProviderType {
            get { return this._hiProviderType; }
            set { if (value != this._hiProviderType) this._hiProviderType = value; }
        }
        #endregion

        #region methods
        // ---------------------------------------------------------------
        public override string ToString() {
            // Example: code "S1" and name "General" give "S1: General".
            return this._providerSpecialtyCode + ": " + this._name;
        }

        // ---------------------------------------------------------------
        public override string[] ToStringArray(int columnMode) {
            return new string[] { this._providerSpecialtyCode, this._name};
        }
        #endregion
    }
}
