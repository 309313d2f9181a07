/*
 * Holds one provider record as private fields behind properties, builds the display strings used
 * by provider lists, and writes the record to dbo.u_provider and its side tables. Linked
 * providers, such as the dose, pathology, radiology and HIC payee providers, are each kept as an
 * id plus an object that is looked up in the owning Providers list when first needed. SaveProvider
 * inserts the row when there is no id yet and reads the new id back. Every later write in it,
 * including provider numbers, provider role, allowed users and lead references, keys on that id.
 * The current country property decides which provider numbers are saved and which number appears
 * in list columns.
 */
using quariria.fin.orgs;
using quariria.healthidentifiers;
using quariria.viewinterfaces;
using lanvevel;
using System;
using System.Collections.Generic;
using System.Data;

namespace quariria.setup
{
    /// <summary>
    /// The id, status, name, primary flag, list row flags (_single, _header, _expanded), DataList
    /// and DoDataChanged used throughout come from the inherited model.DataItem. The empty
    /// constructor leaves every field at its initialiser, so text fields start as "" and linked
    /// objects as null.
    /// </summary>
    public class Provider : model.DataItem
    {
        /// <summary>
        /// Initialises an empty provider
        /// </summary>
        public Provider() { }

        private Title _title = null;
        /// <summary>
        /// Text fields start as "" rather than null, so the description builders and BusinessPhone
        /// can read them before any setter runs. A caller that later assigns null can still make
        /// Replace or Trim throw, for example in BusinessPhone.
        /// </summary>
        private string _firstNames = "";
        private string _surname = "";
        private string _knownName = "";
        private bool _internal = false;
        private ProviderType _providerType = null;
        private string _location = "";
        /// <summary>
        /// Only a value above zero counts as a hospital in LocationDescription. Both null and 0
        /// fall through to the practice and then the free-text location.
        /// </summary>
        private int? _hospitalId = null;
        /// <summary>
        /// _backColor and _foreColor hold the raw value that SaveProvider writes. The BackColor and
        /// ForeColor getters substitute fixed values when the raw value is not negative, so the
        /// field and the property can differ.
        /// </summary>
        private int _backColor;
        private int _foreColor;
        private string _email = "";
        private string _rsdMailBox = "";
        /// <summary>
        /// A value of 0 is written to the database as null by both the insert and the update in
        /// SaveProvider.
        /// </summary>
        private int _messageTypeId = 0;
        private string _home = "";
        private string _homeSTD = "";
        private string _homeISD = "";
        private string _mobile = "";
        private string _mobileSTD = "";
        private string _mobileISD = "";
        private string _business = "";
        private string _businessSTD = "";
        private string _businessISD = "";
        private string _fax = "";
        private string _faxSTD = "";
        private string _faxISD = "";
        private string _other = "";
        private string _otherSTD = "";
        private string _otherISD = "";

        private string _clinicName = "";
        private Facility _practice = null;
        private string _buildingBox = "";
        private string _streetNumber = "";
        private string _streetName = "";
        private Town _town = null;
        private string _providerNZMC = "";
        private string _providerIRD = "";
        private string _providerACCPayee = "";
        private string _providerAgreement = "";
        private string _providerBankAccount = "";
        private string _providerHPINumber = "";
        private string _providerHPINumberStatus = "";
        private string _providerHPICertSerialNo = "";
        private string _providerSMSPayee = "";
        private string _providerACCContract = "";
        private string _providerLSPN = "";
        private string _providerEntityId = "";
        private string _providerPrescriber = "";
        private string _providerNumber = "";
        private string _providerMBRN = "";
        private string _providerSTDUnit = "";
        private bool _locum = false;
        private int? _hostProviderId = null;
        private string _credential = "";
        private string _tags = "";
        private string _fileNumberPrefix = "";
        private RevenueAccount _revenueAccount = null;
        private int? _invoiceTemplateId = null;
        /// <summary>
        /// This is the first link that ActualChargesProvider follows. A null value, or this
        /// provider's own id, ends the chain at once.
        /// </summary>
        private int? _chargesProviderId = null;
        private bool _allowUseCreditOnHold = false;
        private byte _regulars = 0;
        /// <summary>
        /// Each linked provider is held twice. The id is what SaveProvider writes, and the object
        /// is filled from the id on first use. The Provider-typed setters set both together, while
        /// the id setters only fill the object when it is still null.
        /// </summary>
        private int? _doseProviderId = null;
        private Provider _doseProvider = null;
        private bool _saveQuantityAndRepeats = false;
        private byte _formulary = 0;
        private byte _searchMode = 0;
        private PreferredCommunication _preferredCommunication;
        private string _accStartNo = "";
        private string _accLastNo = "";
        private string _accEndNo = "";
        private string _sex = "";
        private DateTime? _birthdate = null;
        private string _uniquePersonId = "";
        private bool _allowGenerics = false;
        private bool _addToReg = false;
        private short _preferredProcedures = 0;
        private short _preferredCoding = 0;
        private byte _pathologyOrdering = 0;
        private byte _radiologyOrdering = 0;
        private int? _otherPathologyProviderId = null;
        private Provider _otherPathologyProvider = null;
        private int? _otherRadiologyProviderId = null;
        private Provider _otherRadiologyProvider = null;
        private int? _hicPayeeProviderId = null;
        private Provider _hicPayeeProvider = null;
        private byte _hicType = 0;
        private string _hicEmail = "";
        private int? _hicLocationId = null;
        private byte _preset = 0;

        /// <summary>
        /// These three values are written to the noautoint, interact and intmonths columns. The
        /// update in SaveProvider passes them as strings.
        /// </summary>
        private byte _autoInteractions = (byte)0;
        private byte _interactions = (byte)0;
        private short _interactionMonths;

        private HIProviderType _hiProviderType = null;
        private HIProviderSpecialty _hiProviderSpecialty = null;
        private HIProviderSpecialisation _hiProviderSpecialisation = null;

        private AddressUnitType _addressUnitType = null;
        private string _addressUnitNumber = "";
        private AddressLevelType _addressLevelType = null;
        private string _addressLevelNumber = "";
        private string _merchantId = "";

        /// <summary>
        /// Both lists are created once and never replaced, and the properties hand out these same
        /// instances for callers to change in place. SaveProvider replaces this provider's
        /// u_provallowusers rows with their contents, typed MED for the first list and INV for the
        /// second.
        /// </summary>
        private List<int> _allowedMedicalUserIds = new List<int>();
        private List<int> _allowedInvestigationUserIds = new List<int>();
        private bool _pageowner = false;
        private int _resourceId = 0;
        private string _errorMessage = "";

        /// <summary>
        /// Created on the first read of MedicareHealthFunds, not in the constructor.
        /// </summary>
        private ProviderMedicareHealthFunds _medicareHealthFunds = null;

        private string _providerAHPRA = "";
        private bool _safeScript = false;

        private bool _useNDETestKey = false;

        /// <summary>
        /// A non-empty value makes IsSyncedFHIR true. The list columns in modes 6 and 7 test
        /// _fHIRLastUpdated instead, so the two signals can disagree.
        /// </summary>
        private string _fHIRDirectoryID;
        private DateTime? _fHIRLastUpdated = null;

        public Title Title { get => _title; set { if (value != _title) { _title = value; } } }

        /// <summary>
        /// Returns the provider's full <see cref="Title"/> name from the <see cref="Title"/> object else returns an empty string
        /// </summary>
        public string TitleName { get => _title == null ? "" : _title.Name; }
        public string Firstnames { get => _firstNames; set { if (value != _firstNames) { _firstNames = value; } } }
        public string Surname { get => _surname; set { if (value != _surname) { _surname = value; } } }
        public string KnownName { get => _knownName; set { if (value != _knownName) { _knownName = value; } } }
        public bool Internal { get => _internal; set { if (value != _internal) { _internal = value; } } }
        public ProviderType ProviderType { get => _providerType; set { if (value != _providerType) { _providerType = value; } } }
        /// <summary>
        /// Appears in LocationDescription only when there is neither a hospital id above zero nor a
        /// practice.
        /// </summary>
        public string Location { get => _location; set { if (value != _location) { _location = value; } } }
        public int? HospitalId { get => _hospitalId; set { if (value != _hospitalId) { _hospitalId = value; } } }

        /// <summary>
        /// Reads back -1 whenever the stored value is zero or positive, including the default 0 of
        /// a new provider. Only negative values pass through unchanged, and the setter stores
        /// whatever it is given.
        /// </summary>
        public int BackColor
        {
            get => _backColor >= 0 ? -1 : _backColor;
            set
            {
                if (value != _backColor)
                {
                    _backColor = value;
                }
            }
        }

        /// <summary>
        /// Same rule as BackColor with -16777216 as the substitute. A stored 0 reads as -16777216,
        /// while a stored -5 reads as -5.
        /// </summary>
        public int ForeColor
        {
            get => _foreColor >= 0 ? -16777216 : _foreColor;
            set
            {
                if (value != _foreColor)
                {
                    _foreColor = value;
                }
            }
        }
        public string Email { get => _email; set { if (value != _email) { _email = value; } } }
        public string RSDMailBox { get => _rsdMailBox; set { if (value != _rsdMailBox) { _rsdMailBox = value; } } }
        /// <summary>
        /// Auto-property with no backing field. SaveProvider writes it to the readchap column, and
        /// Copy carries it across.
        /// </summary>
        public string FhirEndpoint { get; set; }
        public int MessageTypeId { get => _messageTypeId; set { if (value != _messageTypeId) { _messageTypeId = value; } } }
        public string Home { get => _home; set { if (value != _home) { _home = value; } } }
        public string HomeSTD { get => _homeSTD; set { if (value != _homeSTD) { _homeSTD = value; } } }
        public string HomeISD { get => _homeISD; set { if (value != _homeISD) { _homeISD = value; } } }
        public string Mobile { get => _mobile; set { if (value != _mobile) { _mobile = value; } } }
        public string MobileSTD { get => _mobileSTD; set { if (value != _mobileSTD) { _mobileSTD = value; } } }
        public string MobileISD { get => _mobileISD; set { if (value != _mobileISD) { _mobileISD = value; } } }
        /// <summary>
        /// Built from the Home, HomeSTD and HomeISD fields. Spaces are removed from the number. The
        /// ISD code gets a leading + and a trailing space, the STD code gets a trailing space, and
        /// a space is inserted before the last four digits when more than four remain. ISD "1", STD
        /// "2" and number "123 4567" give "+1 2 123 4567". A number of four characters or fewer
        /// stays whole, and a null Home throws on Replace.
        /// </summary>
        public string BusinessPhone
        {
            get
            {
                var b = _home.Replace(" ", "");
                return (_homeISD == "" ? "" : "+" + _homeISD + " ")
                + (_homeSTD == "" ? "" : _homeSTD + " ")
                + (b.Length > 4 ? b.Insert(b.Length - 4, " ") : b);
            }
        }
        public string Business { get => _business; set { if (value != _business) { _business = value; } } }
        public string BusinessSTD { get => _businessSTD; set { if (value != _businessSTD) { _businessSTD = value; } } }
        public string BusinessISD { get => _businessISD; set { if (value != _businessISD) { _businessISD = value; } } }
        /// <summary>
        /// Same formatting as BusinessPhone, applied to the Business, BusinessSTD and BusinessISD
        /// fields. With both codes empty, "12345" becomes "1 2345".
        /// </summary>
        public string BusinessFax
        {
            get
            {
                var b = _business.Replace(" ", "");
                return (_businessISD == "" ? "" : "+" + _businessISD + " ")
                + (_businessSTD == "" ? "" : _businessSTD + " ")
                + (b.Length > 4 ? b.Insert(b.Length - 4, " ") : b);
            }
        }
        public string Fax { get => _fax; set { if (value != _fax) { _fax = value; } } }
        public string FaxSTD { get => _faxSTD; set { if (value != _faxSTD) { _faxSTD = value; } } }
        public string FaxISD { get => _faxISD; set { if (value != _faxISD) { _faxISD = value; } } }
        public string Other { get => _other; set { if (value != _other) { _other = value; } } }
        public string OtherSTD { get => _otherSTD; set { if (value != _otherSTD) { _otherSTD = value; } } }
        public string OtherISD { get => _otherISD; set { if (value != _otherISD) { _otherISD = value; } } }
        /// <summary>
        /// Only the clinic, practice, address lines, town and preferred communication raise
        /// DoDataChanged; the other setters change the field silently.
        /// </summary>
        public string ClinicName { get => _clinicName; set { if (value != _clinicName) { _clinicName = value; DoDataChanged(); } } }
        /// <summary>
        /// A set practice replaces ClinicName in AddressDescription. It also supplies the location
        /// tag when no hospital id is above zero.
        /// </summary>
        public Facility Practice { get => _practice; set { if (value != _practice) { _practice = value; DoDataChanged(); } } }
        public string BuildingBox { get => _buildingBox; set { if (value != _buildingBox) { _buildingBox = value; DoDataChanged(); } } }
        public string StreetNumber { get => _streetNumber; set { if (value != _streetNumber) { _streetNumber = value; DoDataChanged(); } } }
        public string StreetName { get => _streetName; set { if (value != _streetName) { _streetName = value; DoDataChanged(); } } }
        /// <summary>
        /// Its trimmed name ends AddressDescription, and its postcode fills a list column.
        /// SaveProvider calls Save on it every time the provider is saved.
        /// </summary>
        public Town Town { get => _town; set { if (value != _town) { _town = value; DoDataChanged(); } } }
        /// <summary>
        /// Saved under the NZMC type when the country is not AU, and shown in the number column of
        /// list rows in that case.
        /// </summary>
        public string ProviderNZMC { get => _providerNZMC; set { if (value != _providerNZMC) { _providerNZMC = value; } } }
        public string ProviderIRD { get => _providerIRD; set { if (value != _providerIRD) { _providerIRD = value; } } }
        public string ProviderACCPayee { get => _providerACCPayee; set { if (value != _providerACCPayee) { _providerACCPayee = value; } } }
        public string ProviderAgreement { get => _providerAgreement; set { if (value != _providerAgreement) { _providerAgreement = value; } } }
        public string ProviderBankAccount { get => _providerBankAccount; set { if (value != _providerBankAccount) { _providerBankAccount = value; } } }
        /// <summary>
        /// Saved under HPI Number in both country branches of SaveProvider, and also by
        /// UpdateProviderBasic.
        /// </summary>
        public string ProviderHPINumber { get => _providerHPINumber; set { if (value != _providerHPINumber) { _providerHPINumber = value; } } }
        public string ProviderHPINumberStatus { get => _providerHPINumberStatus; set { if (value != _providerHPINumberStatus) { _providerHPINumberStatus = value; } } }
        public string ProviderHPICertSerialNo { get => _providerHPICertSerialNo; set { if (value != _providerHPICertSerialNo) { _providerHPICertSerialNo = value; } } }
        public string ProviderSMSPayee { get => _providerSMSPayee; set { if (value != _providerSMSPayee) { _providerSMSPayee = value; } } }
        public string ProviderACCContract { get => _providerACCContract; set { if (value != _providerACCContract) { _providerACCContract = value; } } }
        public string ProviderLSPN { get => _providerLSPN; set { if (value != _providerLSPN) { _providerLSPN = value; } } }
        public string ProviderEntityId { get => _providerEntityId; set { if (value != _providerEntityId) { _providerEntityId = value; } } }
        public string ProviderPrescriber { get => _providerPrescriber; set { if (value != _providerPrescriber) { _providerPrescriber = value; } } }
        /// <summary>
        /// Shown in the number column of list rows when the country property is AU.
        /// </summary>
        public string ProviderNumber { get => _providerNumber; set { if (value != _providerNumber) { _providerNumber = value; } } }
        public string ProviderMBRN { get => _providerMBRN; set { if (value != _providerMBRN) { _providerMBRN = value; } } }
        public string ProviderSTDUnit { get => _providerSTDUnit; set { if (value != _providerSTDUnit) { _providerSTDUnit = value; } } }

        public string Credential { get => _credential; set { if (value != _credential) { _credential = value; } } }
        public bool Locum { get => _locum; set { if (value != _locum) { _locum = value; } } }
        public int? HostProviderId { get => _hostProviderId; set { if (value != _hostProviderId) { _hostProviderId = value; } } }
        public string Tags { get => _tags; set { if (value != _tags) { _tags = value; } } }
        public string FileNumberPrefix { get => _fileNumberPrefix; set { if (value != _fileNumberPrefix) { _fileNumberPrefix = value; } } }
        public RevenueAccount RevenueAccount { get => _revenueAccount; set { if (value != _revenueAccount) { _revenueAccount = value; } } }
        public int? InvoiceTemplateId { get => _invoiceTemplateId; set { if (value != _invoiceTemplateId) { _invoiceTemplateId = value; } } }
        /// <summary>
        /// Read by ActualChargesProvider. Copy carries the id across, not the resolved billing
        /// provider.
        /// </summary>
        public int? ChargesProviderId { get => _chargesProviderId; set { if (value != _chargesProviderId) { _chargesProviderId = value; } } }
        public bool AllowUseCreditOnHold { get => _allowUseCreditOnHold; set { if (value != _allowUseCreditOnHold) { _allowUseCreditOnHold = value; } } }
        public byte Regulars { get => _regulars; set { if (value != _regulars) { _regulars = value; } } }
        /// <summary>
        /// Always stores the id first. It then resolves the object through DataList cast to
        /// Providers, but only while no object is cached. For that lookup to work, the provider
        /// must already belong to a Providers list when a non-null id is set.
        /// </summary>
        internal int? DoseProviderId
        {
            get => _doseProviderId;
            set
            {
                _doseProviderId = value;
                if (_doseProvider == null && _doseProviderId != null)
                {
                    _doseProvider = ((Providers)DataList).FindById(_doseProviderId);
                }
            }
        }
        /// <summary>
        /// Reading resolves the object from the id on first use and keeps it for later reads.
        /// Assigning an object also sets the id from its Id, and assigning null clears both.
        /// </summary>
        public Provider DoseProvider
        {
            get
            {
                if (_doseProvider == null && _doseProviderId != null)
                {
                    _doseProvider = ((Providers)DataList).FindById(_doseProviderId);
                }

                return _doseProvider;
            }
            set
            {
                if (value != _doseProvider)
                {
                    _doseProvider = value;
                    _doseProviderId = _doseProvider?.Id;
                }
            }
        }
        public bool SaveQuantityAndRepeats { get => _saveQuantityAndRepeats; set { if (value != _saveQuantityAndRepeats) { _saveQuantityAndRepeats = value; } } }
        public byte Formulary { get => _formulary; set { if (value != _formulary) { _formulary = value; } } }
        public byte SearchMode { get => _searchMode; set { if (value != _searchMode) { _searchMode = value; } } }
        public PreferredCommunication PreferredCommunication { get => _preferredCommunication; set { if (value != _preferredCommunication) { _preferredCommunication = value; DoDataChanged(); } } }
        public string ACCStartNo { get => _accStartNo; set { if (value != _accStartNo) { _accStartNo = value; } } }
        public string ACCLastNo { get => _accLastNo; set { if (value != _accLastNo) { _accLastNo = value; } } }
        public string ACCEndNo { get => _accEndNo; set { if (value != _accEndNo) { _accEndNo = value; } } }

        /// <summary>
        /// Picks one source for a short location tag prefixed with "@". A hospital id above zero
        /// wins, then a practice, then the free-text Location.
        /// </summary>
        public string LocationDescription
        {
            get
            {
                // The hospital branch does not fall back. An id with no matching unit in Units.All
                // gives "", even when a practice or Location is set.
                if ((_hospitalId ?? 0) > 0)
                {
                    var unit = Units.All.FindById(_hospitalId);
                    return unit == null ? "" : "@" + unit.ShortCode.Trim();
                }
                else if (_practice != null)
                {
                    // A practice with a null Id also gives "" without falling back to Location.
                    return _practice.Id == null ? "" : ("@" + _practice.Name.Trim());
                }
                else
                {
                    // Location counts only when it has non-space text, but it is then shown
                    // untrimmed, so " A " gives "@ A ".
                    return _location == null ? "" : _location.Trim() == "" ? "" : "@" + _location;
                }
            }
        }
        /// <summary>
        /// Empty when no provider type is set; otherwise the type name, trimmed.
        /// </summary>
        public string SpecialityDescription
        {
            get
            {
                return _providerType == null ? "" : _providerType.Name.Trim();
            }
        }
        public string AddressDescription
        {
            get
            {
                var desc = "";
                // Practice name and clinic name are alternatives. The clinic name is used only
                // when there is no practice.
                if (_practice != null)
                {
                    desc += _practice.Name.Trim() + " ";
                }
                else if (!string.IsNullOrEmpty(_clinicName))
                {
                    desc += _clinicName.Trim() + " ";
                }

                if (!string.IsNullOrEmpty(_buildingBox))
                {
                    // The building box is not trimmed and is followed by a slash with no space.
                    // Box B, number N, street S and town T give "B/N S T", or "C B/N S T" with
                    // clinic C.
                    desc += _buildingBox + "/";
                }
                if (!string.IsNullOrEmpty(_streetNumber))
                {
                    desc += _streetNumber.Trim() + " ";
                }
                if (!string.IsNullOrEmpty(_streetName))
                {
                    desc += _streetName.Trim() + " ";
                }
                if (_town != null)
                {
                    desc += _town.Name.Trim();
                }
                // The final Trim removes the trailing space left when later parts are missing, so
                // a provider with no address parts gives "".
                return desc.Trim();
            }
        }
        public string Description
        {
            get
            {
                // Internal providers show only the location tag, with no speciality or address.
                if (_internal == true)
                {
                    return LocationDescription;
                }
                else
                {
                    // The three parts are joined by single spaces even when empty. With no
                    // location or speciality and address A, the result is "  A" with two leading
                    // spaces.
                    return LocationDescription + " " + SpecialityDescription + " " + AddressDescription;
                }
            }
        }
        public string Sex { get => _sex; set { if (value != _sex) { _sex = value; } } }
        /// <summary>
        /// Compares ticks with null read as DateTime.MinValue. Null and MinValue therefore count as
        /// equal, and switching one for the other keeps the stored value.
        /// </summary>
        public DateTime? BirthDate { get => _birthdate; set { if (value.GetValueOrDefault().Ticks != _birthdate.GetValueOrDefault().Ticks) { _birthdate = value; } } }
        public string UniquePersonId { get => _uniquePersonId; set { _uniquePersonId = value; } }
        public bool AllowGenerics { get => _allowGenerics; set { if (value != _allowGenerics) { _allowGenerics = value; } } }
        public bool AddToReg { get => _addToReg; set { if (value != _addToReg) { _addToReg = value; } } }
        public short PreferredProcedures { get => _preferredProcedures; set { if (value != _preferredProcedures) { _preferredProcedures = value; } } }
        public short PreferredCoding { get => _preferredCoding; set { if (value != _preferredCoding) { _preferredCoding = value; } } }
        public byte PathologyOrdering { get => _pathologyOrdering; set { if (value != _pathologyOrdering) { _pathologyOrdering = value; } } }
        public byte RadiologyOrdering { get => _radiologyOrdering; set { if (value != _radiologyOrdering) { _radiologyOrdering = value; } } }
        /// <summary>
        /// Same id and object pairing as DoseProviderId, for the other pathology provider.
        /// </summary>
        internal int? OtherPathologyProviderId
        {
            get => _otherPathologyProviderId;
            set
            {
                _otherPathologyProviderId = value;
                if (_otherPathologyProvider == null && _otherPathologyProviderId != null)
                {
                    _otherPathologyProvider = ((Providers)DataList).FindById(_otherPathologyProviderId);
                }
            }
        }
        /// <summary>
        /// Same lazy lookup and paired setter as DoseProvider, for the pathology provider.
        /// </summary>
        public Provider OtherPathologyProvider
        {
            get
            {
                if (_otherPathologyProvider == null && _otherPathologyProviderId != null)
                {
                    _otherPathologyProvider = ((Providers)DataList).FindById(_otherPathologyProviderId);
                }

                return _otherPathologyProvider;
            }
            set
            {
                if (value != _otherPathologyProvider)
                {
                    _otherPathologyProvider = value;
                    _otherPathologyProviderId = _otherPathologyProvider?.Id;
                }
            }
        }
        /// <summary>
        /// Same id and object pairing as DoseProviderId, for the other radiology provider.
        /// </summary>
        internal int? OtherRadiologyProviderId
        {
            get => _otherRadiologyProviderId;
            set
            {
                _otherRadiologyProviderId = value;
                if (_otherRadiologyProvider == null && _otherRadiologyProviderId != null)
                {
                    _otherRadiologyProvider = ((Providers)DataList).FindById(_otherRadiologyProviderId);
                }
            }
        }
        /// <summary>
        /// Same lazy lookup and paired setter as DoseProvider, for the radiology provider.
        /// </summary>
        public Provider OtherRadiologyProvider
        {
            get
            {
                if (_otherRadiologyProvider == null && _otherRadiologyProviderId != null)
                {
                    _otherRadiologyProvider = ((Providers)DataList).FindById(_otherRadiologyProviderId);
                }

                return _otherRadiologyProvider;
            }
            set
            {
                if (value != _otherRadiologyProvider)
                {
                    _otherRadiologyProvider = value;
                    _otherRadiologyProviderId = _otherRadiologyProvider?.Id;
                }
            }
        }
        /// <summary>
        /// Public, unlike the other linked-provider id setters, and Copy uses it. It follows the
        /// same rule: resolve through DataList only while no object is cached.
        /// </summary>
        public int? HICPayeeProviderId
        {
            get => _hicPayeeProviderId;
            set
            {
                _hicPayeeProviderId = value;
                if (_hicPayeeProvider == null && _hicPayeeProviderId != null)
                {
                    _hicPayeeProvider = ((Providers)DataList).FindById(_hicPayeeProviderId);
                }
            }
        }
        /// <summary>
        /// Same lazy lookup and paired setter as DoseProvider, for the HIC payee provider.
        /// </summary>
        public Provider HICPayeeProvider
        {
            get
            {
                if (_hicPayeeProvider == null && _hicPayeeProviderId != null)
                {
                    _hicPayeeProvider = ((Providers)DataList).FindById(_hicPayeeProviderId);
                }

                return _hicPayeeProvider;
            }
            set
            {
                if (value != _hicPayeeProvider)
                {
                    _hicPayeeProvider = value;
                    _hicPayeeProviderId = _hicPayeeProvider?.Id;
                }
            }
        }
        public byte HICType { get => _hicType; set { if (value != _hicType) { _hicType = value; } } }
        public string HICEmail { get => _hicEmail; set { if (value != _hicEmail) { _hicEmail = value; } } }
        public int? HICLocationId { get => _hicLocationId; set { if (value != _hicLocationId) { _hicLocationId = value; } } }
        public byte Preset { get => _preset; set => _preset = value; }

        /// <summary>
        /// HI service - provider type
        /// </summary>
        public HIProviderType HIProviderType { 
            get => _hiProviderType; 
            set { if (value != _hiProviderType) _hiProviderType = value; }
        }

        /// <summary>
        /// HI service - provider practice specialty
        /// </summary>
        public HIProviderSpecialty HIProviderSpecialty
        {
            get => _hiProviderSpecialty;
            set { if (value != _hiProviderSpecialty) _hiProviderSpecialty = value; }
        }

        /// <summary>
        /// HI service - provider practice specialisation
        /// </summary>
        public HIProviderSpecialisation HIProviderSpecialisation
        {
            get => _hiProviderSpecialisation;
            set { if (value != _hiProviderSpecialisation) _hiProviderSpecialisation = value; }
        }

        /// <summary>
        /// HI service - provider address unit type (GPO Box, PO Box, etc.)
        /// </summary>
        public AddressUnitType AddressUnitType
        {
            get => _addressUnitType;
            set { if (value != _addressUnitType) _addressUnitType = value; }
        }

        /// <summary>
        /// HI service - provider address unit number (GPO Box, PO Box, etc.)
        /// </summary>
        public string AddressUnitNumber
        {
            get => _addressUnitNumber;
            set { if (value != _addressUnitNumber) _addressUnitNumber = value; }
        }

        /// <summary>
        /// HI service - provider address level type (Shop, Suite, etc.)
        /// </summary>
        public AddressLevelType AddressLevelType
        {
            get => _addressLevelType;
            set { if (value != _addressLevelType) _addressLevelType = value; }
        }

        /// <summary>
        /// HI service - provider address level (function) number, name for Shop, Suite, etc.
        /// </summary>
        public string AddressLevelNumber
        {
            get => _addressLevelNumber;
            set { if (value != _addressLevelNumber) _addressLevelNumber = value; }
        }

        public string MerchantId { get => _merchantId; set => _merchantId = value; }
        public List<int> AllowedMedicalUserIds { get => _allowedMedicalUserIds; }
        public List<int> AllowedInvestigationUserIds { get => _allowedInvestigationUserIds; }

        /// <summary>
        /// Shown as "Yes" or "no" in list modes 4 and 6. Copy clears it when fromCopyProvider is
        /// true.
        /// </summary>
        public bool Pageowner { get => _pageowner; set { if (value != _pageowner) { _pageowner = value; } } }

        public int ResourceId { get => _resourceId; set { if (value != _resourceId) { _resourceId = value; } } }
        public string ErrorMessage { get => _errorMessage; set { if (value != _errorMessage) { _errorMessage = value; } } }

        /// <summary>
        /// Never returns null. A null field, including one left by assigning null, is replaced on
        /// the next read by a new ProviderMedicareHealthFunds built around this provider.
        /// </summary>
        public ProviderMedicareHealthFunds MedicareHealthFunds { 
            get {
                if (_medicareHealthFunds == null)
                {
                    _medicareHealthFunds = new ProviderMedicareHealthFunds(this);
                }
                return _medicareHealthFunds;
            }
            set {
                if (value != _medicareHealthFunds)
                    _medicareHealthFunds = value;
            }
        }

        /// <summary>
        /// Stored in the noautoint column, and written as a string by the update.
        /// </summary>
        public byte AutoInteractions { get => _autoInteractions; set { if (value != _autoInteractions) { _autoInteractions = value; } } }
        public byte Interactions { get => _interactions; set { if (value != _interactions) { _interactions = value; } } }
        public short InteractionMonths { get => _interactionMonths; set { if (value != _interactionMonths) { _interactionMonths = value; } } }

        public string ProviderAHPRA { get => _providerAHPRA; set { if (value != _providerAHPRA) { _providerAHPRA = value; } } }

        public bool SafeScript { get => _safeScript; set { if (value != _safeScript) { _safeScript = value; } } }

        public bool UseNDETestKey { get => _useNDETestKey; set { if (value != _useNDETestKey) { _useNDETestKey = value; } } }

        public string FHIRDirectoryID { get => _fHIRDirectoryID; set { if (value != _fHIRDirectoryID) { _fHIRDirectoryID = value; } } }

        /// <summary>
        /// Any value, however old, makes the FHIR cell in list modes 6 and 7 read "1".
        /// </summary>
        public DateTime? FHIRLastUpdated { get => _fHIRLastUpdated; set { if (value != _fHIRLastUpdated) { _fHIRLastUpdated = value; } } }

        /// <summary>
        /// A null or empty directory id counts as not synced.
        /// </summary>
        public bool IsSyncedFHIR => !string.IsNullOrEmpty(_fHIRDirectoryID);
        /// <summary>
        /// Follows the charges-provider chain to the provider that actually bills. The chain ends
        /// at a provider with no charges provider, at one that points to itself, or at an id not
        /// found in Providers.All. In the last case the provider reached so far is returned. If the
        /// chain loops back to a provider already visited, the last provider before the repeat is
        /// returned. For example, A points to B and B has none, so A resolves to B; if B points
        /// back to A instead, A still resolves to B.
        /// </summary>
        public Provider ActualChargesProvider()
        {
            // No charges provider means the provider bills for itself.
            if (_chargesProviderId == null)
            {
                return this;
            }
            else
            {
                if (_chargesProviderId == _id)
                {
                    return this;
                }
                else
                {
                    var current = this;
                    // The visited set starts with this provider, so a chain that comes back to it
                    // stops instead of looping.
                    var seen = new HashSet<Provider> { this };
                    // The loop also stops on a provider whose charges id is null or equals its own
                    // id, and that provider is returned.
                    while (current._chargesProviderId != null && current._chargesProviderId != current._id)
                    {
                        // Lookups go through Providers.All rather than DataList, as the
                        // linked-provider properties use, so a provider missing from the global
                        // list ends the chain.
                        var p = Providers.All.FindById(current._chargesProviderId);
                        if (p == null || !seen.Add(p))
                        {
                            // A missing id and a repeat both stop at the last provider reached.
                            // With A pointing to B, B to C and C back to B, the result is C.
                            return current;
                        }
                        current = p;
                    }
                    return current;
                }
            }
        }

        /// <summary>
        /// Writes only the three HI classification keys, plus the updated, modifier and status
        /// columns, for an existing row, then saves the HPI Number again. It never inserts, so _id
        /// must already name a u_provider row. All other columns and the other provider numbers are
        /// left as they are in the database.
        /// </summary>
        public void UpdateProviderBasic()
        {
            string qry = @"
                    update dbo.u_provider set 
                        [fk_hiprovidertype_hiprovidertypeid] = @fk_hiprovidertype_hiprovidertypeid,
                        [fk_hiproviderspecialty_hiproviderspecialtyid] = @fk_hiproviderspecialty_hiproviderspecialtyid,
                        [fk_hiproviderspecialisation_hiproviderspecialisationid] = @fk_hiproviderspecialisation_hiproviderspecialisationid,
                        [updated] = getdate(), [modifier] = @user, [status] = @status
                    where
                        [providerid] = @id
                ";

            string types = @"
                        @fk_hiprovidertype_hiprovidertypeid int,
                        @fk_hiproviderspecialty_hiproviderspecialtyid int,
                        @fk_hiproviderspecialisation_hiproviderspecialisationid int,
                        @user varchar(max), @status int, @id int
              ";

            // The values follow the order of the declarations in types: the three HI objects, then
            // the current user name, status and id.
            qry.with(
                    types, 
                _hiProviderType, _hiProviderSpecialty, _hiProviderSpecialisation, 
                    DatabaseConnector.UserName, _status, _id);

            //provider numbers
            SaveProviderNumber("HPI Number", _providerHPINumber);
        }

        /// <summary>
        /// Saves the <see cref="Provider"/> to DB
        /// </summary>
        public void SaveProvider(ProviderInteractLog providerInteractLog = null)
        {
            // A null or non-positive id means the provider has never been saved, so a row is
            // inserted. Any positive id is updated in place.
            if (_id == null || _id < 1)
            {
                // Sets created and updated to the server time and creator and modifier to the same
                // user. The trailing select scope_identity() returns the new key in the same
                // batch.
                const string _qry = @"
                    insert into dbo.u_provider
                    (
                        [surname], [firstnames], [knownname], [fk_title_titleid],
                        [internal], [primary], [fk_provtype_provtypeid],
                        [credential], [tags], [fileprefix], [forecolor], [backcolor],
                        [clinicname], [fk_practice_masterid], [bldgbox],
                        [streetnum], [streetname], [fk_town_townid], 
                        [phone], [stdphone], [isdphone], [ahphone], [ahstd], [ahisd], 
                        [mobile], [mobilestd], [mobileisd], [fax], [stdfax], [isdfax],
                        [otherphone], [otherstd], [otherisd], [email], [prefcomm],
                        [fk_msgtype_msgtypeid], [hlemail], [provat],
                        [fk_hospital_masterid], [fk_revenue_revenueid],
                        [fk_invoice_templateid], [fk_charges_providerid],
                        [allowusecoh], [regulars], [fk_doseprov_providerid], [quanrep], [formulary],
                        [searchmode], [sex], [birthdate], [accstartno], [acclastno],
                        [accendno], [gensub], [newregs], [locum],
                        [prefproc], [prefcoding], [pathtest], [radtest],
                        [fk_pathprov_providerid], [fk_radprov_providerid],
                        [fk_hicpayee_providerid], [hictype], [hicemail],
                        [fk_locationid_hiclocid], [fk_hiprovidertype_hiprovidertypeid],
                        [fk_hiproviderspecialty_hiproviderspecialtyid],
                        [fk_hiproviderspecialisation_hiproviderspecialisationid],
                        [fk_addressUnittype_addressUnitTypeId], [addressUnitNumber],
                        [fk_addressLeveltype_addressLevelTypeId], [addressLevelNumber],
                        [merchantid], [fk_host_providerid],
                        [created], [creator], [updated], [modifier], [status], [noautoint], [interact], [intmonths], 
                        [safescript], [UseNDETestKey], [fHIRDirectoryID], [fHIRLastUpdated]
                        ,[readchap]
                    )
                    values
                    (
                        @surname, @firstnames, @knownname, @titleid,
                        @internal, @primary, @fk_provtype_provtypeid,
                        @credential, @tags, @fileprefix, @forecolor, @backcolor,
                        @clinicname, @fk_practice_masterid, @bldgbox,
                        @streetnum, @streetname, @fk_town_townid, 
                        @phone, @stdphone, @isdphone, @ahphone,  @ahstd, @ahisd,
                        @mobile, @mobilestd, @mobileisd, @fax, @stdfax, @isdfax,
                        @otherphone, @otherstd, @otherisd, @email, @prefcomm,
                        @fk_msgtype_msgtypeid, @hlemail, @provat,
                        @fk_hospital_masterid, @fk_revenue_revenueid,
                        @fk_invoice_templateid, @fk_charges_providerid,
                        @allowusecoh, @regulars, @fk_doseprov_providerid, @quanrep, @formulary,
                        @searchmode, @sex, @birthdate, @accstartno, @acclastno,
                        @accendno, @gensub, @newregs, @locum,
                        @prefproc, @prefcoding, @pathtest, @radtest,
                        @fk_pathprov_providerid, @fk_radprov_providerid,
                        @fk_hicpayee_providerid, @hictype, @hicemail,
                        @fk_locationid_hiclocid, @fk_hiprovidertype_hiprovidertypeid,
                        @fk_hiproviderspecialty_hiproviderspecialtyid,
                        @fk_hiproviderspecialisation_hiproviderspecialisationid,
                        @fk_addressUnittype_addressUnitTypeId, @addressUnitNumber,
                        @fk_addressLeveltype_addressLevelTypeId, @addressLevelNumber,
                        @merchantid, @fk_host_providerid,
                        getdate(), @user, getdate(), @user, @status, @autoInteractions, @Interactions, @intMonths,
                        @safeScript, @UseNDETestKey, @fHIRDirectoryID, @fHIRLastUpdated,
                        @readchap
                    );
                    select scope_identity()
                ";

                // Flags go as tinyint and colours as int. The declaration order here matches the
                // order of the values passed below.
                const string _qryParam = @"
                        @surname varchar(max), @firstnames varchar(max), @knownname varchar(max), @titleid int,
                        @internal tinyint, @primary tinyint, @fk_provtype_provtypeid int,
                        @credential varchar(max), @tags varchar(max), @fileprefix varchar(max), @forecolor int, @backcolor int,
                        @clinicname varchar(max), @fk_practice_masterid int, @bldgbox varchar(max),
                        @streetnum varchar(max), @streetname varchar(max), @fk_town_townid int,
                        @phone varchar(max), @stdphone varchar(max), @isdphone varchar(max), @ahphone varchar(max), @ahstd varchar(max), @ahisd varchar(max),
                        @mobile varchar(max), @mobilestd varchar(max), @mobileisd varchar(max), @fax varchar(max), @stdfax varchar(max), @isdfax varchar(max),
                        @otherphone varchar(max), @otherstd varchar(max), @otherisd varchar(max), @email varchar(max), @prefcomm tinyint, 
                        @fk_msgtype_msgtypeid int, @hlemail varchar(max), @provat varchar(max), 
                        @fk_hospital_masterid int, @fk_revenue_revenueid int,
                        @fk_invoice_templateid int, @fk_charges_providerid int, 
                        @allowusecoh tinyint, @regulars tinyint, @fk_doseprov_providerid int, @quanrep tinyint, @formulary tinyint,
                        @searchmode tinyint, @sex varchar(max), @birthdate datetime, @accstartno varchar(max), @acclastno varchar(max), 
                        @accendno varchar(max), @gensub tinyint, @newregs tinyint, @locum tinyint, 
                        @prefproc smallint, @prefcoding smallint, @pathtest tinyint, @radtest tinyint,
                        @fk_pathprov_providerid int, @fk_radprov_providerid int,
                        @fk_hicpayee_providerid int, @hictype tinyint, @hicemail varchar(max),
                        @fk_locationid_hiclocid int, @fk_hiprovidertype_hiprovidertypeid int,
                        @fk_hiproviderspecialty_hiproviderspecialtyid int,
                        @fk_hiproviderspecialisation_hiproviderspecialisationid int,
                        @fk_addressUnittype_addressUnitTypeId int, @addressUnitNumber varchar(max),
                        @fk_addressLeveltype_addressLevelTypeId int, @addressLevelNumber varchar(max),
                        @merchantid varchar(max), @fk_host_providerid int, @safeScript tinyint, @UseNDETestKey tinyint, 
                        @fHIRDirectoryID varchar(max), @fHIRLastUpdated datetime,
                        @user varchar(max), @status int, @autoInteractions tinyint, @Interactions tinyint, @intMonths smallint,
                        @readchap varchar(max)
                    ";
                // The reader callback stores the scope_identity() value as _id, which every later
                // step of this method needs. Business fields are bound to the phone columns and
                // home fields to the ah columns. _location goes to provat, _rsdMailBox to hlemail
                // and FhirEndpoint to readchap. A new column needs its declaration and its value
                // added at matching positions.
                _qry.with(_qryParam,
                    rd => _id = Convert.ToInt32(rd.GetValue(0)),
                    _surname, _firstNames, _knownName, _title, _internal,
                    _primary, _providerType, _credential, _tags, _fileNumberPrefix, _foreColor, _backColor,
                    _clinicName, _practice, _buildingBox, _streetNumber, _streetName, _town,
                    _business, _businessSTD, _businessISD, _home, _homeSTD, _homeISD, _mobile, _mobileSTD, _mobileISD,
                    _fax, _faxSTD, _faxISD, _other, _otherSTD, _otherISD, _email, _preferredCommunication, _messageTypeId == 0 ? null : (int?)_messageTypeId, _rsdMailBox,
                    _location, _hospitalId, _revenueAccount, _invoiceTemplateId, _chargesProviderId,
                    _allowUseCreditOnHold, _regulars, _doseProviderId, _saveQuantityAndRepeats, _formulary, _searchMode,
                    _sex, _birthdate, _accStartNo, _accLastNo, _accEndNo,
                    _allowGenerics, _addToReg, _locum, _preferredProcedures, _preferredCoding,
                    _pathologyOrdering, _radiologyOrdering, _otherPathologyProviderId, _otherRadiologyProviderId,
                    _hicPayeeProviderId, _hicType, _hicEmail, _hicLocationId,
                    _hiProviderType, _hiProviderSpecialty, _hiProviderSpecialisation,
                    _addressUnitType, _addressUnitNumber, _addressLevelType, _addressLevelNumber,
                    _merchantId, _hostProviderId, _safeScript, _useNDETestKey, _fHIRDirectoryID, _fHIRLastUpdated, DatabaseConnector.UserName,
                    _status, _autoInteractions, _interactions, _interactionMonths, FhirEndpoint);

                //update list hash
                if(DataList != null)
                {
                    // Runs only after an insert, once _id has changed from its unsaved value. A
                    // provider that is not in any list skips this step.
                    DataList.RefreshHash();
                }
            }
            else
            {
                // Writes the same columns as the insert except created and creator, and matches
                // the row on @id.
                const string _qry = @"
                    update dbo.u_provider set 
                        [surname] = @surname, [firstnames] = @firstnames, [knownname] = @knownname, [fk_title_titleid] = @titleid,
                        [internal] = @internal, [primary] = @primary, [fk_provtype_provtypeid] = @fk_provtype_provtypeid,  
                        [credential] = @credential, [tags] = @tags, [fileprefix] = @fileprefix, [forecolor] = @forecolor, [backcolor] = @backcolor,
                        [clinicname] = @clinicname, [fk_practice_masterid] = @fk_practice_masterid, [bldgbox] = @bldgbox,
                        [streetnum] = @streetnum, [streetname] = @streetname, [fk_town_townid] = @fk_town_townid,
                        [phone] = @phone, [stdphone] = @stdphone, [isdphone] = @isdphone, [ahphone] = @ahphone, [ahstd] = @ahstd, [ahisd] = @ahisd,
                        [mobile] = @mobile, [mobilestd] = @mobilestd, [mobileisd] = @mobileisd, [fax] = @fax, [stdfax] = @stdfax, [isdfax] = @isdfax,
                        [otherphone] = @otherphone, [otherstd] = @otherstd, [otherisd] = @otherisd, [email] = @email, [prefcomm] = @prefcomm,
                        [fk_msgtype_msgtypeid] = @fk_msgtype_msgtypeid, [hlemail] = @hlemail, [provat] = @provat,
                        [fk_hospital_masterid] = @fk_hospital_masterid, [fk_revenue_revenueid] = @fk_revenue_revenueid,
                        [fk_invoice_templateid] = @fk_invoice_templateid, [fk_charges_providerid] = @fk_charges_providerid,
                        [allowusecoh] = @allowusecoh, [regulars] = @regulars, [fk_doseprov_providerid] = @fk_doseprov_providerid, [quanrep] = @quanrep, [formulary] = @formulary,
                        [searchmode] = @searchmode, [sex] = @sex, [birthdate] = @birthdate, [accstartno] = @accstartno, [acclastno] = @acclastno,
                        [accendno] = @accendno, [gensub] = @gensub, [newregs] = @newregs, [locum] = @locum,
                        [prefproc] = @prefproc, [prefcoding] = @prefcoding, [pathtest] = @pathtest, [radtest] = @radtest,
                        [fk_pathprov_providerid] = @fk_pathprov_providerid, [fk_radprov_providerid] = @fk_radprov_providerid,
                        [fk_hicpayee_providerid] = @fk_hicpayee_providerid, [hictype] = @hictype, [hicemail] = @hicemail,
                        [fk_locationid_hiclocid] = @fk_locationid_hiclocid, [fk_hiprovidertype_hiprovidertypeid] = @fk_hiprovidertype_hiprovidertypeid,
                        [fk_hiproviderspecialty_hiproviderspecialtyid] = @fk_hiproviderspecialty_hiproviderspecialtyid,
                        [fk_hiproviderspecialisation_hiproviderspecialisationid] = @fk_hiproviderspecialisation_hiproviderspecialisationid,
                        [fk_addressunittype_addressunittypeid] = @fk_addressunittype_addressunittypeid, [addressunitnumber] = @addressunitnumber,
                        [fk_addressleveltype_addressleveltypeid] = @fk_addressleveltype_addressleveltypeid, [addresslevelnumber] = @addresslevelnumber,
                        [merchantid] = @merchantid, [fk_host_providerid] = @fk_host_providerid,
                        [updated] = getdate(), [modifier] = @user, [status] = @status,
                        [noautoint] = @autoInteractions,
                        [interact] = @interactions,
                        [intmonths] = @interactionMonths,
                        [safescript] = @safeScript,
                        [UseNDETestKey] = @UseNDETestKey,
                        [fHIRDirectoryID] = @fHIRDirectoryID,
                        [fHIRLastUpdated] = @fHIRLastUpdated,
                        [readchap] = @readchap
                    where
                        [providerid] = @id
                ";

                const string _qryParam = @"
                        @surname varchar(max), @firstnames varchar(max), @knownname varchar(max), @titleid int,
                        @internal tinyint, @primary tinyint, @fk_provtype_provtypeid int,
                        @credential varchar(max), @tags varchar(max), @fileprefix varchar(max), @forecolor int, @backcolor int,
                        @clinicname varchar(max), @fk_practice_masterid int, @bldgbox varchar(max),
                        @streetnum varchar(max), @streetname varchar(max), @fk_town_townid int,
                        @phone varchar(max), @stdphone varchar(max), @isdphone varchar(max), @ahphone varchar(max), @ahstd varchar(max), @ahisd varchar(max),
                        @mobile varchar(max), @mobilestd varchar(max), @mobileisd varchar(max), @fax varchar(max), @stdfax varchar(max), @isdfax varchar(max),
                        @otherphone varchar(max), @otherstd varchar(max), @otherisd varchar(max), @email varchar(max), @prefcomm tinyint, 
                        @fk_msgtype_msgtypeid int, @hlemail varchar(max), @provat varchar(max), 
                        @fk_hospital_masterid int, @fk_revenue_revenueid int,
                        @fk_invoice_templateid int, @fk_charges_providerid int, 
                        @allowusecoh tinyint, @regulars tinyint, @fk_doseprov_providerid int, @quanrep tinyint, @formulary tinyint,
                        @searchmode tinyint, @sex varchar(max), @birthdate datetime, @accstartno varchar(max), @acclastno varchar(max), 
                        @accendno varchar(max), @gensub tinyint, @newregs tinyint, @locum tinyint,
                        @prefproc smallint, @prefcoding smallint, @pathtest tinyint, @radtest tinyint,
                        @fk_pathprov_providerid int, @fk_radprov_providerid int,
                        @fk_hicpayee_providerid int, @hictype tinyint, @hicemail varchar(max),
                        @fk_locationid_hiclocid int, @fk_hiprovidertype_hiprovidertypeid int,
                        @fk_hiproviderspecialty_hiproviderspecialtyid int,
                        @fk_hiproviderspecialisation_hiproviderspecialisationid int,
                        @fk_addressUnittype_addressUnitTypeId int, @addressUnitNumber varchar(max),
                        @fk_addressLeveltype_addressLevelTypeId int, @addressLevelNumber varchar(max),
                        @merchantid varchar(max), @fk_host_providerid int,
                        @user varchar(max), @status int, @id int,
                        @autoInteractions varchar(max),
                        @interactions varchar(max),
                        @interactionMonths varchar(max),
                        @safeScript tinyint,
                        @UseNDETestKey tinyint,
                        @fHIRDirectoryID varchar(max),
                        @fHIRLastUpdated datetime,
                        @readchap varchar(max)
                    ";

                // The value order mirrors the declarations. _id follows status, and the three
                // interaction values are converted with ToString to match their varchar(max)
                // declarations.
                _qry.with(_qryParam,
                    _surname, _firstNames, _knownName, _title, _internal,
                    _primary, _providerType, _credential, _tags, _fileNumberPrefix, _foreColor, _backColor,
                    _clinicName, _practice, _buildingBox, _streetNumber, _streetName, _town,
                    _business, _businessSTD, _businessISD, _home, _homeSTD, _homeISD, _mobile, _mobileSTD, _mobileISD,
                    _fax, _faxSTD, _faxISD, _other, _otherSTD, _otherISD, _email, _preferredCommunication, _messageTypeId == 0 ? null : (int?)_messageTypeId, _rsdMailBox,
                    _location, _hospitalId, _revenueAccount, _invoiceTemplateId, _chargesProviderId,
                    _allowUseCreditOnHold, _regulars, _doseProviderId, _saveQuantityAndRepeats, _formulary, _searchMode,
                    _sex, _birthdate, _accStartNo, _accLastNo, _accEndNo,
                    _allowGenerics, _addToReg, _locum, _preferredProcedures, _preferredCoding,
                    _pathologyOrdering, _radiologyOrdering, _otherPathologyProviderId, _otherRadiologyProviderId,
                    _hicPayeeProviderId, _hicType, _hicEmail, _hicLocationId,
                    _hiProviderType, _hiProviderSpecialty, _hiProviderSpecialisation,
                    _addressUnitType, _addressUnitNumber, _addressLevelType, _addressLevelNumber,
                    _merchantId, _hostProviderId, DatabaseConnector.UserName,
                    _status, _id, _autoInteractions.ToString(), _interactions.ToString(), _interactionMonths.ToString(), 
                    _safeScript, _useNDETestKey, _fHIRDirectoryID, _fHIRLastUpdated, FhirEndpoint);
            }
            
            #region updateProviderTypes
            // Sets the type on every u_provrole row of this provider. With no type set, those rows
            // are left as they are.
            if (_providerType != null)
            {
                "update dbo.u_provrole set [fk_provtype_provtypeid] = @provtype where [fk_provider_providerid] = @id".with("@provtype int, @id int", _providerType.Id, _id);
            }
            #endregion

            #region updateNumbers in u_provnum

            //main
            if (viewinterfaces.Statics.Property.Get("{CURRENTCOUNTRY}") == "AU")
            {
                // When the country property is AU, these nine types are written. Each call writes
                // even an empty number, so every listed type ends up with a row for this provider.
                SaveProviderNumber("LSPN", _providerLSPN);
                SaveProviderNumber("Provider", _providerNumber);
                SaveProviderNumber("Prescriber", _providerPrescriber);
                SaveProviderNumber("MBRN", _providerMBRN);
                SaveProviderNumber("Std Unit", _providerSTDUnit);
                SaveProviderNumber("HPI Number", _providerHPINumber);
                SaveProviderNumber("HPI Number Status", _providerHPINumberStatus);
                SaveProviderNumber("HPI Cert Serial No", _providerHPICertSerialNo);
                SaveProviderNumber("AHPRA", _providerAHPRA);
            }
            else
            {
                // Any country value other than AU takes this branch and writes these eight types.
                // HPI Number is saved in both branches.
                SaveProviderNumber("NZMC", _providerNZMC);
                SaveProviderNumber("IRD", _providerIRD);
                SaveProviderNumber("ACC Payee", _providerACCPayee);
                SaveProviderNumber("Agreement", _providerAgreement);
                SaveProviderNumber("Bank Account", _providerBankAccount);
                SaveProviderNumber("SMS Payee", _providerSMSPayee);
                SaveProviderNumber("ACC Contract", _providerACCContract);
                SaveProviderNumber("HPI Number", _providerHPINumber);
            }

            // EntityId is saved whatever the country.
            SaveProviderNumber("EntityId", _providerEntityId);
            
            #endregion

            #region town
            if (_town != null)
            {
                // Runs on every provider save that has a town, whether or not the town changed.
                _town.Save();
            }
            #endregion

            #region allowed users in u_provallowusers
            "delete from dbo.u_provallowusers where [fk_provider_providerid] = @id".with("@id int", _id);
            // All existing allowed-user rows for this provider were just deleted, so each save
            // rewrites the full set from the two lists. An id listed twice produces two rows, and
            // empty lists leave the provider with none.
            foreach (int uid in _allowedMedicalUserIds)
            {
                "insert into dbo.u_provallowusers ([fk_provider_providerid], [fk_allowuserid_uoptionid], [type], [status], [modifier], [updated]) values (@providerid, @uoptionid, ''MED'', 0, @username, getdate())"
                    .with("@providerid int, @uoptionid int, @username varchar(max)", _id, uid, DatabaseConnector.UserName);
            }
            // Investigation users share the table with the medical rows above and are told apart
            // by the INV type.
            foreach (int uid in _allowedInvestigationUserIds)
            {
                "insert into dbo.u_provallowusers ([fk_provider_providerid], [fk_allowuserid_uoptionid], [type], [status], [modifier], [updated]) values (@providerid, @uoptionid, ''INV'', 0, @username, getdate())"
                    .with("@providerid int, @uoptionid int, @username varchar(max)", _id, uid, DatabaseConnector.UserName);
            }
            #endregion


            // Clears both lead columns in every u_master row that points at this id, only when
            // status is 1. Other statuses keep those links.
            if (_status == 1)
            {
                //if the provider was deleted, remove any refs
                "update dbo.u_master set fk_leadprov_providerid = null where fk_leadprov_providerid = @id"
                    .with("@id int", _id);
                
                "update dbo.u_master set fk_leadext_providerid = null where fk_leadext_providerid  = @id"
                    .with("@id int", _id);
            }

            if (providerInteractLog != null)
            {
                // The change check runs last, after every table touched by this save has been
                // written.
                providerInteractLog.ChangesCheck();
            }
        }

        /// <summary>
        /// saves the the provider's <see cref="ProviderNumbers"/> to DB - u_provnum
        /// available types include: LSPN, Provider, Prescriber, MBRN, Std Unit
        /// </summary>
        public void SaveProviderNumber(string type, string number)
        {
            // Counts this provider's rows of the given type first. count(*) always returns one
            // row, so the callback always sets count.
            int count = 0;
            "select count(*) from dbo.u_provnum where [type] = @type and [fk_provider_providerid] = @id".with("@type varchar(max), @id int",
                rd =>
                {
                    count = Convert.ToInt32(rd.GetValue(0));
                }, type, _id);

            // With no existing row, one is inserted with status 0. Otherwise every row of that
            // type for the provider is updated, so duplicates all receive the same number.
            if (count == 0)
            {
                //insert
                const string _qry = @"
                    insert into dbo.u_provnum
                    (
                        [fk_provider_providerid], [type], [number], [status], [creator], [created], [modifier], [updated]
                    )
                    values
                    (
                        @fk_provider_providerid, @type, @number, 0, @user, getdate(), @user, getdate()
                    );
                ";

                const string _qryParam = @"
                        @fk_provider_providerid int, @type varchar(max), @number varchar(max), @user varchar(max)
                    ";
                // Needs a saved _id. SaveProvider and UpdateProviderBasic call this only after
                // their own write to u_provider.
                _qry.with(_qryParam, _id, type, number, DatabaseConnector.UserName);
            }
            else
            {
                //update
                const string _qry = @"
                    update dbo.u_provnum set 
                        [number] = @number, [modifier] = @user, [updated] = getdate()
                    where
                        [type] = @type and [fk_provider_providerid] = @id
                ";

                const string _qryParam = @"
                        @id int, @type varchar(max), @number varchar(max), @user varchar(max)
                    ";

                _qry.with(_qryParam, _id, type, number, DatabaseConnector.UserName);
            }
        }

        /// <summary>
        /// Creates a provider through Providers.All.Add(0, "") and fills it through the property
        /// setters, so the setters that raise DoDataChanged fire on the copy. The copy receives the
        /// same linked objects, not clones. Its medical user list is a separate list holding the
        /// same ids.
        /// </summary>
        public Provider Copy(bool fromCopyProvider)
        {
            var p = Providers.All.Add(0, "");

            // ProviderDetail
            p.Internal = _internal;
            p.Surname = _surname;
            p.Firstnames = _firstNames;
            // Name is rebuilt from the copied parts as surname, comma, space, first names, so
            // surname S and first names F give "S, F".
            p.Name = p.Surname + ", " + p.Firstnames;
            p.KnownName = _knownName;
            p.Title = _title;
            p.ProviderType = _providerType;
            p.Email = _email;
            p.RSDMailBox = _rsdMailBox;
            p.FhirEndpoint = FhirEndpoint;
            p.MessageTypeId = _messageTypeId;

            // Phone
            p.Home = _home;
            p.HomeISD = _homeISD;
            p.HomeSTD = _homeSTD;

            // Mobile
            p.Mobile = _mobile;
            p.MobileISD = _mobileISD;
            p.MobileSTD = _mobileSTD;

            // Business
            p.Business = _business;
            p.BusinessISD = _businessISD;
            p.BusinessSTD = _businessSTD;

            // Fax
            p.Fax = _fax;
            p.FaxISD = _faxISD;
            p.FaxSTD = _faxSTD;

            // OTher
            p.Other = _other;
            p.OtherISD = _otherISD;
            p.OtherSTD = _otherSTD;

            // Address
            p.BuildingBox = _buildingBox;
            p.StreetNumber = _streetNumber;
            p.StreetName = _streetName;
            p.Town = _town;

            // ProviderNumbers
            p.ProviderNZMC = _providerNZMC;
            p.ProviderIRD = _providerIRD;
            p.ProviderACCPayee = _providerACCPayee;
            p.ProviderAgreement = _providerAgreement;
            p.ProviderBankAccount = _providerBankAccount;
            p.ProviderHPINumber = _providerHPINumber;
            p.ProviderHPINumberStatus = _providerHPINumberStatus;
            p.ProviderHPICertSerialNo = _providerHPICertSerialNo;
            p.ProviderSMSPayee = _providerSMSPayee;
            p.ProviderACCContract = _providerACCContract;
            p.ProviderLSPN = _providerLSPN;
            p.ProviderPrescriber = _providerPrescriber;
            p.ProviderNumber = _providerNumber;
            p.ProviderMBRN = _providerMBRN;
            p.ProviderSTDUnit = _providerSTDUnit;

            // Other Provider Data
            p.Credential = _credential;
            p.Locum = _locum;
            p.HostProviderId = _hostProviderId;
            p.Tags = _tags;
            p.FileNumberPrefix = _fileNumberPrefix;

            // Settings
            p.RevenueAccount = _revenueAccount;
            p.InvoiceTemplateId = _invoiceTemplateId;
            p.ChargesProviderId = _chargesProviderId;
            p.AllowUseCreditOnHold = _allowUseCreditOnHold;
            // Clears first so the copy ends up with exactly this provider's medical user ids, held
            // in its own list.
            p.AllowedMedicalUserIds.Clear();
            p.AllowedMedicalUserIds.AddRange(_allowedMedicalUserIds);
            p.Regulars = _regulars;
            // Copies the cached object rather than the id, and the setter then derives the copy's
            // id from it.
            p.DoseProvider = _doseProvider;
            p.SaveQuantityAndRepeats = _saveQuantityAndRepeats;
            p.Formulary = _formulary;
            p.SearchMode = _searchMode;
            p.PreferredCommunication = _preferredCommunication;

            p.ACCStartNo = _accStartNo;
            p.ACCLastNo = _accLastNo;
            p.ACCEndNo = _accEndNo;

            p.Sex = _sex;
            p.BirthDate = _birthdate;

            p.AllowGenerics = _allowGenerics;
            p.PreferredProcedures = _preferredProcedures;
            p.PreferredCoding = _preferredCoding;
            p.PathologyOrdering = _pathologyOrdering;
            p.RadiologyOrdering = _radiologyOrdering;
            // As with the dose provider, the pathology and radiology providers are copied as
            // objects, and their ids follow from the setters.
            p.OtherPathologyProvider = _otherPathologyProvider;
            p.OtherRadiologyProvider = _otherRadiologyProvider;
            p.HICType = _hicType;
            p.HICEmail = _hicEmail;
            p.HICLocationId = _hicLocationId;
            p.HIProviderType = _hiProviderType;
            p.HIProviderSpecialty = _hiProviderSpecialty;
            p.HIProviderSpecialisation = _hiProviderSpecialisation;
            p.AddressUnitType = _addressUnitType;
            p.AddressUnitNumber = _addressUnitNumber;
            p.AddressLevelType = _addressLevelType;
            p.AddressLevelNumber = _addressLevelNumber;
            // The HIC payee is copied by id, and the id setter then looks the object up through
            // the copy's DataList.
            p.HICPayeeProviderId = _hicPayeeProviderId;

            // ProviderNumbers
            p.ProviderAHPRA = _providerAHPRA;

            // A true flag gives a detached copy. It has no page owner or primary flag and no
            // practice, its clinic name is emptied, and HospitalId is set to 0, which
            // LocationDescription treats the same as no hospital.
            if (fromCopyProvider)
            {
                p.Pageowner = false;
                p.Primary = false;
                
                p.Practice = null;
                p.HospitalId = 0;
                p.ClinicName = "";
            }
            else
            {
                // Otherwise page owner, primary flag, practice, hospital and clinic name are
                // carried across unchanged.
                p.Pageowner = _pageowner;
                p.Primary = _primary;
                
                p.Practice = _practice;
                p.HospitalId = _hospitalId;
                p.ClinicName = _clinicName;
            }

            p.AutoInteractions = _autoInteractions;
            p.Interactions = _interactions;
            p.InteractionMonths = _interactionMonths;

            return p;
        }

        #region misc
        /// <summary>
        /// Returns one row of cell texts for the list views, with columnMode picking the column
        /// set. The number column shows ProviderNumber when the country property is AU and
        /// ProviderNZMC otherwise. The mobile column joins ISD, STD and number with no separator,
        /// so "1", "2" and "345" give "12345".
        /// </summary>
        public override string[] ToStringArray(int columnMode)
        {
            var countryCode = viewinterfaces.Statics.Property.Get("{CURRENTCOUNTRY}");
            switch (columnMode)
            {
                // Grouped layout of eight cells. The first is an expander cell: empty for single
                // rows, "-" for expanded and "+" for collapsed header rows, and empty for other
                // rows. The name appears only on header or single rows. Then come location,
                // speciality, number, mobile, address and town postcode.
                case 2:
                    return new string[] { _single ? "" : _header ? (_expanded ? "-" : "+") : "", (_header || _single) ? _name : "", LocationDescription, SpecialityDescription, countryCode == "AU" ? _providerNumber : _providerNZMC, (_mobileISD + _mobileSTD + _mobile).Trim(), AddressDescription, _town == null ? "" : _town.Postcode };
                // Modes 1 and 3 share a flat six-cell layout that always shows the name and has no
                // expander or postcode.
                case 1:
                case 3:
                    return new string[] { _name, LocationDescription, SpecialityDescription, countryCode == "AU" ? _providerNumber : _providerNZMC, (_mobileISD + _mobileSTD + _mobile).Trim(), AddressDescription};
                // Mode 2 plus a ninth cell holding "Yes" or "no" for page owner.
                case 4:
                    return new string[] { _single ? "" : _header ? (_expanded ? "-" : "+") : "", (_header || _single) ? _name : "", LocationDescription, SpecialityDescription, countryCode == "AU" ? _providerNumber : _providerNZMC, (_mobileISD + _mobileSTD + _mobile).Trim(), AddressDescription, _town == null ? "" : _town.Postcode, (_pageowner ? "Yes" : "no") };
                // Three cells. For a non-internal provider, Description repeats the speciality, so
                // it appears twice in this row.
                case 5:
                    return new string[] { _name, SpecialityDescription, Description };
                // Mode 4 with a FHIR cell inserted second, "1" once FHIRLastUpdated has a value
                // and "0" otherwise, giving ten cells.
                case 6:
                    return new string[] { _single ? "" : _header ? (_expanded ? "-" : "+") : "", _fHIRLastUpdated != null ? "1" : "0", (_header || _single) ? _name : "", LocationDescription, SpecialityDescription, countryCode == "AU" ? _providerNumber : _providerNZMC, (_mobileISD + _mobileSTD + _mobile).Trim(), AddressDescription, _town == null ? "" : _town.Postcode, (_pageowner ? "Yes" : "no") };
                // Six cells led by the same FHIR flag, without location, mobile or postcode, and
                // ending with the directory id.
                case 7:
                    return new string[] { _fHIRLastUpdated != null ? "1" : "0",_name, SpecialityDescription, countryCode == "AU" ? _providerNumber : _providerNZMC, AddressDescription, _fHIRDirectoryID };
                // Any other mode, including 0, gives the name and Description.
                default:
                    return new string[] { _name, Description };
            }
        }

        /// <summary>
        /// Appends Description to the inherited text after one space.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " " + Description;
        }
        /// <summary>
        /// Same as ToString but joined by a tab, and it is still built on base.ToString().
        /// </summary>
        public override string ToTabbedString()
        {
            return base.ToString() + "\t" + Description;
        }
        #endregion
    }
}
