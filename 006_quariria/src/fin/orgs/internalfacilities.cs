/*
 * Keeps a shared, lazily loaded list of the facilities flagged Internal, rebuilt from the full
 * facility list when it expires or is refreshed. New facilities can be added through the
 * organisation add dialog; the list then reloads and finds the new entry by name. Filtering
 * matches on status, or applies a case-insensitive wildcard or prefix match on name or address.
 */
using quariria.model;
using static quariria.viewinterfaces.Statics;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xceed.Zip;

namespace quariria.fin.orgs {
  public class InternalFacilities : DataList {
    static InternalFacilities _all;

    static public InternalFacilities All {
      get {
        if (_all == null) {
          _all = new InternalFacilities(null);
          _all.Load();
        } else if (_all.Expired) {
          _all.Load();
        }
        return _all;
      }
    }

    public InternalFacilities(DataItem owner) : base(owner) {
      AddOnFly = AddOnFlySelector.Get("organisation");
    }

    public override void Refresh() {
      base.Refresh();
      Load();
    }

    public void Load() {
      LastLoaded = DateTime.Now;
      DoBeginUpdate();
      Clear();

      foreach (Facility facility in Facilities.All) {
        if (facility.Internal) {
          List.Add(facility);
          IdHash.Add(facility.Id, facility);
        }
      }
      DoEndUpdate();
    }

    public override int? ShowAddOnFly(string text) {
      // Passes an empty role to the dialog, unlike the insurer list, and treats the returned key
      // as a facility name.
      if (AddOnFly.Show(text, "")) {
        Refresh();  // Need to pull in new data
        Facility newOrg = FindByName(AddOnFly.Key());
        if (newOrg != null) {
          return newOrg.Id;
        }
      }
      return null;
    }

    public Facility FindById(int? id) {
      return FindById<Facility>(id);
    }

    public Facility FindByName(string name) {
      return FindByName<Facility>(name);
    }

    public override string AvailableFilterTypes() {
      return "Status:Active,Inactive;";
    }

    public override string AvailableTextFilterTypes() {
      return "Name,Address";
    }

    public override DataList Filter(string type, string match) {
      // Upper-cases and escapes the input, then turns * into .* and ? into any single character,
      // anchored at the start. For example "st*h" becomes ^ST.*H.*, which matches "STANWORTH" but
      // not "NORTH".
      Regex regEx = new Regex("^" + Regex.Escape(match.ToUpper()).Replace(@"\*", ".*").Replace(@"\?", ".") + ".*");
      InternalFacilities facilities = new InternalFacilities(null);

      foreach (Facility facility in List) {
        bool added = false;
        if (type == "Status") {
          if (match == "Active")
            added = facility.Status == UNIT_STATUS.CURRENT;
          else if (match == "Inactive")
            added = (facility.Status != UNIT_STATUS.CURRENT);
        } else if (type == "Name") {
          // Both sides are upper-cased, so name and address matching ignore case.
          added = (regEx.IsMatch(facility.Name.ToUpper()) || facility.Name.ToUpper().StartsWith(match.ToUpper()));
        } else if (type == "Address") {
          added = (regEx.IsMatch(facility.AddressDescription.ToUpper()) || facility.AddressDescription.ToUpper().StartsWith(match.ToUpper()));
        }

        if (added) {
          facilities.List.Add(facility);
          facilities.IdHash.Add(facility.Id, facility);
        }
      }

      return facilities;
    }

    public override string[] ColumnNames(int columnMode) {
      return new string[] { "Name", "Address", "Internal" };
    }

    public override int[] ColumnWidths(int columnMode) {
      return new int[] { 160, 240, 100 };
    }
  }

}
