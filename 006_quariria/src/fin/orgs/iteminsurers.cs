/*
 * An Insurers list that adds nothing beyond passing its owner through.
 */
using quariria.model;

namespace quariria.fin.orgs {
  public class ItemInsurers : Insurers {
    public ItemInsurers(DataItem owner) : base(owner) {
    }
  }
}
