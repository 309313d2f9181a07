/*
 * Models a priced charge item: billing attributes, stock fields for material and prosthesis items,
 * and per-item collections of business rules, fee scalers, subsidisers and insurers, some also
 * kept per provider. Fee and subsidy lookups take a date-effective override from the selected
 * provider's set, then from the item's own set, and otherwise fall back to the organisation's own
 * rules. The Set methods write overrides through those same collections. Save writes the item row,
 * then its rule links, then its material-facility link, so stock calls need a saved id.
 * Classification helpers compare the user code, or else the code, with numeric ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lanvevel;
using quariria.model;
using System.Data.SqlClient;
using System.Data;
using quariria.helpers;
using quariria.setup;
using quariria.fin.orgs;
using quariria.viewinterfaces;
using static quariria.viewinterfaces.Statics;

namespace quariria.fin
{
    /// <summary>
    /// Most property setters below store a value only when it differs from the current one and then
    /// call DoDataChanged. MatfacId, TheatreBand and CodeGroup store without notifying. The
    /// collection properties are plain get/set with no notification, so assigning a whole
    /// collection does not mark the item changed.
    /// </summary>
    public class ChargeItem : DataItem
    {
        #region Main Attributes
        /// <summary>
        /// Numeric item type. Types 4 and 5 are the only ones for which UpdateMatFac writes a
        /// material-facility link, and CheckStockAvailable shows type 4 as Material and any other
        /// type as Prosthesis. Type 6 switches GetInsurerFee and GetInsuranceSubsidyFee to a
        /// same-code item search. ToStringArray names the value through ItemTypeFilter.
        /// </summary>
        private int _type = 0;

        public int Type
        {
            get { return _type; }
            set
            {
                if (value != _type)
                {
                    _type = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Saved without any text from the first "(" onwards. ToString and the default grid mode
        /// show it in full, suffix included.
        /// </summary>
        private string _code = "";
        public string Code
        {
            get { return _code; }
            set
            {
                if (value != _code)
                {
                    _code = value;
                    DoDataChanged();
                }
            }
        }

        private string _description = "";
        public string Description
        {
            get { return _description; }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    DoDataChanged();
                }
            }
        }

        private ChargeCategory _chargeCategory;
        public ChargeCategory ChargeCategory
        {
            get { return _chargeCategory; }
            set
            {
                if (value != _chargeCategory)
                {
                    _chargeCategory = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// When non-empty, this value takes priority over Code in every classification helper and
        /// in the attendance and time-based rule lookups. The default empty string makes them fall
        /// back to Code.
        /// </summary>
        public string UserCode
        {
            get { return _userCode; }
            set
            {
                if (value != _userCode)
                {
                    _userCode = value;
                    DoDataChanged();
                }
            }
        }

        string _userCode = "";

        /// <summary>
        /// Read only by IsConsultationCode and IsNotConsultationCode, which parse it as an integer.
        /// Save does not write it and Copy does not carry it over.
        /// </summary>
        public string CheckCode
        {
            get { return _checkCode; }
            set
            {
                if (value != _checkCode)
                {
                    _checkCode = value;
                    DoDataChanged();
                }
            }
        }

        string _checkCode = "";


        /// <summary>
        /// Base fee of the item. It is the starting amount for fee scaler rules when no based-on
        /// scaler applies, and the subsidy base when a subsidiser has no fee scaler. It is also the
        /// value Markup compares with BuyPrice. Save sends it as decimal(10,2).
        /// </summary>
        decimal _fee;
        public decimal Fee
        {
            get { return _fee; }
            set
            {
                if (value != _fee)
                {
                    _fee = value;
                    DoDataChanged();
                }
            }
        }



        /// <summary>
        /// Shown in grid mode 3, where the third money column is Fee minus this value. Save and
        /// Copy carry it as is.
        /// </summary>
        decimal _subsidy;
        public decimal Subsidy
        {
            get { return _subsidy; }
            set
            {
                if (value != _subsidy)
                {
                    _subsidy = value;
                    DoDataChanged();
                }
            }
        }

        bool _subsidised;
        public bool Subsidised
        {
            get { return _subsidised; }
            set
            {
                if (value != _subsidised)
                {
                    _subsidised = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Works with GSTPercent in GetGSTTotal: Included extracts tax from the amount,
        /// AddWhenBilled computes tax on top of it, and any other mode yields zero.
        /// </summary>
        GSTMode _gst;
        public GSTMode GST
        {
            get { return _gst; }
            set
            {
                if (value != _gst)
                {
                    _gst = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Whole-number percentage, for example 10 for ten percent. GetGSTTotal divides it by 100
        /// before use.
        /// </summary>
        decimal _gstPercent;
        public decimal GSTPercent
        {
            get { return _gstPercent; }
            set
            {
                if (value != _gstPercent)
                {
                    _gstPercent = value;
                    DoDataChanged();
                }
            }
        }


        bool _operation;
        public bool Operation
        {
            get { return _operation; }
            set
            {
                if (value != _operation)
                {
                    _operation = value;
                    DoDataChanged();
                }
            }
        }

        int _time;
        public int Time
        {
            get { return _time; }
            set
            {
                if (value != _time)
                {
                    _time = value;
                    DoDataChanged();
                }
            }
        }

        RevenueAccount _revenueAccount;
        public RevenueAccount RevenueAccount
        {
            get { return _revenueAccount; }
            set
            {
                if (value != _revenueAccount)
                {
                    _revenueAccount = value;
                    DoDataChanged();
                }
            }
        }
        int _lspnNo;
        public int LSPNNo
        {
            get { return _lspnNo; }
            set
            {
                if (value != _lspnNo)
                {
                    _lspnNo = value;
                    DoDataChanged();
                }
            }
        }


        int _equipmentId;
        public int EquipmentId
        {
            get { return _equipmentId; }
            set
            {
                if (value != _equipmentId)
                {
                    _equipmentId = value;
                    DoDataChanged();
                }
            }
        }
        bool _referralNotRequired = true;


        public bool ReferralNotRequired
        {
            get { return _referralNotRequired; }
            set
            {
                if (value != _referralNotRequired)
                {
                    _referralNotRequired = value;
                    DoDataChanged();
                }
            }
        }
        bool _allowZero;
        public bool AllowZero
        {
            get { return _allowZero; }
            set
            {
                if (value != _allowZero)
                {
                    _allowZero = value;
                    DoDataChanged();
                }
            }
        }
        #endregion


        #region Item business rules
        /// <summary>
        /// Rule list that Save rewrites in full: every stored link for the item is cleared, then
        /// one link is inserted per entry. The Check and Has methods scan it by rule Class or by
        /// the rule's own predicates.
        /// </summary>
        ItemBusRules _busRules;
        /// <summary>
        /// use this to add new business to the itemChargeRule table
        /// </summary>
        public ItemBusRules BusRules
        {
            get { return _busRules; }
            set { _busRules = value; }
        }
        #endregion 

        #region Item Fee Scalers
        /// <summary>
        /// Item-level fee scaler overrides. GetFeeScalerFee consults them after the provider set,
        /// and SetFeeScalerFee writes here when no provider is selected on the list.
        /// </summary>
        ItemFeeScalers _itemFeeScalers;
        public ItemFeeScalers ItemFeeScalers
        {
            get { return _itemFeeScalers; }
            set { _itemFeeScalers = value; }
        }
        #endregion

        #region Item Subsidisers
        /// <summary>
        /// Item-level subsidiser overrides. GetSubsidiserSubsidy consults them after the provider
        /// set, and SetSubsidiserSubsidy writes here when no provider is selected.
        /// </summary>
        ItemSubsidisers _itemSubsidisers;
        public ItemSubsidisers ItemSubsidisers
        {
            get { return _itemSubsidisers; }
            set { _itemSubsidisers = value; }
        }
        #endregion

        
        #region Item Insurers
        /// <summary>
        /// Dated insurer fee records. SetInsurerFee adds a copy with a new start date rather than
        /// editing an existing record, so earlier records stay in the list.
        /// </summary>
        ItemInsurers _itemInsurers;
        public ItemInsurers ItemInsurers
        {
            get { return _itemInsurers; }
            set { _itemInsurers = value; }
        }
        #endregion

        #region Item FeeScalers for Provider
        /// <summary>
        /// Per-provider fee scaler sets, keyed by the provider returned from ActualChargesProvider.
        /// Each set is searched before the item-level set.
        /// </summary>
        ItemFeeScalersProviders _itemFeeScalersProviders;
        public ItemFeeScalersProviders ItemFeeScalersProviders
        {
            get { return _itemFeeScalersProviders; }
            set { _itemFeeScalersProviders = value; }
        }
        #endregion

        #region Item Subsidisers for Provider
        /// <summary>
        /// Per-provider subsidiser sets. GetSubsidiserSubsidy and SetSubsidiserSubsidy key them by
        /// ActualChargesProvider, while GetSubsidiserScales keys them by the selected provider's
        /// own Id.
        /// </summary>
        ItemSubsidisersProviders _itemSubsidisersProviders;
        public ItemSubsidisersProviders ItemSubsidisersProviders
        {
            get { return _itemSubsidisersProviders; }
            set { _itemSubsidisersProviders = value; }
        }
        #endregion

        /// <summary>
        /// Null means the item counts as started at any date in HadStartedBy and
        /// HadStartedOnOrBefore.
        /// </summary>
        DateTime? _startDate = null;
        public DateTime? StartDate
        {
            get { return _startDate; }
            set
            {
                if (value != _startDate)
                {
                    _startDate = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Null means no end. Only HadStartedBy reads it, and Copy does not carry it over, so a
        /// copy is open-ended.
        /// </summary>
        DateTime? _endDate = null;
        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                if (value != _endDate)
                {
                    _endDate = value;
                    DoDataChanged();
                }
            }
        }

        int? _materialId = null;
        /// <summary>
        /// id for material item in the material item detail table
        /// </summary>
        public int? MaterialId
        {
            get { return _materialId; }
            set
            {
                if (value != _materialId)
                {
                    _materialId = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Stock unit that the stock fields refer to. UpdateMatFac writes a material-facility link
        /// only when this is set. AddItemToADefaultUnit assigns it when LoadMaterial does not load
        /// the chosen unit.
        /// </summary>
        protected Unit _facility;
        public Unit Facility
        {
            get { return _facility; }
            set
            {
                if (_facility != value)
                {
                    _facility = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Sent with the material-facility link in UpdateMatFac. The item row save does not include
        /// it.
        /// </summary>
        protected int _orderQuantity;
        public int OrderQuantity
        {
            get { return _orderQuantity; }
            set
            {
                if (value != _orderQuantity)
                {
                    _orderQuantity = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Re-order threshold. CheckStockAvailable warns when stock after charging would fall below
        /// it, and UpdateMatFac saves it with the facility link.
        /// </summary>
        protected int _orderlevel;
        public int OrderLevel
        {
            get { return _orderlevel; }
            set
            {
                if (value != _orderlevel)
                {
                    _orderlevel = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Cached stock for the current facility. CheckStockAvailable compares the charged quantity
        /// with it, and UpdateStockLevel records the difference between this value and the new
        /// level.
        /// </summary>
        protected decimal _stocklevel;
        public decimal StockLevel
        {
            get { return _stocklevel; }
            set
            {
                if (value != _stocklevel)
                {
                    _stocklevel = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Shown only in grid mode 5, next to StockLevel.
        /// </summary>
        protected decimal _actualStock;
        public decimal ActualStock
        {
            get { return _actualStock; }
            set
            {
                if (value != _actualStock)
                {
                    _actualStock = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Id of the material-facility link, taken from the first column returned by
        /// addmaterialfacility. UpdateStockLevel needs it to hold a value.
        /// </summary>
        protected int? _matfacId = null;
        public int? MatfacId
        {
            get { return _matfacId; }
            set
            {
                if (value != _matfacId)
                {
                    _matfacId = value;
                }
            }
        }

        /// <summary>
        /// When true, CheckStockAvailable checks the charged quantity against StockLevel and
        /// OrderLevel. When false, it refuses only discontinued items. Save sends it as 1 or 0.
        /// </summary>
        bool _deplete = false;
        public bool Deplete
        {
            get { return _deplete; }
            set
            {
                if (value != _deplete)
                {
                    _deplete = value;
                    DoDataChanged();
                }
            }
        }

        protected Supplier _defaultSupplier;
        public Supplier DefaultSupplier
        {
            get { return _defaultSupplier; }
            set
            {
                if (_defaultSupplier != value)
                {
                    _defaultSupplier = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Any value above zero counts as discontinued, both in CheckStockAvailable and in the
        /// Yes/No column of the stock grid modes.
        /// </summary>
        byte _discontinued = 0;
        public byte Discontinued
        {
            get { return _discontinued; }
            set
            {
                if (value != _discontinued)
                {
                    _discontinued = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Used only by Markup here. The item row save does not include it.
        /// </summary>
        decimal _buyPrice = 0;
        public decimal BuyPrice
        {
            get { return _buyPrice; }
            set
            {
                if (value != _buyPrice)
                {
                    _buyPrice = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Percentage by which Fee exceeds BuyPrice. Example: BuyPrice 50 and Fee 80 give 100 × 30
        /// / 50 = 60, and setting 60 back gives Fee = 50 + 50 × 60 / 100 = 80. With a zero BuyPrice
        /// the value reads as 0, and setting any markup then makes Fee 0.
        /// </summary>
        public decimal Markup
        {
            get
            {
                // Keeps the getter from dividing by a zero BuyPrice.
                if (_buyPrice == 0)
                {
                    return 0;
                }
                else
                {
                    return 100m * (_fee - _buyPrice) / _buyPrice;
                }
            }
            set
            {
                // Goes through the Fee setter, so it raises DoDataChanged only if the resulting
                // fee differs.
                Fee = _buyPrice + ((_buyPrice * value) / 100);
            }
        }

        bool _fraction = false;
        public bool Fraction
        {
            get { return _fraction; }
            set
            {
                if (value != _fraction)
                {
                    _fraction = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Defaults to 1, as does SellUnit.
        /// </summary>
        int _buyUnit = 1;
        public int BuyUnit
        {
            get { return _buyUnit; }
            set
            {
                if (value != _buyUnit)
                {
                    _buyUnit = value;
                    DoDataChanged();
                }
            }
        }

        int _sellUnit = 1;
        public int SellUnit
        {
            get { return _sellUnit; }
            set
            {
                if (value != _sellUnit)
                {
                    _sellUnit = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Its default text is put in front of the code in ToMaterialString with no separator
        /// between them.
        /// </summary>
        string _materialDescription = "->->->";
        public string MaterialDescription
        {
            get { return _materialDescription; }
            set
            {
                if (value != _materialDescription)
                {
                    _materialDescription = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Copy sets it twice. Its setter does not raise DoDataChanged.
        /// </summary>
        string _theatreBand = "";
        public string TheatreBand
        {
            get { return _theatreBand; }
            set
            {
                if (value != _theatreBand)
                {
                    _theatreBand = value;
                }
            }
        }

        bool _mbs = false;
        public bool MBS
        {
            get { return _mbs; }
            set
            {
                if (value != _mbs)
                {
                    _mbs = value;
                    DoDataChanged();
                }
            }
        }
        bool _imported = false;
        public bool Imported
        {
            get { return _imported; }
            set
            {
                if (value != _imported)
                {
                    _imported = value;
                    DoDataChanged();
                }
            }
        }

        string _codeGroup = "";
        public string CodeGroup
        {
            get { return _codeGroup; }
            set { if (value != _codeGroup) _codeGroup = value; }
        }

        /// <summary>
        /// The getter turns a null value into an empty string. GetSubsidiserSubsidy compares the
        /// raw field, not the getter, with "5".
        /// </summary>
        string _category = "";
        public string Category
        {
            get { return _category == null ? "" : _category; }
            set { _category = value; }
        }

        /// <summary>
        /// The getter maps null to an empty string. MagneticResonanceImagingFee calls ToString on
        /// the raw field and compares the result with "I5".
        /// </summary>
        string _group = "";
        public string Group
        {
            get { return _group == null ? "" : _group; }
            set { _group = value; }
        }

        /// <summary>
        /// Creates all six collections bound to this item, so their List members exist for Copy,
        /// Save, Reset and the rule checks.
        /// </summary>
        public ChargeItem()
        {
            _busRules = new ItemBusRules(this);
            _itemFeeScalers = new ItemFeeScalers(this);
            _itemSubsidisers = new ItemSubsidisers(this);
            _itemInsurers = new ItemInsurers(this);
            _itemFeeScalersProviders = new ItemFeeScalersProviders(this);
            _itemSubsidisersProviders = new ItemSubsidisersProviders(this);
        }
        // only use for use when reading from root from db
        public ChargeItem(int? key, string code, string name)
        {
            // Only the id, code and name are set on this path. The six collection fields stay
            // null, so members that use them need the other constructor.
            _id = key;
            _code = code;
            _name = name;
        }

        /// <summary>
        /// returns true if the activeDate is later than the item's start date and
        /// earlier than the item's end date
        /// </summary>
        /// <param name="activeDate"></param>
        /// <returns></returns>
        public bool HadStartedBy(DateTime activeDate)
        {
            // With no start date the method returns true whatever EndDate holds.
            if (!_startDate.HasValue)
            {
                // always started
                return true;
            }
            // else
            if (_startDate.Value.Ticks <= activeDate.Ticks)
            {
                // started

                if (!_endDate.HasValue)
                {
                    // always ongoing
                    return true;
                }
                // Both ends are inclusive: an activeDate equal to the start or to the end counts
                // as active. An end date even one tick earlier than activeDate fails this test.
                if (!(_endDate.Value.Ticks < activeDate.Ticks))
                {
                    // has end date and hasn't passed it
                    return true;
                }
            }
            // Reached when activeDate is before the start, or past a set end date.
            return false;
        }

        // want to check to see if the item started on or before a given date 
        internal bool HadStartedOnOrBefore(DateTime from)
        {
            // EndDate is ignored here, so an item that has already ended still returns true when
            // its start is not after from.
            if (!_startDate.HasValue)
            {
                return true;
            }

            // else
            if (_startDate.Value.Ticks > from.Ticks)
            {
                return false;
            }
            return true;
        }

        public ChargeItem Copy(bool resetMBS)
        {
            // The owning ChargeItems list creates the new item, so this item must belong to such a
            // list.
            ChargeItem newItem = ((ChargeItems)_dataList).Add();
            newItem.Code = _code;
            newItem.Name = _name;
            newItem.Type = _type;
            // StartDate is copied, but EndDate, CheckCode, Deplete, the stock and material fields
            // and the insurer records are not.
            newItem.StartDate = _startDate;
            newItem.Description = _description;
            newItem.ChargeCategory = _chargeCategory;
            newItem.UserCode = _userCode;
            newItem.Fee = _fee;
            newItem.Subsidy = _subsidy;
            newItem.Subsidised = _subsidised;
            newItem.GST = _gst;
            newItem.GSTPercent = _gstPercent;
            newItem.Operation = _operation;
            newItem.TheatreBand = _theatreBand;
            newItem.Time = _time;
            newItem.LSPNNo = _lspnNo;
            newItem.EquipmentId = _equipmentId;
            newItem.ReferralNotRequired = _referralNotRequired;
            newItem.AllowZero = _allowZero;
            newItem.UserCode = _userCode;
            newItem.MBS = _mbs;
            // MBS is copied first and then cleared when resetMBS is set, so the copy ends with
            // false.
            if (resetMBS)
            {
                newItem.MBS = false;
            }
            newItem.RevenueAccount = _revenueAccount;
            // The copy gets its own rule collection that holds the same BusRule objects.
            newItem.BusRules = CopyBusRules(newItem);
            newItem.TheatreBand = _theatreBand;
            newItem.CodeGroup = _codeGroup;
            // Save gives newItem its database id and writes its rule links before the fee scaler
            // and subsidiser sets are copied onto it.
            newItem.Save();

            _itemFeeScalers.Copy(newItem);
            _itemSubsidisers.Copy(newItem);
            _itemFeeScalersProviders.Copy(this, newItem);
            _itemSubsidisersProviders.Copy(this, newItem);
            // One change notification on the list covers the added item.
            _dataList.DoDataChanged();

            return newItem;
        }

        public ItemBusRules CopyBusRules(ChargeItem newChargeItem)
        {
            // Shallow copy: the rule objects are shared and only the containing list is new.
            // Adding rules to or removing rules from either item's list leaves the other list
            // unchanged.
            ItemBusRules newBusRules = new ItemBusRules(newChargeItem);
            foreach (BusRule busRule in this._busRules.List)
            {
                newBusRules.List.Add(busRule);
            }
            return newBusRules;
        }

        public decimal GetGSTTotal(decimal amount)
        {
            // Turns the percentage into a fraction, so a GSTPercent of 10 becomes 0.1.
            decimal gst = _gstPercent / 100;
            if (_gst == GSTMode.Included)
            {
                // Extracts tax already inside the amount: 110 × 0.1 / 1.1 = 10.00. The result is
                // rounded to cents with Math.Round's default midpoint-to-even rule.
                return Math.Round(amount * gst / (gst + 1), 2);
            }
            if (_gst == GSTMode.AddWhenBilled)
            {
                // Tax to add on top of the amount: 100 × 0.1 = 10.00, rounded to cents.
                return Math.Round(amount * gst, 2);
            }
            // else
            return 0;
        }

        public decimal GetFeeScalerFee(FeeScaler feeScaler, DateTime date, DateTime? birthDate, string gender, bool noRounding = false)
        {
            // Uses the owning list's SelectedProvider, so the result depends on which provider is
            // selected on the list at the time of the call.
            return GetFeeScalerFee(feeScaler, date, birthDate, gender, ((ChargeItems)_dataList).SelectedProvider, noRounding);
        }

        public decimal GetFeeScalerFee(FeeScaler feeScaler, DateTime date, DateTime? birthDate, string gender, Provider provider)
        {
            // Always rounds.
            return GetFeeScalerFee(feeScaler, date, birthDate, gender, provider, false);
        }

        public decimal GetFeeScalerFee(FeeScaler feeScaler, DateTime date, DateTime? birthDate, string gender, Provider provider, bool noRounding)
        {
            // feeScalerToUse holds the most specific dated override found. amount starts as the
            // item's base Fee.
            FeeScaler feeScalerToUse = null;
            decimal amount = _fee;
            if (provider != null)
            {
                // Provider overrides are stored under the provider from ActualChargesProvider, not
                // necessarily the provider that was passed in.
                Provider feeScalerProvider = provider.ActualChargesProvider();

                ItemFeeScalersProvider providerItemFeeScaler = _itemFeeScalersProviders.FindById(feeScalerProvider.Id);
                if (providerItemFeeScaler != null)
                {
                    // Looks for this provider's record for the scaler effective on date. If there
                    // is none, the item-level lookup below runs.
                    feeScalerToUse = providerItemFeeScaler.FindById(feeScaler.Id, date);
                }
            }

            // A scaler based on another one starts from that scaler's fee for this item instead of
            // from Fee. The Id comparison stops a scaler that is based on itself from recursing.
            // The recursive call uses the list's SelectedProvider and rounding, not the provider
            // and noRounding passed here.
            if (feeScaler.BasedOnFeeScalerId > 0 && feeScaler.Id != feeScaler.BasedOnFeeScalerId)
            {
                FeeScaler basedOnfeeScaler = FeeScalers.All.FindById(feeScaler.BasedOnFeeScalerId);
                if (basedOnfeeScaler != null)
                {
                    amount = GetFeeScalerFee(basedOnfeeScaler, date, birthDate, gender);
                }
            }

            // The item-level override is consulted only when the provider set gave nothing.
            if (feeScalerToUse == null)
            {
                feeScalerToUse = _itemFeeScalers.FindById(feeScaler.Id, date);
            }

            if (feeScalerToUse != null)
            {
                // An override with no rules is passed over, and the organisation's scaler rules
                // apply instead. Example: if the based-on scaler yields 80 and the override has no
                // rules, the result is feeScaler.ApplyRules(80, ...).
                if (feeScalerToUse.HasRules())
                {
                    return feeScalerToUse.ApplyRules(amount, birthDate, gender, noRounding);
                }
            }
            return feeScaler.ApplyRules(amount, birthDate, gender, noRounding);
        }

        public decimal GetInsurerFee(Insurer insurer, DateTime date)
        {
            // Stays 0 when no record or matching item is found.
            decimal amount = 0.0M;

            if (insurer != null)
            {
                Insurer insurerToUse = null;

                // Dated record for this insurer. The fee is taken directly from its
                // DefaultRule.Fee and is not derived from the item's Fee.
                insurerToUse = _itemInsurers.FindById(insurer.Id, date);
                if (insurerToUse != null)
                {
                    amount = insurerToUse.DefaultRule.Fee;
                }
            }
            else
            {
                // With no insurer, only type 6 items get a fee. It is the Fee of the type 6 item
                // in ChargeItems.All with the same code that is effective on date, which can be
                // this item itself.
                if (_type == 6)
                {
                    ChargeItem insItem = ChargeItems.All.FindByCodeAndType(this.Code, 6, date);
                    if (insItem != null)
                    {
                        amount = insItem.Fee;
                    }
                }
            }
            return amount;
        }

        public decimal GetInsurerFee1(Insurer insurer, DateTime date)
        {
            // Same dated lookup as GetInsurerFee, but it returns the record's Fee1. A null insurer
            // gives 0, with no type 6 fallback.
            if (insurer != null)
            {
                Insurer insurerToUse = null;

                insurerToUse = _itemInsurers.FindById(insurer.Id, date);
                if (insurerToUse != null)
                {
                    return insurerToUse.Fee1;
                }
            }
            return 0.0M;
        }

        public string GetInsurerProstheses(Insurer insurer, DateTime date)
        {
            // Returns an empty string when the insurer is null or has no record on date. A found
            // record's Prostheses value is returned as stored.
            if (insurer != null)
            {
                Insurer insurerToUse = null;
                insurerToUse = _itemInsurers.FindById(insurer.Id, date);
                if (insurerToUse != null)
                {
                    return insurerToUse.Prostheses;
                }
            }
            return "";
        }

        public Insurer SetInsurerFee(Insurer insurer, decimal amount, decimal amount1, DateTime date)
        {
            // Passes a null prostheses value, which the other overload stores on any record it
            // writes.
            return SetInsurerFee(insurer, amount, amount1, null, date);
        }

        public Insurer SetInsurerFee(Insurer insurer, decimal amount, decimal amount1, string prostheses, DateTime date)
        {
            // Stays null when both amounts already match the current values, since nothing is
            // written in that case.
            Insurer insurerNode = null;
            decimal feeCurrent = GetInsurerFee(insurer, date);
            decimal fee1Current = GetInsurerFee1(insurer, date);
            // The current values come from the two Get methods, so with a null insurer and type 6
            // the fee compares against the same-code item's fee. The write branch dereferences
            // insurer, so it must not be null there.
            if (amount != feeCurrent || fee1Current != amount1)
            {
                insurerNode = _itemInsurers.FindById(insurer.Id, date);
                if (insurerNode == null)
                {
                    // First record for this insurer: it starts on date, copies the insurer's
                    // default percent, scaler and rounding settings, and is saved against this
                    // item's id.
                    insurerNode = _itemInsurers.Add(insurer.Id, insurer.Name, amount);
                    insurerNode.StartDate = date;
                    insurerNode.Fee1 = amount1;
                    insurerNode.Prostheses = prostheses;
                    insurerNode.DefaultRule.Percent = insurer.DefaultRule.Percent;
                    insurerNode.DefaultRule.Scaler = insurer.DefaultRule.Scaler;
                    insurerNode.DefaultRule.Round = insurer.DefaultRule.Round;
                    insurerNode.DefaultRule.RoundTo = insurer.DefaultRule.RoundTo;
                    insurerNode.Save(_id);
                }
                else
                {
                    // A copy of the record effective on date is added with StartDate set to date.
                    // It holds the old values except for the amounts that changed, so the earlier
                    // record stays as it was.
                    Insurer newHistory = insurerNode.Copy(insurerNode);
                    this._itemInsurers.List.Add(newHistory);
                    newHistory.DataList = this._itemInsurers;
                    // Keeps the time of day from date and gives the value an Unspecified Kind.
                    newHistory.StartDate = new DateTime(date.Ticks);

                    if (feeCurrent != amount)
                    {
                        newHistory.DefaultRule.Fee = amount;
                    }

                    if (fee1Current != amount1)
                    {
                        newHistory.Fee1 = amount1;
                    }

                    // Prostheses is overwritten even when only a fee changed.
                    newHistory.Prostheses = prostheses;
                    newHistory.Save(_id);
                    insurerNode = newHistory;
                }
                // Fires only when something was written.
                this.DoDataChanged();
            }
            return insurerNode;
        }

        public decimal GetInsuranceSubsidyFee(Insurer insurer, byte cover, DateTime date)
        {
            // Only type 6 items produce a value. A cover of 1 returns the insurer's dated fee, a
            // cover of 2 returns the fee of the same-code type 6 item on date, and any other cover
            // value returns 0.
            decimal amountInsurer = 0.0M;
            decimal amountSubsidy = 0.0M;
            if (_type == 6)
            {
                amountInsurer = GetInsurerFee(insurer, date);
                if (cover == 1)
                {
                    amountSubsidy = amountInsurer;
                }
                else if (cover == 2)
                {
                    ChargeItem insItem = ChargeItems.All.FindByCodeAndType(this.Code, 6, date);
                    if (insItem != null)
                    {
                        amountSubsidy = insItem.Fee;
                    }
                }
            }
            return amountSubsidy;
        }

        public string GetPrivateFeeScales(FeeScaler feeScaler, DateTime date)
        {
            // The provider-level PrivateFeeScale wins when it is non-empty. An empty or absent one
            // falls through to the item-level record, and when both are absent the result is an
            // empty string.
            string privateScale = "";
            FeeScaler feeScalerToUse = null;
            // Requires this item to belong to a ChargeItems list.
            Provider provider = ((ChargeItems)_dataList).SelectedProvider;
            if (provider != null)
            {
                ItemFeeScalersProvider providerItemFeeScaler = _itemFeeScalersProviders.FindById(provider.ActualChargesProvider().Id);
                if (providerItemFeeScaler != null)
                {
                    feeScalerToUse = providerItemFeeScaler.FindById(feeScaler.Id, date);
                    if (feeScalerToUse != null)
                    {
                        privateScale = feeScalerToUse.PrivateFeeScale ?? "";
                    }
                }
            }
            if (privateScale == "")
            {
                feeScalerToUse = _itemFeeScalers.FindById(feeScaler.Id, date);
                if (feeScalerToUse != null)
                {
                    privateScale = feeScalerToUse.PrivateFeeScale ?? "";
                }
            }
            return privateScale;
        }

        public string GetSubsidiserScales(Subsidiser subsidiser, DateTime date)
        {
            // Same provider-then-item precedence as GetPrivateFeeScales, but the provider set is
            // looked up by the selected provider's own Id rather than by ActualChargesProvider.
            string privateScale = "";
            Subsidiser subsidiserToUse = null;
            Provider provider = ((ChargeItems)_dataList).SelectedProvider;
            if (provider != null)
            {
                ItemSubsidisersProvider providerItemSubsidiser = _itemSubsidisersProviders.FindById(provider.Id);
                if (providerItemSubsidiser != null)
                {
                    subsidiserToUse = providerItemSubsidiser.FindById(subsidiser.Id, date);
                    if (subsidiserToUse != null)
                    {
                        privateScale = subsidiserToUse.PrivateFeeScale ?? "";
                    }
                }
            }
            if (privateScale == "")
            {
                subsidiserToUse = _itemSubsidisers.FindById(subsidiser.Id, date);
                if (subsidiserToUse != null)
                {
                    privateScale = subsidiserToUse.PrivateFeeScale ?? "";
                }
            }
            return privateScale;
        }

        public FeeScaler SetFeeScalerFee(FeeScaler feeScaler, decimal amount, DateTime date)
        {
            // newRecord marks records created by this call, which are the only ones given a start
            // date below.
            bool newRecord = false;
            FeeScaler feeScalerNode = null;

            // The effective fee is read before any change, with no birth date or gender, so age
            // and gender rules play no part. It is used to skip rewriting the rule when amount
            // already equals it.
            decimal feeScalerCurrentFee = GetFeeScalerFee(feeScaler, date, null, null);

            Provider provider = ((ChargeItems)_dataList).SelectedProvider;
            // With a selected provider, the override goes into that provider's set, and the set is
            // created if it does not exist. Otherwise it goes into the item-level set.
            if (provider != null)
            {
                ItemFeeScalersProvider providerItemFeeScaler = _itemFeeScalersProviders.FindById(provider.ActualChargesProvider().Id);
                if (providerItemFeeScaler == null)
                {
                    feeScalerNode = _itemFeeScalersProviders.Add(provider.ActualChargesProvider(), feeScaler.Id, feeScaler.Name, amount);
                    newRecord = true;
                }
                else
                {
                    // A record effective on date is edited in place rather than copied, so it
                    // keeps its own StartDate.
                    feeScalerNode = providerItemFeeScaler.FindById(feeScaler.Id, date);
                    if (feeScalerNode == null)
                    {
                        feeScalerNode = providerItemFeeScaler.Add(feeScaler.Id, feeScaler.Name, amount);
                        newRecord = true;
                    }
                }
            }
            else
            {
                feeScalerNode = _itemFeeScalers.FindById(feeScaler.Id, date);
                if (feeScalerNode == null)
                {
                    feeScalerNode = _itemFeeScalers.Add(feeScaler.Id, feeScaler.Name, amount);
                    newRecord = true;
                }
            }

            if (newRecord)
            {
                // Only new records take date as their start.
                feeScalerNode.StartDate = new DateTime(date.Ticks);
            }

            // Example: with an effective fee of 80 and an amount of 80, the rule is left untouched
            // but the node is still saved.
            if (amount != feeScalerCurrentFee)
            {
                feeScalerNode.DefaultRule.SetRule(amount);
            }
            // The save goes to the item-level set or to the charging provider's set, matching
            // where the node was found or added.
            if (provider == null)
            {
                feeScalerNode.Save(this);
            }
            else
            {
                feeScalerNode.Save(this, (Provider)provider.ActualChargesProvider());
            }
            this.DoDataChanged();
            return feeScalerNode;
        }

        public FeeScaler SetHealthFundImportFee(FeeScaler feeScaler, decimal amount, DateTime date)
        {
            // Uses FindByIdAndExactStartDate for the existing record. If none is returned, a new
            // one is added starting at date.Date, without the time of day. The rule is then set
            // unconditionally. Only the item-level set is written, whichever provider is selected.
            FeeScaler feeScalerNode = _itemFeeScalers.FindByIdAndExactStartDate(feeScaler.Id, date);
            if (feeScalerNode == null)
            {
                feeScalerNode = _itemFeeScalers.Add(feeScaler.Id, feeScaler.Name, amount);
                feeScalerNode.StartDate = date.Date;
            }

            feeScalerNode.DefaultRule.SetRule(amount);
            feeScalerNode.Save(this);

            this.DoDataChanged();
            return feeScalerNode;
        }

        public decimal GetSubsidiserSubsidy(Subsidiser subsidiser, DateTime date, DateTime? birthDate, string gender, bool noRounding=false, bool bulkBilled =false)
        {
            // A null subsidiser gives no subsidy.
            if (subsidiser == null)
                return 0.0M;

            decimal fee = _fee;
            // The subsidy base is the item's fee under the subsidiser's fee scaler when that
            // scaler exists, and the raw Fee otherwise.
            FeeScaler feeScaler = FeeScalers.All.FindById(subsidiser.FeeScalerId);

            if(feeScaler != null)
            {
                fee = GetFeeScalerFee(feeScaler, date, birthDate, gender, noRounding);
            }

            // Continues with the list's SelectedProvider.
            return GetSubsidiserSubsidy(fee, subsidiser, date, birthDate, gender, ((ChargeItems)_dataList).SelectedProvider, noRounding,bulkBilled);
        }

        public decimal GetSubsidiserSubsidy(decimal fee, Subsidiser subsidiser, DateTime date, DateTime? birthDate, string gender, Provider provider)
        {
            // Always rounds and is never bulk billed.
            return GetSubsidiserSubsidy(fee, subsidiser, date, birthDate, gender, provider, false, false);
        }
        /// <summary>
        /// Takes the most specific dated subsidiser override, from the provider set and then the
        /// item set. If that override has rules, their result is returned at once, so the special
        /// cases further down apply only when the organisation's own rules are used.
        /// </summary>
        public decimal GetSubsidiserSubsidy(decimal fee, Subsidiser subsidiser, DateTime date, DateTime? birthDate, string gender, Provider provider, bool noRounding, bool bulkBilled = false)
        {
            //NOTE: subsidiser maybe null so we just need to setup amount to not bill or client amount
            if (subsidiser == null)
                return 0.0M;

            Subsidiser subsidiserToUse = null;

            if (provider != null)
            {
                // The provider set is keyed by ActualChargesProvider, as in GetFeeScalerFee.
                ItemSubsidisersProvider subsidiserProvider = _itemSubsidisersProviders.FindById(provider.ActualChargesProvider().Id);
                if (subsidiserProvider != null)
                {
                    subsidiserToUse = subsidiserProvider.FindById(subsidiser.Id, date);
                }
            }

            if (subsidiserToUse == null)
            {
                subsidiserToUse = _itemSubsidisers.FindById(subsidiser.Id, date);
            }

            if (subsidiserToUse != null)
            {
                if (subsidiserToUse.HasRules())
                {
                    return subsidiserToUse.ApplyRules(fee, birthDate, gender, noRounding);
                }
            }

            // Baseline subsidy: the subsidiser's own rules applied to fee.
            decimal amount = subsidiser.ApplyRules(fee, birthDate, gender, noRounding);

            // Applies only when all of these hold: the code is not 61369, the raw category is "5",
            // the charge is bulk billed, the subsidiser name does not contain "hospital" in any
            // case, and its short code does not start with DVA. The amount is then recomputed from
            // the item's own Fee, not from the fee argument.
            if(_code != "61369" && _category == "5" && bulkBilled && !subsidiser.Name.ToString().ToLower().Contains("hospital") && !subsidiser.ShortCode.StartsWith("DVA"))
            {
                amount = MagneticResonanceImagingFee(_fee, noRounding);
            }
            else if (subsidiser.ShortCode == "MSTD" || subsidiser.ShortCode == "MHOSP" )
            {
                // For short codes MSTD and MHOSP, the MBSValue effective on date can raise the
                // subsidy. If there is no MBSValue for that date, the baseline amount stands.
                MBSValue mBSValue = MBSValues.All.FindByDate(date);
                if (mBSValue != null)
                {
                    // Builds a comma-delimited list for whole-token matching. "100~200\r\n~300"
                    // becomes ",100,200,300,", so the code "20" does not match inside "200".
                    string fullySubsidisedCodes = mBSValue.FullySubsidisedCodes.Replace("\r\n", "");
                    fullySubsidisedCodes = "," + fullySubsidisedCodes.Replace("~", ",") + ",";
                    if (fullySubsidisedCodes.Contains("," + _code + ","))
                    {
                        // A listed code is subsidised at the full Fee.
                        amount = _fee;
                    }
                    else
                    {
                        //Only for Mutual States we check the gap limit
                        if (subsidiser.ShortCode == "MSTD")
                        {
                            // For MSTD the gap between Fee and subsidy is capped. Fee 200, subsidy
                            // 150 and MaxGap 30 give a gap of 50, so the subsidy becomes 170.
                            // MHOSP does not get this cap.
                            if (_fee - amount > mBSValue.MaxGap)
                            {
                                amount = _fee - mBSValue.MaxGap;
                            }
                        }
                    }
                }
            }
            return amount;
        }

        private decimal MagneticResonanceImagingFee(decimal fee, bool noRounding)
        {
            // Group "I5" and noRounding both return the fee rounded to cents. Otherwise, 95
            // percent of the fee is rounded up to the next 5 cents: 100.03 × 0.95 = 95.0285, then
            // × 100 / 5 = 1900.57, ceiling 1901, then × 5 / 100 = 95.05.
            decimal decAmount = 0;

            if(_group.ToString() == "I5")
            {
                decAmount = Math.Round(fee, 2);
            }
            else
            {
                if (noRounding)
                {
                    //don't round, billing does the rounding !
                    decAmount = Math.Round(fee, 2);
                }
                else
                {
                    // to round the fee up to the nearest 5 cents
                    decAmount = (decimal)((decimal.Ceiling((fee * 0.95M) * 100 / 5)) * 5 / 100);
                }
            }

            return decAmount;
        }

        public decimal GetSubsidiserSubsidy(decimal fee, Subsidiser subsidiser, DateTime date, DateTime? birthDate, string gender)
        {
            // Uses the list's SelectedProvider, with rounding on and no bulk billing.
            return GetSubsidiserSubsidy(fee, subsidiser, date, birthDate, gender, ((ChargeItems)_dataList).SelectedProvider);
        }
        public Subsidiser SetSubsidiserSubsidy(Subsidiser subsidiser, decimal amount, DateTime date)
        {
            bool newRecord = false;
            Subsidiser subsidiserNode = null;

            // Works like SetFeeScalerFee. The current subsidy, read with no age, no gender and no
            // bulk billing, decides whether the rule is rewritten, and a record found for date is
            // edited in place.
            decimal subsidiserCurrentAmount = GetSubsidiserSubsidy(subsidiser, date, null, null);
            Provider provider = ((ChargeItems)_dataList).SelectedProvider;
            if (provider != null)
            {
                // Per-provider records go under ActualChargesProvider, and a new provider set is
                // created when none exists.
                ItemSubsidisersProvider providerItemSubsidiser = _itemSubsidisersProviders.FindById(provider.ActualChargesProvider().Id);
                if (providerItemSubsidiser == null)
                {
                    subsidiserNode = _itemSubsidisersProviders.Add(provider.ActualChargesProvider(), subsidiser.Id, subsidiser.Name, amount);
                    newRecord = true;

                }
                else
                {
                    subsidiserNode = providerItemSubsidiser.FindById(subsidiser.Id, date);
                    if (subsidiserNode == null)
                    {
                        subsidiserNode = providerItemSubsidiser.Add(subsidiser.Id, subsidiser.Name, amount);
                        newRecord = true;

                    }
                }
            }
            else
            {
                subsidiserNode = _itemSubsidisers.FindById(subsidiser.Id, date);
                if (subsidiserNode == null)
                {
                    subsidiserNode = _itemSubsidisers.Add(subsidiser.Id, subsidiser.Name, amount);
                    newRecord = true;
                }
            }

            if (newRecord)
            {
                Subsidiser itemSubisdiserdDef;
                if (provider != null)
                {
                    itemSubisdiserdDef = _itemSubsidisersProviders.FindById(provider.ActualChargesProvider().Id).FindFirst(subsidiser.Name);
                }
                else
                {
                    itemSubisdiserdDef = _itemSubsidisers.FindFirst(subsidiser.Name);
                }
                // Only new records get date as their start.
                subsidiserNode.StartDate = new DateTime(date.Ticks);
            }

            // Matching amounts skip the rule change, but the node is still saved and DoDataChanged
            // still fires.
            if (amount != subsidiserCurrentAmount)
            {
                subsidiserNode.DefaultRule.SetRule(amount);
            }
            if (provider == null)
            {
                subsidiserNode.Save(this);
            }
            else
            {
                subsidiserNode.Save(this, (Provider)provider.ActualChargesProvider());
            }
            this.DoDataChanged();
            return subsidiserNode;
        }
        
        public bool IsConsultationCode
        {
            
            get
            {
                int checkCodeInt;
                // Parses CheckCode, not UserCode or Code. A non-numeric or empty CheckCode is
                // never a consultation code, while any number up to 10816 counts, including zero
                // and negatives.
                if (Int32.TryParse(CheckCode, out checkCodeInt))
                {
                    if (checkCodeInt <= 10816)
                    {
                        return true;
                    }
                }
                return false;
            }
        }


        public bool IsNotConsultationCode
        {           
            get
            {
                int checkCodeInt;
                if (Int32.TryParse(CheckCode, out checkCodeInt))
                {
                    // Four inclusive bands. Numbers between them, such as 12600 or 10900, count as
                    // neither a consultation nor a non-consultation code by these two properties.
                    if ((checkCodeInt >= 11000 && checkCodeInt <= 12533)
                        || (checkCodeInt >= 13020 && checkCodeInt <= 51318)
                        || (checkCodeInt >= 51700 && checkCodeInt <= 53460)
                        || (checkCodeInt >= 75001 && checkCodeInt <= 75854))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsPathology(DateTime date)
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            // A code that does not parse, such as "A001", leaves val at 0, so it matches only a
            // range that includes 0.
            Int32.TryParse(code, out val);

            // The range comes from the MBSValue effective on date. When there is none, the method
            // returns false.
            MBSValue mbsValue = MBSValues.All.FindByDate(date);
            if (mbsValue != null)
            {
                if (val >= mbsValue.PathMin && val <= mbsValue.PathMax)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsRadiology(DateTime date)
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            MBSValue mbsValue = MBSValues.All.FindByDate(date);
            if (mbsValue != null)
            {
                // Radiology uses the DiagMin to DiagMax range of the dated MBSValue, inclusive.
                if (val >= mbsValue.DiagMin && val <= mbsValue.DiagMax)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsDiagProcedure(DateTime date)
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            MBSValue mbsValue = MBSValues.All.FindByDate(date);
            if (mbsValue != null)
            {
                // Uses the second diagnostic range, DiagMin2 to DiagMax2, of the dated MBSValue.
                if (val >= mbsValue.DiagMin2 && val <= mbsValue.DiagMax2)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsRadiationOncology(DateTime date)
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // A fixed range that does not depend on date. It is the same range as IsImagingGroupA.
            if (val >= 15000 && val <= 15850)
            {
                return true;
            }
            return false;
        }


        public bool IsLSPNRequired(DateTime date)
        {
            // True for either check, so the radiology part needs an MBSValue for date while the
            // oncology range does not.
            return IsRadiology(date) || IsRadiationOncology(date);
        }

        public bool IsOpticalServices(DateTime date)
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // A fixed inclusive range that does not depend on date.
            if (val >= 10900 && val <= 10943)
            {
                return true;
            }
            return false;
        }

        public bool IsAnaestheticTimeBased(DateTime date)
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            // Compares the chosen code as text with no parsing, so only these exact,
            // case-sensitive strings match.
            if (code == "A001" || code == "A002" || code == "A004" || code == "A006" ||    code == "A007"
                )
            {
                return true;
            }
            return false;
        }
        public bool IsEmergencyAnaesthetic()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // 25025 is also a member of IsAnaestheticGroupI.
            if (val == 25025)
            {
                return true;
            }
            return false;
        }

        public bool IsAnaestheticGroupA()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // An inclusive range plus two single codes.
            if (((val >= 17610 && val <= 17690) || val == 14280) || (val == 14283))
            {
                return true;
            }
            return false;
        }

        public bool IsAnaestheticGroupB()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // Inclusive range. The anaesthetic group checks are independent, so callers decide
            // precedence where groups share codes.
            if (val >= 18213 && val <= 18298)
            {
                return true;
            }
            return false;
        }

        public bool IsAnaestheticGroupC()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // Two ranges and three single codes.
            if ((val >= 20100 && val <= 21997) || (val >= 22900 && val <= 22905) || (val == 22060) || (val == 25200) || (val == 25205))
            {
                return true;
            }
            return false;
        }

        public bool IsAnaestheticGroupD()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            if (val >= 23010 && val <= 24136)
            {
                return true;
            }
            return false;
        }

        public bool IsAnaestheticGroupE()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // Adjoins groups F and G, which are single codes just above this range.
            if (val >= 25000 && val <= 25010)
            {
                return true;
            }
            return false;
        }

        public bool IsAnaestheticGroupF()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            if (val == 25015 || val == 25014)
            {
                return true;
            }
            return false;
        }

        public bool IsAnaestheticGroupG()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            if (val == 25020)
            {
                return true;
            }
            return false;
        }

        public bool IsAnaestheticGroupH()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // && binds tighter than ||, so this means three alternatives: 22002 to 22051, 22065 to
            // 22075, or exactly 25055.
            if (val >= 22002 && val <= 22051 || val >= 22065 && val <= 22075 || val == 25055)
            {
                return true;
            }
            return false;
        }

        public bool IsAnaestheticGroupI()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // Four single codes.
            if (val == 25025 || val == 25030 || val == 25050 || val == 25013)
            {
                return true;
            }
            return false;
        }

        public bool IsImagingGroupA()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            if ((val >= 15000 && val <= 15850))
            {
                return true;
            }
            return false;
        }

        public bool IsImagingGroupB()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // Ends at 63000, and group D starts at 63001, so the two adjoin without overlapping.
            if (val >= 55028 && val <= 63000)
            {
                return true;
            }
            return false;
        }

        public bool IsImagingGroupC()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // Lies between group D, which ends at 63490, and group E, which starts at 63498.
            if (val >= 63491 && val <= 63497)
            {
                return true;
            }
            return false;
        }

        public bool IsImagingGroupD()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            if (val >= 63001 && val <= 63490)
            {
                return true;
            }
            return false;
        }

        public bool IsImagingGroupE()
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            if (val >= 63498 && val <= 64991)
            {
                return true;
            }
            return false;
        }

        public bool IsEFTConsultation(DateTime date)
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // Matched on the numeric value, so "0110" also matches 110.
            if (val == 110 || val == 116 || val == 132 || val == 133)
            {
                return true;
            }
            return false;
        }

        public bool IsEFTBloodTest(DateTime date)
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // Six single codes. Non-numeric codes parse to 0 and never match.
            if (val == 66551 || val == 66500 || val == 66503 || val == 66506 || val == 66509 || val == 66512)
            {
                return true;
            }
            return false;
        }

        public bool IsEFTOther(DateTime date)
        {
            //check if the user code is given, if not check the code itself.
            string code = this._userCode != "" ? this._userCode : this._code;

            int val;
            Int32.TryParse(code, out val);

            // Three consecutive codes.
            if (val == 11700 || val == 11701 || val == 11702)
            {
                return true;
            }
            return false;
        }

        public bool HasClaimBusinessRule(FeeScaler feeScaler)
        {
            //Check Item Business Rule

            foreach (BusRule busRule in _busRules.List)
            {
                // Item rules are checked first, and the first claim rule returns true. Scaler
                // rules are checked only when feeScaler is given.
                if (busRule.IsClaim()) return true;
            }

            //Check Fee Scaler Business Rule
            if (feeScaler != null)
            {
                foreach (FinancialOrganisationRule financialOrganizationRule in feeScaler.FinancialOrganisationRules.List)
                {
                    // Organisation rules with no BusRule attached are skipped.
                    if (financialOrganizationRule.BusRule != null)
                    {
                        if (financialOrganizationRule.BusRule.IsClaim()) return true;
                    }
                }
            }
            return false;
        }

        public bool HasShouldHaveAnInjury(FeeScaler feeScaler)
        {
            //Check Item Business Rule
            foreach (BusRule busRule in _busRules.List)
            {
                // Same order as HasClaimBusinessRule: item rules first, then the scaler's
                // organisation rules.
                if (busRule.IsShouldHaveAnInjury()) return true;
            }

            //Check Fee Scaler Business Rule
            if (feeScaler != null)
            {
                foreach (FinancialOrganisationRule financialOrganizationRule in feeScaler.FinancialOrganisationRules.List)
                {
                    if (financialOrganizationRule.BusRule != null)
                    {
                        if (financialOrganizationRule.BusRule.IsShouldHaveAnInjury()) return true;
                    }
                }
            }
            return false;
        }

        public bool CheckForProcedureCodesBusinessRule()
        {
            foreach (BusRule busRule in _busRules.List)
            {
                // Matches the rule's Class text case-insensitively by upper-casing it.
                if (busRule.Class.ToUpper() == "BUSRULEAUSPROCCODES")
                {
                    return true;
                }
            }
            return false;
        }

        public bool CheckForMultipleUltrasoundServicesSiteBusinessRule()
        {
            foreach (BusRule busRule in _busRules.List)
            {
                // Exact match on this upper-cased class text.
                if (busRule.Class.ToUpper() == "BUSRULULTRASOUNDSERVICESSITE")
                {
                    return true;
                }
            }
            return false;
        }

        public string CheckForMultipleAttendanceRules()
        {
            // Returns a fixed comma-separated detail string for the listed codes and an empty
            // string for any other code. Codes are compared as text after choosing UserCode over
            // Code. The first field of "92" starts with $, unlike the other first fields, so
            // callers reading that field must handle it.
            string code = this._userCode != "" ? this._userCode : this._code;
            string details = "";
            switch (code)
            {
                case "4":
                    details = "3,24.05,1.80";
                    break;
                case "13":
                    details = "3,24.05,1.80";
                    break;
                case "19":
                    details = "3,24.05,1.80";
                    break;
                case "20":
                    details = "3,43.25,3.10";
                    break;
                case "24":
                    details = "23,24.05,1.80";
                    break;
                case "25":
                    details = "23,24.05,1.80";
                    break;
                case "33":
                    details = "23,24.05,1.80";
                    break;
                case "35":
                    details = "23,43.25,3.10";
                    break;
                case "37":
                    details = "36,24.05,1.80";
                    break;
                case "38":
                    details = "36,24.05,1.80";
                    break;
                case "40":
                    details = "36,24.05,1.80";
                    break;
                case "43":
                    details = "36,43.25,3.10";
                    break;
                case "47":
                    details = "44,24.05,1.80";
                    break;
                case "48":
                    details = "44,24.05,1.80";
                    break;
                case "51":
                    details = "44,43.25,3.10";
                    break;
                case "92":
                    details = "$8.50,27.95,1.25";
                    break;
                //5000 series
                case "5003":
                    details = "5000,24.05,1.80";
                    break;
                case "5010":
                    details = "5000,43.25,3.10";
                    break;
                case "5023":
                    details = "5020,24.05,1.80";
                    break;
                case "5028":
                    details = "5020,43.25,3.10";
                    break;
                case "5043":
                    details = "5040,24.05,1.80";
                    break;
                case "5046":
                    details = "5040,24.05,1.80";
                    break;
                case "5049":
                    details = "5040,43.25,3.10";
                    break;
                case "5063":
                    details = "5060,24.05,1.80";
                    break;
                case "5064":
                    details = "5060,24.05,1.80";
                    break;
                case "5067":
                    details = "5067,43.25,3.10";
                    break;
                default:
                    details = "";
                    break;
            }
            return details;
        }

        public string CheckForTimeBasedRules()
        {
            // Only code 18219 has a detail string here. Every other code returns an empty string.
            string code = this._userCode != "" ? this._userCode : this._code;
            string details = "";
            switch (code)
            {
                case "18219":
                    details = "18216,17.60,60,15";
                    break;
                default:
                    details = "";
                    break;
            }
            return details;
        }

        public bool CheckForAssistantsRule()
        {
            // Same class-text scan as the other Check methods.
            foreach (BusRule busRule in _busRules.List)
            {
                if (busRule.Class.ToUpper() == "BUSRULEASSISTANTS")
                {
                    return true;
                }
            }
            return false;
        }

        public bool CheckForAssistInDescription()
        {
            // A null name or description is treated as empty. The match needs "ASSIST." with the
            // trailing dot, in any case.
            string name = "";
            if (this._name != null)
            {
                name = this._name.ToUpper();
            }
            string description = "";
            if (this._description != null)
            {
                description = this._description.ToUpper();
            }
            return name.Contains("ASSIST.") || description.Contains("ASSIST.");
        }

        public bool CheckForFacilityFeeUninsured()
        {
            // Case-insensitive match on the rule's class text.
            foreach (BusRule busRule in _busRules.List)
            {
                if (busRule.Class.ToUpper() == "BUSRULEFACILITYFEEUNINSURED")
                {
                    return true;
                }
            }
            return false;
        }

        public bool CheckForRadiologyFeeRule()
        {
            // Case-insensitive match on the rule's class text.
            foreach (BusRule busRule in _busRules.List)
            {
                if (busRule.Class.ToUpper() == "BUSRULERADIOLOGYFEERULES")
                {
                    return true;
                }
            }
            return false;
        }


        public void Reset(string user)
        {
            "exec dbo.financialitemreset"
            .with("", _id, user);
            // Once the stored procedure has run for this id and user, the in-memory rule, fee
            // scaler, subsidiser and provider lists are emptied to match. The insurer records stay
            // in memory.
            _busRules.List.Clear();
            _itemFeeScalers.List.Clear();
            _itemSubsidisers.List.Clear();
            _itemFeeScalersProviders.List.Clear();
            _itemSubsidisersProviders.List.Clear();
            this.DoDataChanged();
        }

        public override void Save()
        {
            // Order of steps: save the item row, whose first result column becomes _id (0 is sent
            // for a new item); then delete and re-insert every rule link using that id; then run
            // UpdateMatFac. The rule links must follow the row save so that a new item already has
            // its id.
            String tempCode = this._code;

            // The saved code drops everything from the first "(" onwards, so "12345 (old)" is
            // saved as "12345". Because the test is IndexOf > 0, a code that starts with "(" or
            // has no "(" is saved whole.
            if (_code.IndexOf("(") > 0)
            {
                tempCode = _code.Remove(_code.IndexOf("(")).Trim();
            }

            /// SAVE ITEM
            "exec dbo.financialchargeitemsave @id, @type, @code, @name, @description, @categoryid, @usercode, @fee, @subsidy, @subsidised, @gst, @gstpercent, @operation, @time, @revenueid, @lspnno, @equipmentid, @refnotreqd, @allowzero, @mbs, @startdate, @enddate, @status, @codegroup, @username, @deplete"
            .with("@id int, @type varchar(max), @code varchar(max), @name varchar(300), @description varchar(2000), @categoryid int, @usercode varchar(max), @fee decimal(10,2), @subsidy decimal(10,2), @subsidised tinyint, @gst tinyint, @gstpercent decimal(10,2), @operation tinyint, @time int, @revenueid int, @lspnno int, @equipmentid int, @refnotreqd tinyint, @allowzero tinyint, @mbs tinyint, @startdate datetime, @enddate datetime, @status tinyint, @codegroup varchar(max), @username varchar(max), @deplete tinyint",
                (r) => _id = (int?)r.GetValue(0),
                _id.HasValue ? _id.Value : 0, _type, tempCode, _name, _description, _chargeCategory, this._userCode, _fee, _subsidy,
                _subsidised, _gst, _gstPercent, _operation, _time, _revenueAccount, _lspnNo, _equipmentId, _referralNotRequired,
                _allowZero, _mbs, _startDate, _endDate, _status, _codeGroup, DatabaseConnector.UserName, _deplete ? 1 : 0);


            //clear the business rules 
            "dbo.financialitembusrulesclear @itemid"
                .with("@itemid int", _id);

            // save business rules
            foreach (BusRule busRule in _busRules.List)
            {
                "dbo.financialitembusrulesave @itemid, @busruleid"
                    .with("@itemid int, @busruleid int", _id, busRule.Id);
            }

            /// SAVE MATERIAL ITEMS
            UpdateMatFac();
        }

        /// <summary>
        /// Writes the material-facility link only for types 4 and 5 with a Facility set, and takes
        /// the first returned column as MatfacId. _id.Value and _facility.Id.Value require both the
        /// item and the unit to have ids.
        /// </summary>
        private void UpdateMatFac()
        {
            // make sure the item type is material or prosthesis
            if (_type == 4 || _type == 5)
            {
                // make sure the material item detail object has a facility in it
                if (_facility != null)
                {
                    // business rules for saving material item details
                    "exec dbo.addmaterialfacility @materialid, @faclityid, @user, @supplier, @orderquantity, @orderlevel, @discontinue"
                    .with("@materialid int, @faclityid int, @user varchar(20), @supplier int, @orderquantity int, @orderlevel int, @discontinue tinyint",
                        (r) => _matfacId = (int)r.GetValue(0),
                        _id.Value, _facility.Id.Value, DatabaseConnector.UserName, _defaultSupplier, _orderQuantity, _orderlevel, _discontinued);
                }
            }
        }

        /// <summary>
        /// Add an item to the unit (if a material or prosthesis,
        // if no facility is set, chooses the first root unit) and look it up so 
        // _actualstock, _stocklevel and _facility are updated
        /// </summary>
        public bool AddItemToADefaultUnit(int? preferredUnitId)
        {
            // With a positive preferredUnitId, only the matching unit is chosen, and no match
            // leaves this null. Without one, a unit named "stock one" in any case wins. Failing
            // that, this ends as the last unit enumerated, because it is overwritten on every
            // pass.
            Unit targetUnit = null;
            foreach (Unit u in StockRooms.All)
            {
                if (preferredUnitId != null && preferredUnitId > 0)
                {
                    if (u.Id == preferredUnitId.Value)
                    {
                        targetUnit = u;
                        break; // that's the one we were after
                    }
                    // else not -- keep looking
                }
                else
                {
                    // otherwise we'll take the first one
                    // unless we find one called Stock One
                    if (string.Compare(u.Name, "stock one", true) == 0)
                    {
                        targetUnit = u;
                        break;
                    }
                    targetUnit = u;
                }
            }
            if (targetUnit != null)
            {
                // When LoadMaterial does not load a link for this unit, the unit becomes Facility
                // and a link is written. Either way the list is refreshed and true is returned.
                if (!ChargeItems.All.LoadMaterial(this, targetUnit.Id))
                {
                    _facility = targetUnit;
                    UpdateMatFac();
                }
                ChargeItems.All.Refresh();
                return true;
            }
            // False only when no unit qualifies.
            return false;
        }

        /// <summary>
        /// Add a child stock room (bookable = false) under the specified unit and
        /// add this item to that unit
        /// </summary>
        public bool AddStockRoom(int parentFacilityId)
        {
            // A parentFacilityId that is not positive returns false without any call. The callback
            // runs once per returned row and takes the new unit's id from column 0. Stock rooms
            // are refreshed before the item is added, so the new unit can be found. True means a
            // row came back, whatever AddItemToADefaultUnit returned.
            bool becameTrue = false;

            if (parentFacilityId > 0)
            {
                "exec dbo.addfacilityunit @id, @bookable".with("@id int, @bookable tinyint",
                    (r =>
                        {
                            StockRooms.All.Refresh();
                            AddItemToADefaultUnit((int)r.GetValue(0));
                            becameTrue = true;
                        }), parentFacilityId, 0);
            }

            return becameTrue;
        }

        /// <summary>
        /// Serialises a new ItemFeeScalersProvider, ItemFeeScalerProvider
        /// ItemSubsidisersProvider and ItemSubsidiserProvider
        /// </summary>
        /// <param name="UserCode"></param>
        /// <param name="Start"></param>
        /// <param name="Type"></param>
        /// <param name="fee"></param>
        /// <param name="ItemRate"></param>
        public void SaveItem(String UserCode, DateTime? Start, int? Type, double fee, string ItemRate)
        {
            "accupdatebyusercode @usercode, @start, @type, @fee, @rate"
            .with("@usercode varchar(6), @start datetime, @type int, @fee decimal (7,2), @rate varchar(4)", UserCode, Start, Type, fee, ItemRate);
        }

        public void UpdateStockLevel(decimal newStockLevel)
        {
            "exec dbo.updatestocklevel @matfacid, @stocklevel, @user".with(
                "@matfacid int, @stocklevel decimal(10,2), @user varchar(50)",
                _matfacId, newStockLevel, DatabaseConnector.UserName);

            // Needs MatfacId to hold a value, both for the stored procedure and for this entry.
            StockEntry newEntry = StockEntries.New(this, _matfacId.Value, StockType.Adjustment);
            // The adjustment is the new level minus the cached level, so stock of 12 set to 9
            // records −3. This method does not change _stocklevel itself.
            newEntry.Quantity = newStockLevel - _stocklevel;
            newEntry.Notes = "Stock taking Adjustment";
            newEntry.PackSize = 0;
            newEntry.Save();
        }

        public Units GetAllMyStockRooms()
        {
            // Collects the distinct units linked to this item with status below 2, resolved
            // through StockRooms.All.
            Units result = new Units(null);
            @"select distinct [fk_facility_facilityid] from dbo.u_materialitem_facility where [status] < 2 and [fk_item_itemid] = @id"
            .with("@id int", (r) =>
            {
                result.Add(StockRooms.All.FindById(r.to<int>("fk_facility_facilityid")));
            }
           , _id);

            return result;
        }

        /// <summary>
        /// Loads stock fields for one unit, then checks quantityCharged against them. The provider
        /// needs both a hospital id and a practice with an id; otherwise a dialog is shown and
        /// false is returned. True means charging may go ahead, including after low-stock warnings.
        /// </summary>
        public bool CheckStockAvailable(Provider chargingDoctor, decimal quantityCharged)
        {
            // we saved a material item and want it to immediately reflect the altered stock levels
            // let's first figure out which stock unit the charging doctor is using
            if (chargingDoctor.HospitalId != null && chargingDoctor.HospitalId > 0
                && chargingDoctor.Practice != null && chargingDoctor.Practice.Id != null)
            {
                // Choosing the unit: if none is linked yet, the default unit is used; if one is
                // linked, that unit is used; if several are linked, only those under the doctor's
                // practice are considered.
                Units chargedFrom = GetAllMyStockRooms();

                if (chargedFrom.Count == 0)
                {
                    // never been charged before -- add it
                    if (!AddItemToADefaultUnit(null))
                    {
                        // no stock rooms at all!
                        return false;
                    }
                    // Reloads the stock fields from the unit now held in Facility.
                    ChargeItems.All.LoadMaterial(this, _facility.Id);
                }
                else
                {
                    // if it has been charged to one of the doctor's stock rooms, use that
                    // else we add it under the practice
                    if (chargedFrom.Count == 1)
                    {
                        // only one - use this
                        ChargeItems.All.LoadMaterial(this, chargedFrom[0].Id);
                    }
                    else
                    {
                        Units doctorUnits = new Units(null);
                        // Keeps units whose parent facility is the charging doctor's practice.
                        // Units with no parent are left out.
                        foreach (Unit u in chargedFrom.Cast<Unit>().Where(u => u.FacilityParent != null).Where(u => u.FacilityParent.Id == chargingDoctor.Practice.Id.Value))
                        {
                            doctorUnits.Add(u);
                        }

                        switch (doctorUnits.Count)
                        {
                            // With no unit under the practice, a new stock room is created under
                            // it and the item is added there. If that fails, a message is shown
                            // and false is returned.
                            case 0:
                                // no doctor units
                                if (!AddStockRoom(chargingDoctor.Practice.Id.Value))
                                {
                                    Dialog.OK("This item is not currently available at any provider's locations." + Environment.NewLine
                                    + "Please update stock via Setup >> Stock", "Stock");

                                    return false;
                                }
                                ChargeItems.All.LoadMaterial(this, _facility.Id);
                                break;

                            case 1:
                                // only one - use this
                                ChargeItems.All.LoadMaterial(this, doctorUnits[0].Id);
                                break;

                            // With several units, the user picks one. Cancelling returns false.
                            default:
                                // let the user pick one
                                DataItem choice = SelectDataItem.Show(doctorUnits, "Please select location (ie. Stock Room) to use item from", 0);
                                if (choice != null)
                                {
                                    ChargeItems.All.LoadMaterial(this, choice.Id);
                                }
                                else
                                {
                                    Dialog.OK("No Location selected.", "Stock");
                                    return false;
                                }
                                break;
                        }
                    }
                }

                // Message prefix: type 4 shows as Material and every other type as Prosthesis.
                string msg = (Type == 4 ? "Material" : "Prosthesis") + " Item : "
                             + Code + " " + Description + Environment.NewLine
                             + Environment.NewLine;
                if (this.Deplete)
                {
                    // Example with Deplete on, StockLevel 10 and OrderLevel 5. Charging 12 refuses
                    // a discontinued item and otherwise warns and continues. Charging 7 leaves 3,
                    // which is below 5, and warns if the item is not discontinued. Charging 4
                    // leaves 6, with no message.
                    if (quantityCharged > StockLevel)
                    {
                        if (Discontinued > 0)
                        {
                            Dialog.OK(msg + "Item is removed, no stock available." + Environment.NewLine
                                + (StockLevel > 0 ? "Stock level:" + StockLevel.ToString() : ""), "Discontinued Item");
                            return false;
                        }
                        else
                        {
                            Dialog.OK(msg + "Only " + StockLevel.ToString() + " available.", "Stock Levels Low");
                        }
                    }
                    else if ((StockLevel - quantityCharged) < (decimal)OrderLevel)
                    {
                        if (Discontinued == 0)
                        {
                            Dialog.OK(msg + "now stands at " + (StockLevel - quantityCharged).ToString() + " and is below the preset re-order level of "
                                                  + OrderLevel.ToString(), "Stock Levels Low");
                        }
                    }
                }
                else
                {
                    // Without depletion, only discontinued items are refused.
                    if (Discontinued > 0)
                    {
                        Dialog.OK(msg + "Item is removed, no stock available.", "Discontinued Item");
                        return false;
                    }
                }
                return true;

            }
            else
            {
                Dialog.OK("Provider is not setup with any Unit and unable to determine current stock." + Environment.NewLine
                                        + "Please check providers screen and update location informaiton.", "Stock");

                return false;
            }
        }

        /// <summary>
        /// get the type for claims 
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public string GetItemType(DateTime date, Subsidiser subsidiser, Provider provider)
        {
            // The checks run in order and the first match decides, so a code in both the pathology
            // and radiology ranges is typed "P".
            string item_type = "";
            bool isDVA = false;
            // check if subsidiser is DVA
            if (subsidiser != null)
            {
                // DVA is detected by short-code prefix. Radiology, optical, radiation oncology and
                // time-based anaesthetic codes each get their own letter for DVA and "S"
                // otherwise.
                if (subsidiser.ShortCode.StartsWith("DVA"))
                {
                    isDVA = true;
                }
            }

            if (this.IsPathology(date))
            {
                item_type = "P";
            }
            else if (this.IsRadiology(date))
            {
                if (isDVA)
                {
                    item_type = "D";
                }
                else
                {
                    item_type = "S";
                }
            }
            else if (this.IsOpticalServices(date))
            {
                if (isDVA)
                {
                    item_type = "E";
                }
                else
                {
                    item_type = "S";
                }
            }
            else if (this.IsRadiationOncology(date))
            {
                if (isDVA)
                {
                    item_type = "R";
                }
                else
                {
                    item_type = "S";
                }
            }
            else if (this.IsAnaestheticTimeBased(date))
            {
                if (isDVA)
                {
                    item_type = "T";
                }
                else
                {
                    item_type = "S";
                }
            }
            else
            {
                //Get Flavour for Provider Type
                string flavour = "";
                if (provider != null)
                {
                    // Flavour is used only when it is longer than one character, and then only its
                    // first character. A single-character flavour leads to an empty item type.
                    if (provider.ProviderType.Flavour.Length > 1)
                    {
                        flavour = provider.ProviderType.Flavour.Substring(0, 1);
                    }
                }
                if (flavour == "G")  // General services, hospital
                {
                    item_type = "O";
                }
                else if (flavour == "S") // Physiotherapist
                {
                    item_type = flavour;
                }
                else
                {
                    item_type = "";
                }
            }
            return item_type;
        }

        /// <summary>
        /// Returns a hierarchical string suitable for searches of transactions in stock reports
        /// </summary>
        /// <returns></returns>
        public string ToMaterialString()
        {
            // Example: category "Cat", the default description, code "M1" and name "Gauze" give
            // "Cat->->->->M1: Gauze".
            string s = "";
            if (_chargeCategory != null)
            {
                s += _chargeCategory.Name + "->";
            }
            s += _materialDescription;
            s += _code + ": " + _name;

            return s;
        }

        /// <summary>
        /// Columns: 0 - Code; 1 - Name; 2 - Category, 3 - Fee, then fee scalers then subsidisers
        /// </summary>
        /// <param name="columnMode"></param>
        /// <returns></returns>
        public override string[] ToStringArray(int columnMode)
        {
            // Four fixed columns, then one per current fee scaler, then one per active subsidiser.
            // With 2 scalers and 3 subsidisers the array has 9 cells: fees in cells 4 and 5 and
            // subsidies in cells 6 to 8, all worked out at the list's DisplayDate with no age or
            // gender.
            if (columnMode == 1)
            {
                FeeScalers fss = FeeScalers.All.CurrentFeeScalers();
                DataList subsidisers = Subsidisers.All.Filter("Status", "Active");

                string[] data = new string[fss.Count + subsidisers.Count + 4];
                // The code is shown without any "(" suffix, as Save stores it.
                if (_code.IndexOf("(") > 0)
                {
                    data[0] = _code.Remove(_code.IndexOf("(")).Trim();
                }
                else
                {
                    data[0] = _code;
                }
                data[1] = _name;
                if (_chargeCategory == null)
                {
                    data[2] = "";
                }
                else
                {
                    data[2] = _chargeCategory.Name;
                }
                data[3] = _fee.toString2BZ();

                for (int i = 0; i < fss.Count; i++)
                {
                    decimal amount = GetFeeScalerFee(((FeeScaler)fss[i]), ((ChargeItems)_dataList).DisplayDate, null, null);
                    data[i + 4] = amount.toString2BZ();
                }

                for (int i = 0; i < subsidisers.Count; i++)
                {
                    // Not bulk billed and rounded.
                    decimal amount = GetSubsidiserSubsidy(((Subsidiser)subsidisers[i]), ((ChargeItems)_dataList).DisplayDate, null, null, false);
                    data[i + fss.Count + 4] = amount.toString2BZ();
                }

                return data;
            }
            if (columnMode == 3)
            {
                string[] data = new string[6];

                // Mode 3: code, name, category, fee, subsidy, and fee minus subsidy as plain
                // decimal text.
                data[0] = _code;
                data[1] = _name;

                if (_chargeCategory == null)
                {
                    data[2] = "";
                }
                else
                {
                    data[2] = _chargeCategory.Name;
                }
                data[3] = _fee.ToString();
                data[4] = _subsidy.ToString();
                data[5] = (_fee - _subsidy).ToString();

                return data;
            }
            if (columnMode == 4)
            {
                string[] data = new string[7];

                data[0] = _name;
                    data[1] = _code;

                // Enum.GetName returns null when _type has no matching ItemTypeFilter member.
                data[2] = Enum.GetName(typeof(ItemTypeFilter), _type);

                if (_chargeCategory == null)
                {
                    data[3] = "";
                }
                else
                {
                    data[3] = _chargeCategory.Name;
                }
                // Stock mode 4 shows the cached level, the order level and the discontinued flag.
                data[4] = _stocklevel.ToString();
                data[5] = _orderlevel.ToString();
                data[6] = (_discontinued > 0) ? "Yes" : "No";

                return data;
            }
            if (columnMode == 5)
            {
                string[] data = new string[8];

                data[0] = _name;
                data[1] = _code;

                data[2] = Enum.GetName(typeof(ItemTypeFilter), _type);

                if (_chargeCategory == null)
                {
                    data[3] = "";
                }
                else
                {
                    data[3] = _chargeCategory.Name;
                }
                // Mode 5 is mode 4 with ActualStock added after StockLevel.
                data[4] = _stocklevel.ToString();
                data[5] = _actualStock.ToString();
                data[6] = _orderlevel.ToString();
                data[7] = (_discontinued > 0) ? "Yes" : "No";

                return data;
            }
            if (columnMode == 7)
            {
                // Mode 7: name, code and plain fee.
                string[] data = new string[3];
                data[0] = _name;
                data[1] = _code;
                data[2] = _fee.ToString();
                return data;
            }
            else // return "Default" list view
            {
                // Any other mode shows only code and name.
                string[] data = new string[2];

                data[0] = _code;
                data[1] = _name;

                return data;
            }
        }

        public override string ToCell(int columnMode, int columnIndex)
        {
            string s = "";

            // Returns one cell of the same layouts as ToStringArray. In mode 1, columns from 4
            // upwards fetch the current fee scalers and active subsidisers again on every call.
            if (columnMode == 1)
            {
                if (columnIndex == 0)
                {
                    if (_code.IndexOf("(") > 0)
                    {
                        s = _code.Remove(_code.IndexOf("(")).Trim();
                    }
                    else
                    {
                        s = _code;
                    }
                }
                else if (columnIndex == 1)
                {
                    s = _name;
                }
                else if (columnIndex == 2)
                {
                    if (_chargeCategory == null)
                    {
                        s = "";
                    }
                    else
                    {
                        s = _chargeCategory.Name;
                    }
                }
                else if (columnIndex == 3)
                {
                    s = _fee.toString2BZ();
                }
                else
                {
                    FeeScalers currentFss = FeeScalers.All.CurrentFeeScalers();
                    DataList subsidisers = Subsidisers.All.Filter("Status", "Active");

                    // The fee scaler columns come first, then the subsidiser columns. An index
                    // past both gives an empty string.
                    if (columnIndex >= 4 && columnIndex < currentFss.Count + 4)
                    {
                        s = GetFeeScalerFee(((FeeScaler)currentFss[columnIndex - 4]), ((ChargeItems)_dataList).DisplayDate, null, null, false).toString2BZ();
                    }
                    else if (columnIndex >= currentFss.Count + 4 && columnIndex < currentFss.Count + subsidisers.Count + 4)
                    {
                        s = GetSubsidiserSubsidy(((Subsidiser)subsidisers[columnIndex - currentFss.Count - 4]), ((ChargeItems)_dataList).DisplayDate, null, null, false).toString2BZ();
                    }
                }
            }
            else if (columnMode == 3)
            {
                switch (columnIndex)
                {
                    case 0:
                        if (_code.IndexOf("(") > 0)
                        {
                            s = _code.Remove(_code.IndexOf("(")).Trim();
                        }
                        else
                        {
                            s = _code;
                        }

                        break;
                    case 1:
                        s = _name;
                        break;
                    case 2:
                        s = (_chargeCategory == null) ? "" : _chargeCategory.Name;
                        break;
                    case 3:
                        s = _fee.ToString();
                        break;
                    case 4:
                        s = _subsidy.ToString();
                        break;
                    case 5:
                        s = (_fee - _subsidy).ToString();
                        break;
                    default:
                        s = "";
                        break;
                }
            }
            else if (columnMode == 4 || columnMode == 5) // Stock Adjustment
            {
                // Stock modes 4 and 5 defer to DataItem.ToCell.
                return base.ToCell(columnMode, columnIndex);
            }
            else // 0 or default mode
            {
                // Mode 0 and any other mode: code and name only.
                switch (columnIndex)
                {
                    case 0:
                        s = _code;
                        break;
                    case 1:
                        s = _name;
                        break;
                    default:
                        s = "";
                        break;
                }
            }

            return s;
        }


        /// <summary>
        /// Get business rules for itemId
        /// </summary>
        /// <returns></returns>
        public List<BusRule> GetBusRulesByItemId(int itemId)
        {
            // Reads the rules for the itemId argument, not this item's id, and leaves BusRules
            // untouched. Only links with status 0 are returned, each as a new BusRule object.
            List<BusRule> itemBusRules = new List<BusRule>();
            @"Select r_busRule.* 
                from u_itemRule
                JOIN r_busRule on u_itemRule.FK_BUSRULE_BUSRULEID = r_busRule.busRuleId
                 where u_itemRule.fk_item_itemId = @itemId
                 AND u_itemRule.Status = 0"
                .Select(r =>
                {
                    BusRule busRule = new BusRule();
                    busRule.Id = r.to<int>("BusRuleId");
                    busRule.Name = r.to<string>("name");
                    busRule.Description = r.to<string>("describe");
                    busRule.Flavour = r.to<string>("flavour");
                    busRule.Class = r.to<string>("class");
                    busRule.Mode = r.to<Int16>("mode");
                    busRule.Reason = r.to<string>("reason");

                    itemBusRules.Add(busRule);
                }
                , false, DatabaseExtensions.NewParameter("@itemId", SqlDbType.Int, itemId, -1, ParameterDirection.Input));
            return itemBusRules;
        }

        public override string ToString()
        {
            // The full code, including any "(" suffix that Save strips.
            return _code;
        }

        public override string ToCheckListBoxString()
        {
            // The code left-aligned in 12 characters, a tab, the category name in brackets when
            // there is one, and a trailing tab.
            return _code.PadRight(12) + "\t" + (_chargeCategory != null ? "["+_chargeCategory.Name+"]" : "") + "\t";
        }
    }
}
