/*
 * Holds one provider specialisation: its code, the specialty it belongs to and a provider type,
 * alongside the name and status inherited from DataItem. HIProviderSpecialisationList fills all
 * three and takes the provider type from the specialty. The two filtered specialisation lists then
 * select items by comparing the Id of these references.
 */
using quariria.model;
using quariria.setup;

namespace quariria.healthidentifiers {  
    public class HIProviderSpecialisation : DataItem {

        #region attributes
        

        private string _providerSpecialisationCode = "";
        /// <summary>
        /// Left null when the specialty key read from the database found no specialty.
        /// </summary>
        private HIProviderSpecialty _hiProviderSpecialty = null;
        /// <summary>
        /// Set from the specialty's provider type when loading, not from a column of its own.
        /// </summary>
        private HIProviderType _hiProviderType = null;

        // ---------------------------------------------------------------
        public string ProviderSpecialisationCode {
            get { return this._providerSpecialisationCode; }
            set { if (value != this._providerSpecialisationCode) this._providerSpecialisationCode = value; }
        }
        
        // ---------------------------------------------------------------
        public HIProviderSpecialty HIProviderSpecialty {
            get { return this._hiProviderSpecialty; }
            set { if (value != this._hiProviderSpecialty) this._hiProviderSpecialty = value; }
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
            // Example: code "P2" and name "Surgery" give "P2: Surgery", the same order as
            // ToStringArray.
            return this._providerSpecialisationCode + ": " + this._name;
        }

        // ---------------------------------------------------------------
        public override string[] ToStringArray(int columnMode) {
            return new string[] { this._providerSpecialisationCode, this._name};
        }
        #endregion
    }
}
