/*
 * Holds one user's account details, security group, linked provider and medical-provider flag. The
 * setters assign only when the value changes and raise no change events, unlike Kiosk's. The
 * derived name properties combine surname and first names for display, for the Name filter and for
 * the two list columns.
 */
using quariria.model;

namespace quariria.setup
{
    public class User : DataItem
    {
        public string Initials
        {
            get { return _initials; }
            set { if (value != _initials) _initials = value; }
        }

        public string Password
        {
            get { return _password; }
            set { if (value != _password) _password = value; }
        }

        public string Firstnames
        {
            get { return _firstnames; }
            set { if (value != _firstnames) _firstnames = value; }
        }

        public string Surname
        {
            get { return _surname; }
            set { if (value != _surname) _surname = value; }
        }

        public string Email
        {
            get { return _email; }
            set { if (value != _email) _email = value; }
        }

        /// <summary>
        /// Settable only from within this assembly, as Users.Load does from the actlocked column.
        /// </summary>
        public bool AccountLocked { get; internal set; }

        public SecGroup SecGroup
        {
            get { return _secgroup; }
            set
            {
                if (value != _secgroup) _secgroup = value;
            }
        }

        public byte Preset
        {
            get
            {
                return _preset;
            }
            set
            {
                if (value != _preset) _preset = value;
            }
        }

        public Provider Provider
        {
            get { return _provider; }
            set
            {
                if (value != _provider)
                {
                    _provider = value;
                }
            }
        }

        public bool IsMedicalProvider
        {
            get { return _isMedicalProvider; }
            set
            {
                if (value != _isMedicalProvider)
                {
                    _isMedicalProvider = value;
                }
            }
        }

        public string HPIINumber
        {
            get
            {
                return _hpiiNumber;
            }
            set
            {
                if (value != _hpiiNumber) _hpiiNumber = value;
            }
        }

        public string UserName
        {
            get
            {
                // For surname S and first names F this gives "S F"; the Name filters in Users and
                // MedicalProviders match their regex against this text.
                return _surname + " " + _firstnames;
            }
        }

        public string UserNameWithComma
        {
            get
            {
                // The comma is left out when first names are empty, so surname S alone gives "S".
                // A null first names value would throw at Length, which is why the field starts as
                // "" and Users.Load substitutes "" for nulls.
                return _surname + (_firstnames.Length > 0 ? ", " + _firstnames : "");
            }
        }

        public override string[] ToStringArray(int columnMode)
        {
            // Order matches the Name and Initials columns declared by Users and MedicalProviders.
            return new string[] { UserName, _initials };
        }
        public override string ToString()
        {
            return UserName;
        }

        private string _initials = "";
        private string _password = "";
        private string _firstnames = "";
        private string _surname = "";
        private string _email = "";
        private SecGroup _secgroup = null;
        private byte _preset = 0;
        private Provider _provider = null;
        private bool _isMedicalProvider = false;
        private string _hpiiNumber = "";
    }
}
