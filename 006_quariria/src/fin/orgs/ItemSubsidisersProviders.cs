using System.Collections.Generic;
using quariria.setup;

namespace quariria.fin.orgs {
  /// <summary>
  /// Groups one item's subsidisers by provider, at most one group per provider id (the
  /// counterpart of ItemFeeScalersProviders).
  /// </summary>
  public class ItemSubsidisersProviders {
    private ChargeItem _chargeItem;
    private List<ItemSubsidisersProvider> _list;

    public List<ItemSubsidisersProvider> List {
      get {
        return _list;
      }
    }

    public ItemSubsidisersProviders(ChargeItem chargeItem) {
      _chargeItem = chargeItem;
      _list = new List<ItemSubsidisersProvider>();
    }

    public ItemSubsidisersProvider FindById(int? id) {
      return _list.Find((item) => {
        return item.Provider.Id == id;
      });
    }

    /// <summary>
    /// Creates the provider's group on first use, then adds the subsidiser to it.
    /// </summary>
    public Subsidiser Add(Provider provider, int? id, string name, decimal fee) {
      ItemSubsidisersProvider itemSubsidisersProvider = FindById(provider.Id);
      if (itemSubsidisersProvider == null) {
        itemSubsidisersProvider = new ItemSubsidisersProvider(_chargeItem, provider);
        _list.Add(itemSubsidisersProvider);
      }

      return itemSubsidisersProvider.Add(id, name, fee);
    }

    /// <summary>
    /// Builds a new group for each provider under the new item, saving every copied subsidiser
    /// against both the new item and the provider.
    /// </summary>
    public void Copy(ChargeItem oldChargeItem, ChargeItem newChargeItem) {
      foreach (ItemSubsidisersProvider itemSubsidisersProvider in _list) {
        ItemSubsidisersProvider newItemSubsidisersProvider = new ItemSubsidisersProvider(newChargeItem, itemSubsidisersProvider.Provider);
        foreach (Subsidiser subsidiser in itemSubsidisersProvider.List) {
          Subsidiser copySubsidiser = subsidiser.Copy(subsidiser);
          copySubsidiser.Save(newChargeItem, newItemSubsidisersProvider.Provider);
          copySubsidiser.DataList = newItemSubsidisersProvider;
          newItemSubsidisersProvider.List.Add(copySubsidiser);
        }
        newChargeItem.ItemSubsidisersProviders.List.Add(newItemSubsidisersProvider);
      }
    }
  }
}
