/*
 * Holds the fee scalers attached to a charge item, optionally grouped per provider, and copies
 * them onto another charge item. Copying clones each scaler, saves the clone against the target
 * item (and against the provider when grouped), points it at the target's list, and only then adds
 * it, so the target's in-memory lists match what was saved. Adding through the provider groups
 * creates a group the first time a provider id is used.
 */
using System.Collections.Generic;
using quariria.model;
using quariria.setup;

namespace quariria.fin.orgs {
  public class ItemFeeScalers : FeeScalers {
    public ItemFeeScalers(DataItem owner): base(owner) {
    }

    public void Copy(ChargeItem chargeItem) {
      foreach (FeeScaler feeScaler in _list) {
        FeeScaler copyFeeScaler = feeScaler.Copy(feeScaler);
        copyFeeScaler.Save(chargeItem);
        copyFeeScaler.DataList = chargeItem.ItemFeeScalers;
        chargeItem.ItemFeeScalers.List.Add(copyFeeScaler);
      }
    }

    /// <summary>
    /// Among scalers that share the given scaler's Id, returns the one with the earliest start
    /// date. On equal starts the first in list order wins, and null is returned when none match.
    /// </summary>
    public FeeScaler FindFirst(FeeScaler feeScaler) {
      FeeScaler first = null;
      foreach (FeeScaler fs in _list) {
        if (fs.Id == feeScaler.Id) {
          if (first == null) {
            first = fs;
          } else {
            if (fs.StartDate.Ticks < first.StartDate.Ticks)
              first = fs;
          }
        }
      }
      return first;
    }
  }

  public class ItemFeeScalersProvider: ItemFeeScalers {
    private Provider _provider;

    public Provider Provider {
      get {
        return _provider;
      }
    }

    public ItemFeeScalersProvider(DataItem owner, Provider provider): base(owner) {
      _provider = provider;
    }
  }

  public class ItemFeeScalersProviders {
    private ChargeItem _chargeItem;
    private List<ItemFeeScalersProvider> _list;

    public List<ItemFeeScalersProvider> List {
      get {
        return _list;
      }
    }

    public ItemFeeScalersProviders(ChargeItem chargeItem) {
      _chargeItem = chargeItem;
      _list = new List<ItemFeeScalersProvider>();
    }

    public ItemFeeScalersProvider FindById(int? id) {
      return _list.Find((item) => {
        return item.Provider.Id == id;
      });
    }

    /// <summary>
    /// Finds the group by provider id, or creates one owned by the charge item and stores it, then
    /// hands the add to that group.
    /// </summary>
    public FeeScaler Add(Provider provider, int? id, string name, decimal fee) {
      ItemFeeScalersProvider itemFeeScalersProvider = FindById(provider.Id);
      if (itemFeeScalersProvider == null) {
        itemFeeScalersProvider = new ItemFeeScalersProvider(_chargeItem, provider);
        _list.Add(itemFeeScalersProvider);
      }

      return itemFeeScalersProvider.Add(id, name, fee);
    }

    public void Copy(ChargeItem oldChargeItem, ChargeItem newChargeItem) {
      foreach (ItemFeeScalersProvider itemFeeScalersProvider in _list) {
        ItemFeeScalersProvider newItemFeeScalersProvider = new ItemFeeScalersProvider(newChargeItem, itemFeeScalersProvider.Provider);
        foreach (FeeScaler feeScaler in itemFeeScalersProvider.List) {
          FeeScaler copyFeeScaler = feeScaler.Copy(feeScaler);
          copyFeeScaler.Save(newChargeItem, newItemFeeScalersProvider.Provider);
          copyFeeScaler.DataList = newItemFeeScalersProvider;
          newItemFeeScalersProvider.List.Add(copyFeeScaler);
        }
        // Each group is attached to the new item only after all of its scalers have been copied
        // and saved.
        newChargeItem.ItemFeeScalersProviders.List.Add(newItemFeeScalersProvider);
      }
    }
  }
}
