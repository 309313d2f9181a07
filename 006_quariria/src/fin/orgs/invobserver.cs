/*
 * Models organisations whose master role is Radiologist or Pathology as financial organisations
 * shown by short code and name. They are kept in a shared, lazily refreshed list loaded from the
 * master and organisation tables. Loading reuses existing entries by id and updates their fields
 * in place. Filtering selects by status or by a wildcard match on short code or name.
 */
using quariria.model;
using lanvevel;
using System;

namespace quariria.fin.orgs {
  public class InvObserver: FinancialOrganisation {
    /// <summary>
    /// Supplies the two display columns in the same order as InvObservers.ColumnNames.
    /// </summary>
    public override string[] ToStringArray(int columnMode) {
      return new string[] { _shortCode, _name };
    }

    public override string ToString() {
      return _shortCode + ", " + _name;
    }

    public InvObserver() {
    }
  }

  public class InvObservers : DataList {
    static InvObservers _all;

    static public InvObservers All {
      get {
        if (_all == null) {
          _all = new InvObservers(null);
          _all.Load();
        } else if (_all.Expired) {
          _all.Load();
        }
        return _all;
      }
    }

    public InvObservers(DataItem owner) : base(owner) {
    }

    public override void Refresh() {
      base.Refresh();
      Load();
    }

    public void Load() {
      LastLoaded = DateTime.Now;
      DoBeginUpdate();
      // The list is not cleared first, so entries the query no longer returns stay in it. Rows not
      // yet in the list are created through Add before their fields are set.
      DatabaseExtensions.with(@"
                select u_master.[masterid], u_master.[name], u_master.[status], u_org.[shortcode], u_org.[internal]
                from dbo.u_master join dbo.u_org on (u_org.[fk_master_masterid] = u_master.[masterid])
                where (u_master.[role] = 'Radiologist') or (u_master.[role] = 'Pathology')
            ", "",
        r => {
          InvObserver invObserver = FindById(DatabaseExtensions.to<int?>("masterid", r));
          if (invObserver == null) {
            invObserver = Add(DatabaseExtensions.to<int?>("masterid", r), DatabaseExtensions.to<string>("name", r) ?? "");
          }
          invObserver.Name = DatabaseExtensions.to<string>("name", r) ?? "";
          invObserver.ShortCode = DatabaseExtensions.to<string>("shortcode", r) ?? "";
          invObserver.Status = (UNIT_STATUS)DatabaseExtensions.to<byte>("status", r);
          invObserver.Internal = DatabaseExtensions.to<byte>("internal", r) == 1;
          // Set last, after the property writes that raise DoDataChanged, so each loaded entry
          // ends with Dirty false.
          invObserver.Dirty = false;
        });
      Sort();
      SelectedIndex = 0;
      DoEndUpdate();
    }

    public InvObserver Add(int? id, string name) {
      return Add<InvObserver>(id, name);
    }

    public InvObserver FindById(int? id) {
      return FindById<InvObserver>(id);
    }

    public override string AvailableFilterTypes() {
      return "Status:Active,Inactive;";
    }

    public override string AvailableTextFilterTypes() {
      return "Name,ShortCode";
    }

    /// <summary>
    /// Unlike the insurer and in-hospital unit filters, this filter has no prefix fallback on
    /// ToString. Only status or pattern matches are kept, in list order.
    /// </summary>
    public override DataList Filter(string type, string match) {
      System.Text.RegularExpressions.Regex regEx = MatchesRegex(match);
      InvObservers invObservers = new InvObservers(null);

      foreach (InvObserver invObserver in List) {
        bool added = false;
        if (type == "Status") {
          if (match == "Active")
            added = invObserver.Status == UNIT_STATUS.CURRENT;
          else if (match == "Inactive")
            added = (invObserver.Status != UNIT_STATUS.CURRENT);
        } else if (type == "ShortCode") {
          added = regEx.IsMatch(invObserver.ShortCode);
        } else if (type == "Name") {
          added = regEx.IsMatch(invObserver.Name);
        }

        if (added) {
          invObservers.List.Add(invObserver);
          invObservers.IdHash.Add(invObserver.Id, invObserver);
        }
      }

      return invObservers;
    }

    public override string[] ColumnNames(int columnMode) {
      return new string[] { "Short Code", "Name" };
    }
    public override int[] ColumnWidths(int columnMode) {
      return new int[] { 80, 250 };
    }
  }
}
