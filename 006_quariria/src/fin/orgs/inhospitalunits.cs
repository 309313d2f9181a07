/*
 * Keeps a shared, lazily loaded list of the units flagged InHosp, rebuilt from the full unit list
 * whenever it has expired or is refreshed. Filtering builds a new, unowned list by status, by a
 * wildcard match on short code or name, or by a plain prefix match on the unit's text form.
 */
using quariria.model;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xceed.Zip;

namespace quariria.fin.orgs {
  public class InHospitalUnits : DataList {
    static InHospitalUnits _all;

    static public InHospitalUnits All {
      get {
        if (_all == null) {
          _all = new InHospitalUnits(null);
          _all.Load();
        } else if (_all.Expired) {
          _all.Load();
        }
        return _all;
      }
    }

    public InHospitalUnits(DataItem owner) : base(owner) {
    }

    public override void Refresh() {
      base.Refresh();
      Load();
    }

    /// <summary>
    /// Clears and refills from Units.All, adding each kept unit to both List and IdHash so that
    /// lookups by id stay in step with the list.
    /// </summary>
    public void Load() {
      LastLoaded = DateTime.Now;
      DoBeginUpdate();
      Clear();
      foreach (Unit unit in Units.All) {
        if (unit.InHosp) {
          List.Add(unit);
          IdHash.Add(unit.Id, unit);
        }
      }
      DoEndUpdate();
    }

    public override bool DisplayNewButton() {
      return false;
    }

    public Unit FindById(int? id) {
      return FindById<Unit>(id);
    }

    public Unit FindByName(string name) {
      return FindByName<Unit>(name);
    }

    public override string AvailableFilterTypes() {
      return "Status:Active,Inactive";
    }

    public override string AvailableTextFilterTypes() {
      return "Name,ShortCode";
    }

    public override DataList Filter(string type, string match) {
      Regex regEx = MatchesRegex(match);
      InHospitalUnits units = new InHospitalUnits(null);

      foreach (Unit unit in List) {
        bool added = false;
        if (type == "Status") {
          if (match == "Active")
            added = unit.Status == UNIT_STATUS.CURRENT;
          else if (match == "Inactive")
            added = (unit.Status != UNIT_STATUS.CURRENT);
        } else if (type == "ShortCode") {
          added = regEx.IsMatch(unit.ShortCode);
        } else if (type == "Name") {
          added = regEx.IsMatch(unit.Name);
        }

        // The prefix check on ToString is case-sensitive and runs for every filter type, so a
        // Status filter of Active also admits a unit whose text starts with Active.
        if (!added)  // But where it just starts with that as well, then select it
          added = unit.ToString().StartsWith(match);

        if (added) {
          units.List.Add(unit);
          units.IdHash.Add(unit.Id, unit);
        }
      }

      return units;
    }

    public override string[] ColumnNames(int columnMode) {
      return new string[] { "Code", "Name", "Facility" };
    }

    public override int[] ColumnWidths(int columnMode) {
      return new int[] { 100, 300, 300 };
    }
  }
}
