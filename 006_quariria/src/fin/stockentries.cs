/*
 * Loads stock transactions from the dbo.loadstock procedure into StockEntry items, filters them,
 * and supplies grid columns for several display modes. Load clears the list, runs the procedure
 * for one material facility or for all of them, and keeps only rows of the requested transaction
 * type. It finishes by selecting the first item and sorting by transaction date.
 * ReloadMaterialStock and GetLastStockEntry build on Load, while FilterByDate and Filter return
 * new lists that hold this list's items.
 */
using System;
using System.Data.SqlClient;
using quariria.fin.orgs;
using quariria.model;
using lanvevel;
using lanvevel.sql;
using System.Text.RegularExpressions;

namespace quariria.fin
{
    /// <summary>
    /// Stock item Collection
    /// </summary>
    public class StockEntries : DataList
    {
        public StockEntries(DataItem owner) : base(owner)
        {
        }

        /// <summary>
        /// Sorts in place by TranDate, earliest first. Sort uses this same order, so every Load
        /// ends in date order.
        /// </summary>
        public void SortByTransactionDate()
        {
            _list.Sort(
                (x, y) =>
                {
                    return ((StockEntry) x).TranDate.CompareTo(((StockEntry) y).TranDate);
                });
        }

        public override void Sort()
        {
            SortByTransactionDate();
        }

        public override void Refresh()
        {
            Load();
        }

        /// <summary>
        /// A null facility id clears the list without querying; otherwise the list is loaded for
        /// that id and type and then sorted.
        /// </summary>
        public void ReloadMaterialStock(int? matFacId, StockType? stockType, bool includeInactive)
        {
            if (matFacId != null)
            {
                Load(matFacId, stockType, includeInactive);
                Sort();
            }
            else
            {
                Clear();
            }
        }

        /// <summary>
        /// Loads stock for every facility with no type filter and without inactive entries. Refresh
        /// calls this, so a refresh drops whatever facility or type the list was last loaded with.
        /// </summary>
        public void Load()
        {
            Load(null, null);
        }

        public void Load(int? matFacId, StockType? stockType)
        {
            Load(matFacId, stockType, false);
        }

        /// <summary>
        /// Clear runs inside the update bracket, so the list is rebuilt rather than added to. The
        /// procedure receives the facility id and the includeInactive flag; the id is sent as null
        /// when it is null, zero or negative. The type filter is applied here row by row, not in
        /// the query.
        /// </summary>
        public void Load(int? matFacId, StockType? stockType, bool includeInactive)
        {
            DoBeginUpdate();
            Clear();

            "exec dbo.loadstock".with(
                "", 
                r =>
                {
                    bool createIt = true;

                    // there's a specific transaction we're trying to load                        
                    if (stockType != null)
                    {
                        // Adjustment and Return are treated as one group: asking for either keeps
                        // rows of both types. Each enum value is turned into its number through
                        // Enum.Parse and Convert.ToByte, then compared with the row's type byte.
                        if (stockType == StockType.Adjustment || stockType == StockType.Return)
                        {
                            if ((Convert.ToByte(Enum.Parse(typeof (StockType), StockType.Adjustment.ToString())) !=
                                 r.to<byte>("type")) &&
                                (Convert.ToByte(Enum.Parse(typeof (StockType), StockType.Return.ToString())) !=
                                 r.to<byte>("type")))
                            {
                                createIt = false;
                            }
                        }
                        else
                        {
                            // Any other requested type keeps only rows whose type byte equals that
                            // type's number exactly.
                            if (
                                Convert.ToByte(Enum.Parse(typeof (StockType), stockType.Value.ToString())) !=
                                r.to<byte>("type"))
                            {
                                createIt = false;
                            }
                        }
                    }

                    if (createIt)
                    {
                         // A stock id already added earlier in this same result set is reused, so
                         // a repeated id overwrites one item instead of adding a second.
                         StockEntry row =
                            FindById(r.to<int>("stockid")) ?? Add(r.to<int>("stockid"), "");

                        row.Notes = r.to<string>("notes");
                        row.DebtitemId = r.to<int>("FK_DEBTITEM_DEBTITEMID");
                        row.MatFacId = r.to<int>("FK_MaterialItem_MATFACID");

                        // Type bytes 1 to 5 map to Purchase, Adjustment, Sale, Return and
                        // BuyEstimate. Any other byte leaves Type untouched.
                        switch (r.to<byte>("type"))
                        {
                            case 1:
                                row.Type = StockType.Purchase;
                                break;
                            case 2:
                                row.Type = StockType.Adjustment;
                                break;
                            case 3:
                                row.Type = StockType.Sale;
                                break;
                            case 4:
                                row.Type = StockType.Return;
                                break;
                            case 5:
                                row.Type = StockType.BuyEstimate;
                                break;
                        }
                        row.Quantity = r.to<decimal>("qty");
                        row.Supplier = Suppliers.All.FindById(r.to<int>("FK_SUPPLIER_MASTERID"));
                        row.SupplierCode = r.to<string>("supplCode");
                        row.SupplierDescription = r.to<string>("supplDesc");
                        row.PackSize = r.to<int>("packSize");
                        row.GstPercentage = r.to<decimal>("gstPc");
                        row.GstInclusive = r.to<byte>("gstIncl") == 1;
                        row.OrderNumber = r.to<int>("orderNum");
                        // The material item is looked up from the row's item id together with the
                        // row's facility id.
                        row.MaterialItem = ChargeItems.LoadMaterialItemById(r.to<int>("matFac_ItemID"),
                                                                             Convert.ToInt32(
                                                                                 r.to<int>(
                                                                                     "FK_FACILITY_FACILITYID")));
                        row.Created = r.to<DateTime>("created");
                        row.Creator = r.to<string>("creator");
                        row.Fee = r.to<decimal>("fee");
                        row.Buyer = r.to<string>("buyer");
                        row.TranDate = r.to<DateTime>("trandate");
                        row.Status = r.to<byte>("status");
                    }
                },
                // set up the sproc params...
                matFacId == null || matFacId.Value <= 0 ? (int?) null : matFacId,
                includeInactive
                );

            SelectedIndex = 0;
            Sort();
            DoEndUpdate();
        }

        public StockEntry Add(int? id, string name)
        {
            return Add<StockEntry>(id, name);
        }

        /// <summary>
        /// Builds an unsaved entry in memory for the given material, facility id and type, with
        /// quantity and pack size both starting at 1. It is not added to any list.
        /// </summary>
        public static StockEntry New(ChargeItem materialItem, int matfacId, StockType typeOfMaterial)
        {
            StockEntry col = new StockEntry();

            col.MaterialItem = materialItem;
            col.MatFacId = matfacId;
            col.Quantity = 1;
            col.PackSize = 1;
            col.Type = typeOfMaterial;

            return col;
        }

        /// <summary>
        /// Uses a separate temporary list, so this list is left untouched. After loading the
        /// material's stock of the given type (Adjustment and Return count together) and sorting by
        /// date, the last item is the one with the latest transaction date. Null is returned when
        /// there is no such entry, including when the material's facility id is null and the list
        /// is simply cleared.
        /// </summary>
        public static StockEntry GetLastStockEntry(ChargeItem material, StockType typeOfMaterial)
        {
            StockEntries stockEntries = new StockEntries(null);

            stockEntries.ReloadMaterialStock(material.MatfacId, typeOfMaterial, false);
            stockEntries.SortByTransactionDate();

            if (stockEntries.Count > 0)
            {
                return stockEntries[stockEntries.Count - 1] as StockEntry;
            }
            return null;
        }

        public StockEntry FindById(int? id)
        {
            return FindById<StockEntry>(id);
        }

        /// <summary>
        /// Keeps entries in a half-open range: on or after startdate and strictly before enddate,
        /// with either bound left open when it is null. For example, a start at midnight of one day
        /// and an end at midnight of the next keeps only that day's entries, and an entry stamped
        /// exactly at the end bound is dropped.
        /// </summary>
        public DataList FilterByDate(DateTime? startdate, DateTime? enddate)
        {
            StockEntries filteredList = new StockEntries(null);

            foreach (StockEntry coll in List)
            {
                if (startdate!=null && coll.TranDate < startdate)
                    continue;
                if (enddate!=null && coll.TranDate >= enddate)
                    continue;

                filteredList.List.Add(coll);
                filteredList.IdHash.Add(coll.Id, coll);
            }
            return filteredList;
        }

        public override string AvailableFilterTypes()
        {
            return "Status:Active,Inactive;";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Name,ShortCode";
        }

        public override DataList Filter(string type, string match)
        {
            // The pattern is the upper-cased match with regex characters escaped, then * turned
            // into .* and ? into a single-character dot, anchored at the start. For example,
            // "ab*c" becomes ^AB.*C.*, which matches a name such as "abxc" because names are
            // upper-cased before testing.
            Regex expr = new Regex("^" + Regex.Escape(match.ToUpper()).Replace("\\*",".*").Replace("\\?",".") + ".*");

            StockEntries filteredList = new StockEntries(null);
            foreach (StockEntry col in List)
            {
                bool addIt = false;

                // Status 0 counts as active and any other status as inactive. MatFac keeps items
                // whose facility id, written as text, equals the match exactly.
                if (type == "Status")
                {
                    if (match == "Active")
                        addIt = (col.Status == 0);
                    else
                        if (match == "Inactive")
                            addIt = (col.Status != 0);
                }
                else
                    if (type == "Name")
                        addIt = (expr.IsMatch(col.Name.ToUpper())||(col.Name.ToUpper().StartsWith(match.ToUpper())));
                    else
                        if (type == "MatFac")
                            addIt = (col.MatFacId.ToString() == match);
                        else
                            if (type == "StockType")
                            {
                                // The match must be a StockType name, or Enum.Parse throws. As in
                                // Load, asking for Adjustment or Return keeps items of either
                                // type.
                                StockType subType = (StockType)Enum.Parse(typeof (StockType), match);
                                if (subType == StockType.Adjustment || subType == StockType.Return)
                                {
                                    if (col.Type == StockType.Adjustment || col.Type == StockType.Return)
                                        addIt = true;
                                }
                                else
                                {
                                    if (col.Type == subType)
                                        addIt = true;
                                }
                            }

                if (addIt)
                {
                    filteredList.List.Add(col);
                    filteredList.IdHash.Add(col.Id, col);
                }
            }
            return filteredList;
        }

        /// <summary>
        /// Modes 2 to 6 each have their own column set. Any other mode, such as 0 or 1, gets the
        /// supplier layout. The names for each mode must stay in step with ColumnWidths.
        /// </summary>
        public override string[] ColumnNames(int columnMode)
        {
            if (columnMode== 2)
                return new string[] { "Date", "Transaction Type", "Quantity", "PackSize", "Total Price" };
            else
                if (columnMode == 3) 
                    return new string[] { "Date", "Transaction Type", "Notes", "Quantity" };
                else
                    if (columnMode == 4)
                        return new string[] { "Date", "Transaction Type", "Buyer", "Quantity", "Pack Size", "Total GST(Excl)", "Total GST(Incl)", "GST" };
                    else
                        if (columnMode == 5)
                            return new string[] { "Date", "Supplier", "Supplier Description", "Supplier Ref. Code", "Quantity", "Pack Size", "Total GST(Excl)", "Total GST(Incl)", "GST" };
                        else
                            if (columnMode == 6)
                                return new string[] { "Date", "User", "Transaction Type", "Quantity", "Pack Size", "Total Price" };
                            else
                                return new string[] { "Date", "Supplier", "Supplier Description", "Supplier Ref. Code", "Quantity", "Pack Size", "Total Price" };
        }

        /// <summary>
        /// Each mode returns exactly as many widths as ColumnNames returns names for that mode, for
        /// example 5 for mode 2 and 9 for mode 5, so changing one array means changing its partner
        /// too.
        /// </summary>
        public override int[] ColumnWidths(int columnMode)
        {
            if (columnMode == 2)
                return new int[] { 80, 150, 70, 70, 70 };
            else
                if (columnMode == 3)
                    return new int[] { 80, 100, 200, 70 };
                else
                    if (columnMode == 4)
                        return new int[] { 80, 100, 150, 80, 80, 90, 90, 60 };
                    else
                        if (columnMode == 5)
                            return new int[] { 80, 100, 120, 110, 80, 80, 90, 90, 60 };
                        else
                            if (columnMode == 6)
                                return new int[] { 80, 100, 150, 70, 70, 70 };
                            else
                                return new int[] { 80, 150, 100, 100, 70, 70, 70 };
        }
    }
}
