/*
 * Holds the subsidisers attached to a charge item, with a per-provider variant. Copying onto
 * another charge item clones each subsidiser, saves the clone against the target, repoints it to
 * the target's list and then adds it.
 */
using System.Collections.Generic;
using quariria.model;
using quariria.setup;

namespace quariria.fin.orgs {
  public class ItemSubsidisers : Subsidisers {
    public ItemSubsidisers(DataItem owner) : base(owner) {
    }

    public void Copy( ChargeItem chargeItem) {
      foreach (Subsidiser subsidiser in _list) {
        Subsidiser copySubsidiser = subsidiser.Copy(subsidiser);
        copySubsidiser.Save(chargeItem);
        copySubsidiser.DataList = chargeItem.ItemSubsidisers;
        chargeItem.ItemSubsidisers.List.Add(copySubsidiser);
      }
    }

    /// <summary>
    /// Matches names exactly and case-sensitively and returns the subsidiser with the earliest
    /// start. Ties keep the first in list order, and no match gives null.
    /// </summary>
    public Subsidiser FindFirst(string name) {
      Subsidiser first = null;
      foreach (Subsidiser subsidiser in _list) {
        if (subsidiser.Name == name) {
          if (first == null) {
            first = subsidiser;
          } else {
            if (subsidiser.StartDate.Ticks < first.StartDate.Ticks)
              first = subsidiser;
          }
        }
      }
      return first;
    }
  }

  public class ItemSubsidisersProvider: ItemSubsidisers {
    private Provider _provider;

    public Provider Provider {
      get {
        return _provider;
      }
    }

    public ItemSubsidisersProvider(ChargeItem chargeItem, Provider provider) : base(chargeItem) {
      _provider = provider;
    }
  }
}
