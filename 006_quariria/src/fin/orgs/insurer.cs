/*
 * Represents insurers as financial organisations with address, brand, DRG version, fund and family
 * links, and loads them from the master and organisation tables into a shared, lazily refreshed
 * list. Unlike the base properties, the insurer-specific setters only store the value and raise no
 * change notification. Saving writes the default rule and fee details for a given item through a
 * stored procedure and keeps the returned item-organisation id. The list adds lookups by id at an
 * effective date, by item-organisation id and by short code, and also provides filtering and a
 * subset of the insurers that carry a brand id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using quariria.daystay;
using quariria.model;
using static quariria.viewinterfaces.Statics;
using lanvevel;

namespace quariria.fin.orgs {
  public class Insurer: FinancialOrganisation {
    private string _address = "";
    private string _brandid = "";
    private DRGVer _drgver = null;
    /// <summary>
    /// A new insurer starts at 2; Load overwrites this from the stored contract type column.
    /// </summary>
    private byte _insCBMultiItemContractType = 2;
    private decimal _fee1 = 0;
    private string _prostheses = "";
    private int? _fundid = null;
    private int? _familyId = null;
    private byte _actHolder = 0;

    public string Address {
      get {
        return _address;
      }
      set {
        if (value != _address)
          _address = value;
      }
    }

    public string Brandid {
      get {
        return _brandid;
      }
      set {
        if (value != _brandid)
          _brandid = value;
      }
    }

    public DRGVer Drgver {
      get {
        return _drgver;
      }
      set {
        if (value != _drgver)
          _drgver = value;
      }
    }

    public byte InsCBMultiItemContractType {
      get {
        return _insCBMultiItemContractType;
      }
      set {
        if (value != _insCBMultiItemContractType)
          _insCBMultiItemContractType = value;
      }
    }

    public decimal Fee1 {
      get {
        return _fee1;
      }
      set {
        if (value != _fee1)
          _fee1 = value;
      }
    }

    public string Prostheses {
      get {
        return _prostheses;
      }
      set {
        if (value != _prostheses)
          _prostheses = value;
      }
    }

    public int? Fundid {
      get {
        return _fundid;
      }
      set {
        if (value != _fundid)
          _fundid = value;
      }
    }

    public int? FamilyId {
      get {
        return _familyId;
      }
      set {
        if (value != _familyId)
          _familyId = value;
      }
    }

    public byte ActHolder {
      get {
        return _actHolder;
      }
      set {
        if (value != _actHolder)
          _actHolder = value;
      }
    }

    public Insurer() {
    }

    /// <summary>
    /// Copies the id, name, short code, the default rule's fee, percent, scaler and rounding, and
    /// the Fee1 and prostheses values into a new insurer. Address, brand, DRG version, adjust,
    /// dates and ItemOrgId keep their defaults.
    /// </summary>
    public Insurer Copy(Insurer insurer) {
      Insurer item = new Insurer();
      item.Id = insurer._id;
      item.Name = insurer._name;
      item.ShortCode = insurer._shortCode;
      item.DefaultRule.Fee = insurer._defaultRule.Fee;
      item.DefaultRule.Percent = insurer.DefaultRule.Percent;
      item.DefaultRule.Scaler = insurer.DefaultRule.Scaler;
      item.DefaultRule.Round = insurer.DefaultRule.Round;
      item.DefaultRule.RoundTo = insurer.DefaultRule.RoundTo;
      item._fee1 = insurer.Fee1;
      item.Prostheses = insurer.Prostheses;
      return item;
    }

    public void Save(int? itemId) {
      // Arguments are positional and must stay in the same order as the parameter list. The
      // subsidy group, end date and private fee scale are always sent as null. The returned row
      // sets _itemOrgId, so a later call passes that id back as the first argument.
      DatabaseExtensions.with("exec dbo.financialitemorgsave @itemorgid, @fk_item_itemid, @fk_master_masterid, @feescaler, @fee, @fee1, @prostheses, @feepercent, @feeround, @feeroundto, @feeadjust, @subscaler, @subsidy, @subpercent, @subround, @subroundto, @subadjust, @startdate, @enddate, @privatefeescale, @username",
        "@itemorgid int, @fk_item_itemid int, @fk_master_masterid int, @feescaler tinyint, @fee decimal(10,2), @fee1 decimal(10,2), @prostheses varchar(max), @feepercent decimal(6,2), @feeround tinyint, @feeroundto int, @feeadjust decimal(10,2), @subscaler tinyint, @subsidy decimal(10,2), @subpercent decimal(6,2), @subround tinyint, @subroundto int, @subadjust decimal(10,2), @startdate datetime, @enddate datetime, @privatefeescale varchar(max), @username varchar(max)", r => {
          _itemOrgId = (int?)r.GetValue(0);
        }, 
        _itemOrgId,
        itemId,
        _id,
        _defaultRule.Scaler,
        _defaultRule.Fee,
        _fee1,
        _prostheses,
        _defaultRule.Percent,
        _defaultRule.Round,
        _defaultRule.RoundTo,
        _defaultRule.Adjust,
        null, 
        null,
        null,
        null, 
        null,
        null,
        _startDate,
        null,
        null,
        DatabaseConnector.UserName);
      // Raised once, after the stored procedure call.
      DoDataChanged();
    }

    public override string[] ToStringArray(int columnMode) {
      return new string[] { _shortCode, _name, _address };
    }

    public override string ToString() {
      // For short code AB, name X and address 1 Y the result is "AB, X 1 Y". Filter uses this text
      // for its prefix fallback.
      return _shortCode + ", " + _name + " " + _address;
    }

    /// <summary>
    /// Updates the in-memory default rule and writes the same two values to every u_org row for
    /// this master id. The casts do not check their input, so the integers must be valid Round and
    /// RoundTo values.
    /// </summary>
    public void UpdateRoundingOptions(int round, int roundTo) {
      DefaultRule.Round = (Round)round;
      DefaultRule.RoundTo = (RoundTo)roundTo;
      DatabaseExtensions.with("update dbo.u_org set [insround] = @round, [insroundto] = @roundto where [fk_master_masterid] = @id", "@round int, @roundto tinyint, @id int", new object[] { round, roundTo, _id });
    }
  }

  public class Insurers : DataList {
    static Insurers _all;

    /// <summary>
    /// Created and loaded on first use and reloaded in place when it reports itself expired, so
    /// after the first call every caller gets the same instance.
    /// </summary>
    static public Insurers All {
      get {
        if (_all == null) {
          _all = new Insurers(null);
          _all.Load();
        } else if (_all.Expired) {
          _all.Load();
        }
        return _all;
      }
    }

    public Insurers(DataItem owner) : base(owner) {
      AddOnFly = AddOnFlySelector.Get("organisation");
    }

    public override void Refresh() {
      base.Refresh();
      Load();
    }

    public void Load() {
      LastLoaded = DateTime.Now;
      DoBeginUpdate();
      // Reads only rows whose master role is Insurer. Existing entries are found by id and updated
      // in place; the list is not cleared, so entries the query no longer returns stay in it.
      DatabaseExtensions.with("select u_master.[masterid], u_master.[name], u_master.[status], u_org.[shortcode], u_master.[streetnum], u_master.[streetname], u_org.[brandid], u_org.[fk_drgver_drgverid], u_org.[fk_fundid_dslstitmid], u_org.[inscbcontracttype], u_org.[internal], u_org.insroundto, u_org.insround, u_master.FK_FAMILY_FAMILYID, dbo.u_master.actholder from dbo.u_master join dbo.u_org on (u_org.[fk_master_masterid] = u_master.[masterid]) where (u_master.[role] = 'Insurer')", "",
        r => {
          Insurer insurer = FindById(DatabaseExtensions.to<int>("masterid", r));
          if (insurer == null) {
            insurer = Add(DatabaseExtensions.to<int>("masterid", r), DatabaseExtensions.to<string>("name", r) ?? "");
          }
          insurer.Name = DatabaseExtensions.to<string>("name", r) ?? "";
          insurer.Status = (UNIT_STATUS)DatabaseExtensions.to<byte>("status", r);
          insurer.ShortCode = DatabaseExtensions.to<string>("shortcode", r) ?? "";
          // Either part can be null. Concatenation treats null as empty, so a missing street
          // number gives an address that begins with a space.
          insurer.Address = DatabaseExtensions.to<string>("streetnum", r) + " " + DatabaseExtensions.to<string>("streetname", r);
          insurer.Brandid = DatabaseExtensions.to<string>("brandid", r) ?? "";
          insurer.Drgver = DRGVers.All.FindById(DatabaseExtensions.to<int?>("fk_drgver_drgverid", r));
          insurer.Fundid = DatabaseExtensions.to<int?>("fk_fundid_dslstitmid", r);
          // A missing or unknown DRG version id falls back to the version found by
          // FindByVersion(420).
          if (insurer.Drgver == null) {
            insurer.Drgver = DRGVers.All.FindByVersion(420);
          }
          insurer.Internal = DatabaseExtensions.to<byte>("internal", r) == 1;
          // Every loaded insurer's default rule is reset to 100 percent, and only the rounding is
          // taken from the database.
          insurer.DefaultRule.Scaler = Scaler.Percent;
          insurer.DefaultRule.Percent = 100;
          insurer.DefaultRule.RoundTo = (RoundTo)DatabaseExtensions.to<int>("insroundto", r);
          insurer.DefaultRule.Round = (Round)DatabaseExtensions.to<byte>("insround", r);
          insurer.FamilyId = DatabaseExtensions.to<int?>("fk_family_familyid", r);
          insurer.ActHolder = DatabaseExtensions.to<byte>("actholder", r);
          insurer.InsCBMultiItemContractType = DatabaseExtensions.to<byte>("inscbcontracttype", r);
          // Set last, after the property writes that raise DoDataChanged, so each loaded entry
          // ends with Dirty false.
          insurer.Dirty = false;
        });
      Sort();
      SelectedIndex = 0;
      DoEndUpdate();
    }

    public Insurer Add(int? id, string name) {
      return Add<Insurer>(id, name);
    }

    /// <summary>
    /// Sets the default rule to 100 percent of the given amount, the same scaling that Load
    /// applies.
    /// </summary>
    public Insurer Add(int? id, string name, decimal amount) {
      Insurer insurer = Add<Insurer>(id, name);
      insurer.DefaultRule.Scaler = Scaler.Percent;
      insurer.DefaultRule.Percent = 100;
      insurer.DefaultRule.Fee = amount;
      return insurer;
    }

    /// <summary>
    /// Returns the id of the insurer whose short code matches the dialog's key after the reload.
    /// Returns null if Show returns false or if no insurer matches that key.
    /// </summary>
    public override int? ShowAddOnFly(string text) {
      if (AddOnFly.Show(text, "Insurer")) {
        Refresh();  // Need to pull in new data
        Insurer newInsurer = FindByShortCode(AddOnFly.Key());
        if (newInsurer != null) {
          return newInsurer.Id;
        }
      }
      return null;
    }

    public Insurer FindById(int? id) {
      return FindById<Insurer>(id);
    }

    /// <summary>
    /// Looks at every entry with the given id whose start is on or before activeDate and keeps the
    /// one with the latest start, breaking ties by the later UpdatedDate. Returns null when none
    /// qualifies. With starts at ticks 100 and 200 and an active date at 150, the entry starting at
    /// 100 is returned.
    /// </summary>
    public Insurer FindById(int? id, DateTime activeDate) {
      Insurer insurer = null;
      foreach (Insurer ins in List) {
        if (ins.Id == id) {
          if (ins.StartDate.Ticks <= activeDate.Ticks) {
            if (insurer == null)
              insurer = ins;
            else {
              if (ins.StartDate.Ticks == insurer.StartDate.Ticks) {
                if (ins.UpdatedDate.Ticks > insurer.UpdatedDate.Ticks)
                  insurer = ins;
              } else if (ins.StartDate.Ticks > insurer.StartDate.Ticks)
                insurer = ins;
            }
          }
        }
      }
      return insurer;
    }

    public Insurer FindByItemOrgId(int? itemOrgId) {
      return (Insurer)_list.Find(item => ((Insurer)item).ItemOrgId == itemOrgId);
    }

    public Insurer FindByItem(Insurer insurer) {
      return FindByItem<Insurer>(insurer);
    }

    public Insurer FindByShortCode(string shortCode) {
      // Uses a case-insensitive ordinal comparison; the first match in list order wins.
      return _list.OfType<Insurer>().FirstOrDefault(d => d.ShortCode.Equals(shortCode, StringComparison.OrdinalIgnoreCase));
    }

    public override string AvailableFilterTypes() {
      return "Status:Active,Inactive";
    }

    public override string AvailableTextFilterTypes() {
      return "Name,ShortCode";
    }

    public override DataList Filter(string type, string match) {
      Regex regEx = MatchesRegex(match);
      Insurers insurers = new Insurers(null);

      foreach (Insurer insurer in List) {
        bool added = false;
        if (type == "Status") {
          if (match == "Active")
            added = insurer.Status == UNIT_STATUS.CURRENT;
          else if (match == "Inactive")
            added = (insurer.Status != UNIT_STATUS.CURRENT);
        } else if (type == "ShortCode") {
          added = regEx.IsMatch(insurer.ShortCode);
        } else if (type == "Name") {
          added = regEx.IsMatch(insurer.Name);
        }

        if (!added)  // But where it just starts with that as well, then select it
          added = insurer.ToString().StartsWith(match);

        if (added) {
          insurers.List.Add(insurer);
          insurers.IdHash.Add(insurer.Id, insurer);
        }
      }

      return insurers;
    }

    /// <summary>
    /// Sorts this list in place before copying, so the result keeps the sorted order. Insurers
    /// whose brand id is empty or only whitespace are left out. The result shares this list's
    /// owner, unlike the unowned lists that Filter returns.
    /// </summary>
    public Insurers MedicareInsurers() {
      Sort();
      Insurers insurers = new Insurers(_owner);
      foreach (Insurer insurer in List) {
        if (insurer.Brandid.Trim() != "") {
          insurers.List.Add(insurer);
          insurers.IdHash.Add(insurer.Id, insurer);
        }
      }

      return insurers;
    }

    public override string[] ColumnNames(int columnMode) {
      return new string[] { "Code", "Name", "Address" };
    }

    public override int[] ColumnWidths(int columnMode) {
      return new int[] { 120, 120, 160 };
    }
  }
}
