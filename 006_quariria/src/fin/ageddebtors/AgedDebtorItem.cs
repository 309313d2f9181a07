/*
 * Defines the grid column positions for an aged-debtor report and a row type that turns itself
 * into one cell per column. The text depends on whether the row is a detail line, a subtotal or a
 * heading. Detail rows show the debtor, the phone numbers, and provider and revenue names looked
 * up by id in the global setup lists. They also show the four aging buckets and the total as
 * formatted numbers. Subtotal rows build up their bucket amounts from other rows through Add and
 * label themselves with their two split values. Heading rows read the owning AgedDebtorList's
 * grouping mode and overdue descriptions, so DataList must be an AgedDebtorList before ToCell is
 * called on one.
 */
using lanvevel;
using quariria.model;

namespace quariria.fin.ageddebtors
{
    /// <summary>
    /// Columns indexes - corresponds with position of columns in grid
    /// </summary>
    public class AgedDebtorColumns
    {
        /// <summary>
        /// NUM_FIELDS equals the count of indexes 0 to 11 below. ToCell switches on these same
        /// values, so renumbering one moves its data into a different grid column.
        /// </summary>
        public const int NUM_FIELDS = 12;
        public const int DEBTOR = 0;
        public const int HOME = 1;
        public const int WORK = 2;
        public const int MOBILE = 3;
        public const int PROVIDER = 4;
        public const int LOCATION = 5;
        public const int REVENUE = 6;
        /// <summary>
        /// THIRD, SECOND, FIRST and CURRENT are the aging buckets. Heading text for the first three
        /// comes from the list's OverdueDateDescription3, 2 and 1, in that order.
        /// </summary>
        public const int THIRD = 7;
        public const int SECOND = 8;
        public const int FIRST = 9;
        public const int CURRENT = 10;
        public const int TOTAL = 11;
    }

    public class AgedDebtorItem : DataItem
    {
        public int TransactId = 0;
        public int MasterId = 0;
        public string MasterType;
        public string PhoneHome;
        public string PhoneWork;
        public string PhoneMobile;
        public string Warning;
        public System.DateTime Date;
        /// <summary>
        /// Defaults to Details, so an item built with the parameterless constructor renders as a
        /// detail row.
        /// </summary>
        public AgedDebtorsLineType LineType = AgedDebtorsLineType.Details;
        public string Key = "";
        public string Split1 = "";
        public string Split2 = "";
        public int ProviderId = 0;
        public int RevenueId = 0;
        public string Location = "";
        public int ItemId = 0;
        public string ItemCode = "";
        public string ItemCategory = "";
        public string Details = "";
        public string Debtor = "";
        public decimal Current = 0M;
        public decimal First = 0M;
        public decimal Second = 0M;
        public decimal Third = 0M;
        /// <summary>
        /// Add sums Total on its own rather than recomputing it from the buckets, so a subtotal's
        /// Total equals the sum of the added rows' Total fields.
        /// </summary>
        public decimal Total = 0M;
        public bool WriteOffAvailable = false;

        public AgedDebtorItem()
        {
        }

        /// <summary>
        /// Builds a grouping row. Split1 and Split2 become the debtor and home column labels of a
        /// subtotal row, and Primary is set true. The list passed in must be an AgedDebtorList,
        /// because ToCell casts it.
        /// </summary>
        public AgedDebtorItem(string split1, string split2, AgedDebtorsLineType lineType, DataList dataList)
        {
            Split1 = split1;
            Split2 = split2;
            LineType = lineType;
            DataList = dataList;
            Primary = true;
        }

        /// <summary>
        /// Adds the five money fields of another item into this one and leaves every other field
        /// alone. For example, adding a row with Current 10.00 and Total 10.00 to a subtotal at
        /// 5.00 and 5.00 leaves 15.00 and 15.00.
        /// </summary>
        public void Add(AgedDebtorItem agedDebtorItem)
        {
            Current += agedDebtorItem.Current;
            First += agedDebtorItem.First;
            Second += agedDebtorItem.Second;
            Third += agedDebtorItem.Third;
            Total += agedDebtorItem.Total;
        }

        public override string ToCell(int columnMode, int columnIndex)
        {
            // The cast runs before any LineType test, so any row type throws InvalidCastException
            // when DataList is set to some other list type.
            var adl = (AgedDebtorList)DataList;
            if (LineType == AgedDebtorsLineType.Details)
            {
                switch (columnIndex)
                {
                    case AgedDebtorColumns.DEBTOR:
                        return Debtor;
                    case AgedDebtorColumns.HOME:
                        return PhoneHome;
                    case AgedDebtorColumns.WORK:
                        return PhoneWork;
                    case AgedDebtorColumns.MOBILE:
                        return PhoneMobile;
                    case AgedDebtorColumns.PROVIDER:
                        // The provider is looked up by id on each render. An id with no match
                        // gives an empty cell instead of an error.
                        var provider = quariria.setup.Providers.All.FindById(ProviderId);
                        return (provider == null) ? "" : provider.Name;
                    case AgedDebtorColumns.LOCATION:
                        return Location;
                    case AgedDebtorColumns.REVENUE:
                        var revenue = quariria.setup.RevenueAccounts.All.FindById(RevenueId);
                        return (revenue == null) ? "" : revenue.Name;
                    case AgedDebtorColumns.THIRD:
                        // "#,##0.00" uses the current culture, so under a comma-grouping,
                        // period-decimal culture 1234.5 shows as 1,234.50 and zero shows as 0.00.
                        return Third.ToString("#,##0.00");
                    case AgedDebtorColumns.SECOND:
                        return Second.ToString("#,##0.00");
                    case AgedDebtorColumns.FIRST:
                        return First.ToString("#,##0.00");
                    case AgedDebtorColumns.CURRENT:
                        return Current.ToString("#,##0.00");
                    case AgedDebtorColumns.TOTAL:
                        return Total.ToString("#,##0.00");
                }
            }
            else
                if (LineType == AgedDebtorsLineType.SubTotals)
                {
                    // Subtotal rows have no case for the phone, provider and location columns, so
                    // those fall through to the empty string at the end.
                    switch (columnIndex)
                    {
                        case AgedDebtorColumns.DEBTOR:
                            return Split1;
                        case AgedDebtorColumns.HOME:
                            return Split2;
                        case AgedDebtorColumns.REVENUE:
                            return "TOTAL";
                        case AgedDebtorColumns.THIRD:
                            return Third.ToString("#,##0.00");
                        case AgedDebtorColumns.SECOND:
                            return Second.ToString("#,##0.00");
                        case AgedDebtorColumns.FIRST:
                            return First.ToString("#,##0.00");
                        case AgedDebtorColumns.CURRENT:
                            return Current.ToString("#,##0.00");
                        case AgedDebtorColumns.TOTAL:
                            return Total.ToString("#,##0.00");
                    }
                }
                else
                    if (LineType == AgedDebtorsLineType.Headings)
                    {
                        switch (columnIndex)
                        {
                            case AgedDebtorColumns.DEBTOR:
                                // The debtor and phone headings appear only when grouping by
                                // Debtor or Audit; under other groupings those columns get a blank
                                // header.
                                return (adl.GroupBy == AgedDebtorsGroupBy.Debtor || (adl.GroupBy == AgedDebtorsGroupBy.Audit)) ? "Debtor" : "";
                            case AgedDebtorColumns.HOME:
                                return (adl.GroupBy == AgedDebtorsGroupBy.Debtor || (adl.GroupBy == AgedDebtorsGroupBy.Audit)) ? "Home" : "";
                            case AgedDebtorColumns.WORK:
                                return (adl.GroupBy == AgedDebtorsGroupBy.Debtor || (adl.GroupBy == AgedDebtorsGroupBy.Audit)) ? "Work" : "";
                            case AgedDebtorColumns.MOBILE:
                                return (adl.GroupBy == AgedDebtorsGroupBy.Debtor || (adl.GroupBy == AgedDebtorsGroupBy.Audit)) ? "Mobile" : "";
                            case AgedDebtorColumns.PROVIDER:
                                // The Provider heading shows under Provider, ProviderName, Debtor
                                // or Audit grouping. The Location heading below swaps ProviderName
                                // for Location.
                                return (adl.GroupBy == AgedDebtorsGroupBy.Provider || (adl.GroupBy == AgedDebtorsGroupBy.ProviderName) || (adl.GroupBy == AgedDebtorsGroupBy.Debtor) || (adl.GroupBy == AgedDebtorsGroupBy.Audit)) ? "Provider" : "";
                            case AgedDebtorColumns.LOCATION:
                                return (adl.GroupBy == AgedDebtorsGroupBy.Provider || (adl.GroupBy == AgedDebtorsGroupBy.Location) || (adl.GroupBy == AgedDebtorsGroupBy.Debtor) || (adl.GroupBy == AgedDebtorsGroupBy.Audit)) ? "Location" : "";
                            case AgedDebtorColumns.REVENUE:
                                // The Revenue heading shows only with None, Debtor or Audit
                                // grouping.
                                return (adl.GroupBy == AgedDebtorsGroupBy.None || (adl.GroupBy == AgedDebtorsGroupBy.Debtor) || (adl.GroupBy == AgedDebtorsGroupBy.Audit)) ? "Revenue" : "";
                            case AgedDebtorColumns.THIRD:
                                return (adl.OverdueDateDescription3);
                            case AgedDebtorColumns.SECOND:
                                return (adl.OverdueDateDescription2);
                            case AgedDebtorColumns.FIRST:
                                return (adl.OverdueDateDescription1);
                            case AgedDebtorColumns.CURRENT:
                                return "Current";
                            case AgedDebtorColumns.TOTAL:
                                return "Total";
                        }
                    }
            // Any column index not handled for the row's type, or a LineType other than the three
            // tested, yields an empty cell.
            return "";
        }
    }


}
