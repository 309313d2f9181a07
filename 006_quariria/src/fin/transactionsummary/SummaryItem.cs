/*
 * Represents one row of a transaction summary grid, whose eleven columns follow the SummaryColumns
 * indexes. A row is a detail line, a subtotal line or a heading line, and ToCell turns it into
 * cell text. A column shows only when the owning SummaryList's GroupBy uses it; All and Audit show
 * every column. Subtotal rows are built by passing detail rows to Add, which sums only the money
 * and quantity fields. The formatting helpers differ in how they treat near-zero values and
 * whether they keep cents, and all of them put negatives in parentheses.
 */
using System;
using quariria.model;
using quariria.setup;

namespace quariria.fin.transactionsummary
{
    /**
     * Holds an item in the summary.
     * @package quariria
     */
    public class SummaryItem : DataItem
    {
        /** Holds the line type. Default is details. */
        public SummaryLineType LineType = SummaryLineType.Details;
        /** Holds the key. */
        public string Key = "";
        /** Holds the first split. */
        public string Split1 = "";
        /** Holds the second split. */
        public string Split2 = "";
        /** Holds the date */
        public DateTime Date = DateTime.Now;
        /** Holds the created time */
        public DateTime Created = DateTime.Now;
        /** Holds the transaction id */
        public int TransactId = 0;
        /** Holds the link */
        public int? Link;
        /** Holds the link type */
        public string LinkType = "";
        /** Holds the linked to type. */
        public string LinkedToType = "";
        /** Holds the provider id */
        public int ProviderId = 0;
        /** Holds the location */
        public string Location = "";
        /** Holds the revenue id */
        public int RevenueId = 0;
        /** Holds the master id */
        public int MasterId = 0;
        /** Holds the master type */
        public string MasterType = "";
        /** Holds the payee */
        public string Payee = "";
        /** Holds the item id */
        public int ItemId = 0;
        /** Holds the item code */
        public string ItemCode = "";
        /** Holds the item category */
        public string ItemCategory = "";
        /** Holds the payment type */
        public string PaymentType = "";
        /** Holds the debit quantity */
        public decimal DebitQty = 0.00M;
        /** Holds the debit */
        public decimal Debit = 0.00M;
        /** Holds the debit gst */
        public decimal DebitGST = 0.00M;
        /** Holds the billed to person */
        public string BilledTo = "";
        /** Holds the credit */
        public decimal Credit = 0.00M;
        /** Holds the credit gst */
        public decimal CreditGST = 0.00M;
        /** Holds the transaction type */
        public string Type = "";
        /** Holds the quote */
        public decimal Quote = 0.00M;
        /** Holds the quote gst */
        public decimal QuoteGST = 0.00M;
        /** Holds the subsidy */
        public decimal Subsidy = 0.00M;
        /** Flags as processed */
        public bool Processed = false;
        /** Flags as discount processed. */
        public bool DiscountProcessed = false;

        /** Default constructor */
        public SummaryItem() { }

        /// <summary>
        /// split1 and split2 are shown in columns 1 and 2, but only when lineType is SubTotals.
        /// dataList must be the SummaryList that ToCell later reads GroupBy from, and the row is
        /// marked Primary.
        /// </summary>
        public SummaryItem(string split1, string split2, SummaryLineType lineType, DataList dataList)
        {
            Split1 = split1;
            Split2 = split2;
            LineType = lineType;
            DataList = dataList;
            Primary = true;
        }

        /// <summary>
        /// True when either GST amount is non-zero, however small, even if the two cancel out.
        /// Quote GST is not considered.
        /// </summary>
        public bool HasGST()
        {
            return CreditGST != 0.00M || DebitGST != 0.00M;
        }
        /**
         * Adds a summary item to this item.
         * @param summaryItem SummaryItem The summary item to add.
         */
        public void Add(SummaryItem summaryItem)
        {
            // Only the eight numeric totals accumulate. Key, split, date, text and flag fields
            // keep their values, so a subtotal row keeps its own labels. Adding the same item
            // twice counts it twice. Quote, QuoteGST and Subsidy are summed even though ToCell
            // never shows them.
            DebitQty += summaryItem.DebitQty;
            Debit += summaryItem.Debit;
            DebitGST += summaryItem.DebitGST;
            Credit += summaryItem.Credit;
            CreditGST += summaryItem.CreditGST;
            Quote += summaryItem.Quote;
            QuoteGST += summaryItem.QuoteGST;
            Subsidy += summaryItem.Subsidy;
        }

        /**
         * Formats the decimal.
         * @param d decimal The decimal value.
         * @return String The formatted string.
         */
        private string FormatDecimal(decimal d)
        {
            // Amounts strictly between -0.01 and 0.01 print as blank, so cells that round to zero
            // stay empty. For example 0.004 gives "" and -1234.5 gives "(1,234.50)".
            if (d > -0.01M && d < 0.01M)
            {
                return "";
            }
            else
            {
                if (d < 0.00M)
                {
                    return "(" + (-d).ToString("#,##0.00") + ")";
                }
                else
                {
                    return d.ToString("#,##0.00");
                }
            }
        }

        /// <summary>
        /// Works like FormatDecimal except that the near-zero band prints "0.00", so subtotal cells
        /// are never blank. For example 0.009 gives "0.00" and 2500 gives "2,500.00".
        /// </summary>
        public string FormatDecimalShowZero(decimal d)
        {
            if (d > -0.01M && d < 0.01M)
            {
                return "0.00";
            }
            else
            {
                if (d < 0.00M)
                {
                    return "(" + (-d).ToString("#,##0.00") + ")";
                }
                else
                {
                    return d.ToString("#,##0.00");
                }
            }
        }

        /// <summary>
        /// Only an exact zero prints blank. Any other value is rounded to a whole number with
        /// thousands separators, so 1234.4 gives "1,234" and 0.2 gives "0", not blank.
        /// </summary>
        public string FormatDecimalToInt(decimal d)
        {
            if (d == 0.00M)
            {
                return "";
            }
            else
            {
                return d.ToString("#,##0");
            }
        }

        /**
         * Gets the column.
         * @param columnMode Integer The column mode.
         * @param columnIndex Integer The column index.
         * @return String Returns the column based on columnMode and columnIndex.
         */
        public override string ToCell(int columnMode, int columnIndex)
        {
            // The cast requires DataList to be a SummaryList and throws InvalidCastException
            // otherwise. A null DataList leaves summaryList null, and the Details and Headings
            // branches then fail when they read GroupBy.
            SummaryList summaryList = (SummaryList)DataList;
            if (LineType == SummaryLineType.Details)
            {
                switch (columnIndex)
                {
                    case 0: // Date
                        // The date column appears for Date, All and Audit grouping. UseSystemDate
                        // picks Created, headed "System Date", over Date, headed "Operator Date".
                        if (summaryList.GroupBy == SummaryGroupBy.Date || summaryList.GroupBy == SummaryGroupBy.All || summaryList.GroupBy == SummaryGroupBy.Audit)
                        {
                            return (summaryList.UseSystemDate ? Created : Date).ToString("dd/MM/yyyy");
                        }
                        else
                        {
                            return "";
                        }

                    case 1: // Provider
                        if (summaryList.GroupBy == SummaryGroupBy.Provider || summaryList.GroupBy == SummaryGroupBy.ProviderName || summaryList.GroupBy == SummaryGroupBy.All || summaryList.GroupBy == SummaryGroupBy.Audit)
                        {
                            // The provider name is looked up in the shared provider list on every
                            // call. An id not found there gives an empty cell.
                            Provider provider = Providers.All.FindById(ProviderId);
                            return provider == null ? "" : provider.Name;
                        }
                        else
                        {
                            return "";
                        }
                    case 2: // Payee
                        // Column 2 holds different fields by grouping: Payee for Payee, All and
                        // Audit; Location for Provider and Location; and the revenue account name
                        // for Revenue. ProviderName grouping leaves it blank.
                        if (summaryList.GroupBy == SummaryGroupBy.Payee || summaryList.GroupBy == SummaryGroupBy.All || summaryList.GroupBy == SummaryGroupBy.Audit)
                        {
                            return Payee;
                        }
                        else if (summaryList.GroupBy == SummaryGroupBy.Provider || summaryList.GroupBy == SummaryGroupBy.Location)
                        {
                            return Location;
                        }
                        else if (summaryList.GroupBy == SummaryGroupBy.Revenue)
                        {
                            RevenueAccount revenueAccount = RevenueAccounts.All.FindById(RevenueId);
                            return revenueAccount == null ? "" : revenueAccount.Name;
                        }
                        else
                        {
                            return "";
                        }

                    case 3: // Item
                        // Column 3 shows the item code, or the item category when grouping by
                        // Category.
                        if (summaryList.GroupBy == SummaryGroupBy.Item || summaryList.GroupBy == SummaryGroupBy.All || summaryList.GroupBy == SummaryGroupBy.Audit)
                        {
                            return ItemCode;
                        }
                        else if (summaryList.GroupBy == SummaryGroupBy.Category)
                        {
                            return ItemCategory;
                        }
                        else
                        {
                            return "";
                        }
                    case 4: // PayType
                        // Pay type, like Billed To in column 8, appears only in the All and Audit
                        // layouts.
                        if (summaryList.GroupBy == SummaryGroupBy.All || summaryList.GroupBy == SummaryGroupBy.Audit)
                        {
                            return PaymentType;
                        }
                        else
                        {
                            return "";
                        }

                    case 5: // Debit Qty
                        // Amount columns show whatever the grouping. The quantity drops decimals
                        // and blanks only an exact zero, while money columns blank anything under
                        // a cent.
                        return FormatDecimalToInt(DebitQty);

                    case 6: // Debit
                        return FormatDecimal(Debit);

                    case 7: // Debit GST
                        return FormatDecimal(DebitGST);

                    case 8: // Billed To
                        if (summaryList.GroupBy == SummaryGroupBy.All || summaryList.GroupBy == SummaryGroupBy.Audit)
                        {
                            return BilledTo;
                        }
                        else
                        {
                            return "";
                        }

                    case 9: // Credit
                        return FormatDecimal(Credit);

                    case 10: // Credit GST
                        return FormatDecimal(CreditGST);

                }
            }
            else if (LineType == SummaryLineType.SubTotals)
            {
                // Subtotal rows put the split labels in columns 1 and 2 and "TOTAL" in column 4.
                // Columns 0, 3 and 8 have no case and come out blank at the final return. Amounts
                // use FormatDecimalShowZero, so a zero total still reads "0.00".
                switch (columnIndex)
                {
                    case 1: // Split1
                        return Split1;
                    case 2: // Split2
                        return Split2;
                    case 4: // Pay Type
                        return "TOTAL";
                    case 5: // Item Count
                        return FormatDecimalToInt(DebitQty);
                    case 6: // Debit
                        return FormatDecimalShowZero(Debit);
                    case 7: // Debit GST
                        return FormatDecimalShowZero(DebitGST);
                    case 9: // Credit
                        return FormatDecimalShowZero(Credit);
                    case 10: // Credit GST
                        return FormatDecimalShowZero(CreditGST);
                }
            }
            else if (LineType == SummaryLineType.Headings)
            {
                // Heading texts repeat the Details branch's GroupBy tests column by column, so a
                // column that is blank in detail rows also has a blank heading. Both branches need
                // the same change when a grouping rule changes.
                switch (columnIndex)
                {
                    case 0: // Date
                        if (summaryList.GroupBy == SummaryGroupBy.Date || summaryList.GroupBy == SummaryGroupBy.All || summaryList.GroupBy == SummaryGroupBy.Audit)
                        {
                            return summaryList.UseSystemDate ? "System Date" : "Operator Date";
                        }
                        else
                        {
                            return "";
                        }

                    case 1: // Provider
                        if (summaryList.GroupBy == SummaryGroupBy.Provider || summaryList.GroupBy == SummaryGroupBy.ProviderName || summaryList.GroupBy == SummaryGroupBy.All || summaryList.GroupBy == SummaryGroupBy.Audit)
                        {
                            return "Provider";
                        }
                        else
                        {
                            return "";
                        }
                    case 2: // Payee
                        if (summaryList.GroupBy == SummaryGroupBy.Payee || summaryList.GroupBy == SummaryGroupBy.All || summaryList.GroupBy == SummaryGroupBy.Audit)
                        {
                            return "Payee";
                        }
                        else if (summaryList.GroupBy == SummaryGroupBy.Provider || summaryList.GroupBy == SummaryGroupBy.Location)
                        {
                            return "Location";
                        }
                        else if(summaryList.GroupBy == SummaryGroupBy.Revenue)
                        {
                            return "Revenue";
                        }
                        else
                        {
                            return "";
                        }

                    case 3: // Item
                        if (summaryList.GroupBy == SummaryGroupBy.Item || summaryList.GroupBy == SummaryGroupBy.All || summaryList.GroupBy == SummaryGroupBy.Audit)
                        {
                            return "Item";
                        }
                        else if (summaryList.GroupBy == SummaryGroupBy.Category)
                        {
                            return "Category";
                        }
                        else
                        {
                            return "";
                        }
                    case 4: // PayType
                        if (summaryList.GroupBy == SummaryGroupBy.All || summaryList.GroupBy == SummaryGroupBy.Audit)
                        {
                            return "Pay Type";
                        }
                        else
                        {
                            return "";
                        }

                    case 5: // Debit Qty
                        // Amount headings are fixed whatever the grouping. The two GST columns
                        // share the title "GST" and are told apart only by their positions after
                        // "Billed" and "Received".
                        return "Qty";

                    case 6: // Debit
                        return "Billed";

                    case 7: // Debit GST
                        return "GST";

                    case 8: // Billed To
                        if (summaryList.GroupBy == SummaryGroupBy.All || summaryList.GroupBy == SummaryGroupBy.Audit)
                        {
                            return "Billed To";
                        }
                        else
                        {
                            return "";
                        }

                    case 9: // Credit
                        return "Received";

                    case 10: // Credit GST
                        return "GST";

                }
            }
            // Reached for a column index with no case in its branch, including any index outside 0
            // to 10, and for any other LineType.
            return "";
        }
    }
}
