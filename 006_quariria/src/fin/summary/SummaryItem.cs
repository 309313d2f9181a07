/*
 * Builds the rows of a financial summary report: each row holds money, quantity and GST totals for
 * one transaction or group, and renders them as text cells for a grid of columns 0 to 31. Detail
 * rows are merged into group rows with Add, or overwritten in bulk with CopyAmounts. The derived
 * figures (TotalPaid, TotalCharged, TotalAdjustments, Owing, TotalFee) are computed on demand from
 * the stored amounts and are not cached. ToCell picks a layout from LineType and reads grouping,
 * GST and report-type settings from the owning DataList, which it casts to SummaryList.
 */
using System;
using System.Linq;
using quariria.setup;
using quariria.fin.orgs;
using quariria.model;

namespace quariria.fin.summary
{
    public class SummaryItem : DataItem
    {
        // for summary list header rows
        public string Split1 = "";
        /// <summary>
        /// Split2 supplies the label in column 1 of TotalsGST rows, in the same way Split1 does for
        /// Totals rows; ToCell strips any parenthesised text from both before display.
        /// </summary>
        public string Split2 = "";
        /// <summary>
        /// ToCell chooses its switch from this value. Rows made with the parameterless constructor
        /// keep Details, so they format as detail lines.
        /// </summary>
        public SummaryLineType LineType = SummaryLineType.Details;

        public string Key = "";
        public string Type = "";
        public string LinkType = "";
        public string LinkedToType = "";
        public int MasterId = 0;
        public string MasterType = "";
        public string Patient = "";
        public int TransactId = 0;
        public int? Link = null;
        public string InvoiceNumber = "";
        public bool IsQuote = false;
        /// <summary>
        /// Both dates default to the moment the row is constructed. ToCell column 0 shows Created
        /// when the list's UseSystemDate is set, and Date otherwise.
        /// </summary>
        public DateTime Date = DateTime.Now;
        public DateTime Created = DateTime.Now;
        public User User = null;
        public int ProviderId = 0;
        public int RevenueId = 0;
        public int? DSProviderId = null;        // not null is a Daystay payment or charge
        public FeeScaler Feescaler = null;
        public Insurer Insurer = null;
        public Subsidiser Subsidiser = null;
        public string PaymentType = "";  // Empty if multiple payment types grouped together

        public int ItemId = 0;
        public string ItemCode = "";
        public string ItemCategory = "";
        public string ItemDetails = "";
        public decimal Quantity = 0.00m;
        public decimal QuantityPayments = 0.00m;
        public decimal Materials = 0.00m;
        public decimal Fee = 0.00m;
        public decimal Quote = 0.00m;
        public decimal Paid = 0.00m;
        public decimal Subsidy = 0.00m;
        public decimal Refunded = 0.00m;
        public decimal WriteOffs = 0.00m;
        public decimal Discounts = 0.00m;
        public decimal ManualCredits = 0.00m;
        public decimal Excess = 0.00m;
        public decimal Adjustments = 0.00m;
        public decimal Resubmitted = 0.00m;
        public decimal Reversed = 0.00m;
        /// <summary>
        /// Add keeps these names while every merged row agrees and clears them to empty once two
        /// rows differ. Column 31 shows the To and From names joined with no separator.
        /// </summary>
        public string RedirectorToNames = "";
        public string RedirectorFromNames = "";
        /// <summary>
        /// RedirectedFrom raises TotalCharged and RedirectedTo lowers it. The quote variants only
        /// feed the net quotes figure in column 24.
        /// </summary>
        public decimal RedirectedTo = 0.00m;
        public decimal RedirectedFrom = 0.00m;
        public decimal RedirectedQuoteTo = 0.00m;
        public decimal RedirectedQuoteFrom = 0.00m;

        public SummaryItem BatchedTransact = null;
        /// <summary>
        /// When set, Add merges this record's Status characters into BatchStatuses, and ToCell
        /// shows its Number, BatchDate and BatchedMasterName. When null, those cells are blank.
        /// </summary>
        public BatchDictionaryRecord BatchDictionaryRecord = null;
        public bool Waiting = false;
        public decimal Batched = 0.00m;

        public decimal BatchesDeclined = 0.00m;
        public decimal BatchesOverpayment = 0.00m;
        public decimal BatchesOverpaymentCredits = 0.00m;

        public decimal GST = 0.00m;
        public decimal GSTProRata = 0.00m;
        public decimal TotalBilledGST = 0.00m;
        public decimal TotalReceivedGST = 0.00m;

        public decimal TotalPatientBilledGross = 0.00m;
        public decimal TotalPatientBilledAdjustments = 0.00m;
        public decimal TotalPatientBilledQuantity = 0.00m;
        public decimal TotalPatientBilledGST = 0.00m;

        public decimal TotalPatientPaidGross = 0.00m;
        public decimal TotalPatientPaidRefunded = 0.00m;
        public decimal TotalPatientPaidQuantity = 0.00m;
        public decimal TotalPatientPaidGST = 0.00m;

        public decimal TotalOrganisationBilledGross = 0.00m;
        public decimal TotalOrganisationBilledAdjustments = 0.00m;
        public decimal TotalOrganisationBilledQuantity = 0.00m;
        public decimal TotalOrganisationBilledGST = 0.00m;

        public decimal TotalOrganisationPaidGross = 0.00m;
        public decimal TotalOrganisationPaidRefunded = 0.00m;
        public decimal TotalOrganisationPaidQuantity = 0.00m;
        public decimal TotalOrganisationPaidGST = 0.00m;

        public bool IsGST = false;
        public bool ReversalOfGST = false;
        public bool Processed = false;
        public bool DiscountProcessed = false;
        public bool ManualCreditProcessed = false;
        public bool WriteoffProcessed = false;
        /// <summary>
        /// Summed by Add, and also added (not assigned) by CopyAmounts.
        /// </summary>
        public int NumTransactions = 0;
        public string ProviderGroup = "";
        /// <summary>
        /// Holds each distinct batch status character once, in the order first seen.
        /// SetBatchStatusInOrder rewrites it into a fixed order for display.
        /// </summary>
        public string BatchStatuses = "";

        /// <summary>
        /// Used for detail rows. All amounts start at zero and LineType stays Details.
        /// </summary>
        public SummaryItem() : base()
        {
        }

        // for header Summary Rows
        public SummaryItem(string split1, string split2, SummaryLineType lineType, DataList dataList)
            : base()
        {
            // Header and total rows carry their labels and line type from the start. DataList must
            // be a SummaryList, because GSTTag and ToCell cast it without checking.
            Split1 = split1;
            Split2 = split2;
            LineType = lineType;
            DataList = dataList;
            Primary = true;
        }

        public bool HasGST()
        {
            // True when a GST amount is present, or when the row is flagged IsGST and any of Fee,
            // Materials, Quote or Paid is nonzero. For example, IsGST with only Paid = 5 gives
            // true, while IsGST with every one of those amounts at zero gives false.
            return GST != 0.00m || (IsGST &&
                ((Fee != 0.0m || Materials != 0.0m || Quote != 0.00m)
                        || Paid != 0.00m));
        }

        public string GSTTag()
        {
            // IsGST takes priority and yields "(gst)". Otherwise a nonzero GST is tagged "(inc)"
            // under the two inclusive ShowGST modes and "(ex)" under the two exclusive ones. Any
            // other mode, or zero GST, gives an empty tag.
            SummaryList sl = (SummaryList)DataList;
            string tag = "";

            if (this.IsGST)
                tag = "(gst)";
            else
                if (this.GST != 0.00m)
                {
                    if (sl.ShowGST == SummaryGST.InclusiveOnly || sl.ShowGST == SummaryGST.InclusiveAndGST)
                        tag = "(inc)";
                    else
                        if (sl.ShowGST == SummaryGST.ExclusiveOnly || sl.ShowGST == SummaryGST.ExclusiveAndGST)
                            tag = "(ex)";
                }

            return tag;
        }

        public decimal TotalPaid()
        {
            // Net money received. For example, Paid 50 and Refunded 10 give 40.
            return Paid - Refunded;
        }

        public decimal Owing()
        {
            // Worked example: Fee 100, Materials 20 and Subsidy 30 give TotalCharged 90. Paid 50
            // and Refunded 10 give TotalPaid 40. WriteOffs 5 gives TotalAdjustments -5. Owing is
            // therefore 90 - 40 - 5 = 45.
            return TotalCharged() - TotalPaid() + TotalAdjustments();
        }

        public decimal TotalAdjustments()
        {
            // Reversed and BatchesOverpayment raise the balance; every other term lowers it. For
            // example, Reversed 10, Discounts 3 and Excess 2 give 10 - 3 - 2 = 5.
            return Reversed - WriteOffs - Discounts - ManualCredits - Adjustments - BatchesDeclined + BatchesOverpayment - Excess;
        }

        public decimal TotalCharged()
        {
            // Quote is not part of the charge. Batched amounts and redirections are. For example,
            // Fee 100, Materials 0, Subsidy 20 and RedirectedTo 30 give 50.
            return Fee + Materials - Subsidy + Batched + RedirectedFrom - RedirectedTo;
        }

        public decimal TotalFee()
        {
            // Unlike TotalCharged, this ignores Subsidy, Batched and redirections, and it folds in
            // reversals and adjustments instead. For example, Fee 100, Materials 20, Reversed 10
            // and Adjustments 5 give 125.
            return Fee + Materials + Reversed - Adjustments - BatchesOverpaymentCredits;
        }

        public void Add(SummaryItem fsd)
        {
            // Merges another row into this aggregate. InvoiceNumber and TransactId end up as those
            // of the last row added. Date, Patient, provider and item fields are left as they
            // were.
            InvoiceNumber = fsd.InvoiceNumber;
            TransactId = fsd.TransactId;

            // Quantities, GST and payments accumulate by simple addition, so adding the same row
            // twice counts it twice.
            Quantity += fsd.Quantity;
            QuantityPayments += fsd.QuantityPayments;
            GST += fsd.GST;
            Paid += fsd.Paid;

            // Keeps the first non-empty payment type and clears it to empty once a different one
            // arrives. For example, "Cash" then "Card" gives "", and "Cash" then "Cash" stays
            // "Cash".
            if (PaymentType == "")
                PaymentType = fsd.PaymentType;
            else
                if (fsd.PaymentType != PaymentType)
                    PaymentType = "";
 
            Refunded += fsd.Refunded;

            RedirectedTo += fsd.RedirectedTo;
            RedirectedQuoteTo += fsd.RedirectedQuoteTo;

            // An incoming blank name leaves the current name alone. A differing non-blank name
            // clears it, so a group redirected to several providers shows no name.
            if(fsd.RedirectorToNames != "")
                if (RedirectorToNames == "")
                    RedirectorToNames = fsd.RedirectorToNames;
                else
                    if(fsd.RedirectorToNames != RedirectorToNames)
                        RedirectorToNames = "";  // different provider redirected to more than 1 provider

 
            RedirectedFrom += fsd.RedirectedFrom;
            RedirectedQuoteFrom += fsd.RedirectedQuoteFrom;

            // Same merge rule as RedirectorToNames, applied to the From side.
            if (fsd.RedirectorFromNames != "")
            {
                if (RedirectorFromNames == "")
                    RedirectorFromNames = fsd.RedirectorFromNames;
                else
                    if (fsd.RedirectorFromNames != RedirectorFromNames)
                        RedirectorFromNames = ""; // different provider redirected to more than 1 provider            
            }
                
            // The remaining amounts are summed field by field. A new amount field is only
            // aggregated if it is added here and also copied in CopyAmounts.
            BatchesDeclined += fsd.BatchesDeclined;
            BatchesOverpayment += fsd.BatchesOverpayment;
            BatchesOverpaymentCredits += fsd.BatchesOverpaymentCredits;
            WriteOffs += fsd.WriteOffs;
            Discounts += fsd.Discounts;
            ManualCredits += fsd.ManualCredits;
            Excess += fsd.Excess;
            Adjustments += fsd.Adjustments;
            Resubmitted += fsd.Resubmitted;
            Reversed += fsd.Reversed;
            Materials += fsd.Materials;
            Fee += fsd.Fee;
            Quote += fsd.Quote;
            Subsidy += fsd.Subsidy;
            Batched += fsd.Batched;

            TotalBilledGST += fsd.TotalBilledGST;
            TotalReceivedGST += fsd.TotalReceivedGST;

            TotalOrganisationBilledGross += fsd.TotalOrganisationBilledGross;
            TotalOrganisationBilledAdjustments += fsd.TotalOrganisationBilledAdjustments;
            TotalOrganisationBilledQuantity += fsd.TotalOrganisationBilledQuantity;
            TotalOrganisationBilledGST += fsd.TotalOrganisationBilledGST;
            TotalOrganisationPaidGross += fsd.TotalOrganisationPaidGross;
            TotalOrganisationPaidRefunded += fsd.TotalOrganisationPaidRefunded;
            TotalOrganisationPaidQuantity += fsd.TotalOrganisationPaidQuantity;
            TotalOrganisationPaidGST += fsd.TotalOrganisationPaidGST;

            TotalPatientBilledGross += fsd.TotalPatientBilledGross;
            TotalPatientBilledAdjustments += fsd.TotalPatientBilledAdjustments;
            TotalPatientBilledQuantity += fsd.TotalPatientBilledQuantity;
            TotalPatientBilledGST += fsd.TotalPatientBilledGST;
            TotalPatientPaidGross += fsd.TotalPatientPaidGross;
            TotalPatientPaidRefunded += fsd.TotalPatientPaidRefunded;
            TotalPatientPaidQuantity += fsd.TotalPatientPaidQuantity;
            TotalPatientPaidGST += fsd.TotalPatientPaidGST;

            NumTransactions += fsd.NumTransactions;

            // Collects each status character once, in first-seen order. For example, statuses "PD"
            // and then "DR" build "PDR". Rows without a batch record add nothing.
            if (fsd.BatchDictionaryRecord != null)
                 foreach (char c in fsd.BatchDictionaryRecord.Status)
                     if (!BatchStatuses.Contains(c.ToString()))
                        BatchStatuses += c.ToString();
        }

        /// <summary>
        /// Overwrites the amount, quantity and GST fields with those of fsd. Labels, identity
        /// fields, PaymentType and redirector names are not copied, and NumTransactions is added to
        /// rather than replaced.
        /// </summary>
        public void CopyAmounts(SummaryItem fsd)
        {
            Paid = fsd.Paid;
            Refunded = fsd.Refunded;

            RedirectedFrom = fsd.RedirectedFrom;
            RedirectedTo = fsd.RedirectedTo;

            RedirectedQuoteFrom = fsd.RedirectedQuoteFrom;
            RedirectedQuoteTo = fsd.RedirectedQuoteTo;

            BatchesDeclined = fsd.BatchesDeclined;
            BatchesOverpayment = fsd.BatchesOverpayment;
            BatchesOverpaymentCredits = fsd.BatchesOverpaymentCredits;
            WriteOffs = fsd.WriteOffs;
            Discounts = fsd.Discounts;
            ManualCredits = fsd.ManualCredits;
            Excess = fsd.Excess;
            Adjustments = fsd.Adjustments;
            Resubmitted = fsd.Resubmitted;
            Reversed = fsd.Reversed;
            Batched = fsd.Batched;
            Materials = fsd.Materials;
            Fee = fsd.Fee;
            Quote = fsd.Quote;
            Subsidy = fsd.Subsidy;

            // Quantities and the GST totals are assigned, not summed, unlike in Add.
            Quantity = fsd.Quantity;
            QuantityPayments = fsd.QuantityPayments;
            GST = fsd.GST;
            TotalBilledGST = fsd.TotalBilledGST;
            TotalReceivedGST = fsd.TotalReceivedGST;

            TotalOrganisationBilledGross = fsd.TotalOrganisationBilledGross;
            TotalOrganisationBilledAdjustments = fsd.TotalOrganisationBilledAdjustments;
            TotalOrganisationBilledQuantity = fsd.TotalOrganisationBilledQuantity;
            TotalOrganisationBilledGST = fsd.TotalOrganisationBilledGST;
            TotalOrganisationPaidGross = fsd.TotalOrganisationPaidGross;
            TotalOrganisationPaidRefunded = fsd.TotalOrganisationPaidRefunded;
            TotalOrganisationPaidQuantity = fsd.TotalOrganisationPaidQuantity;
            TotalOrganisationPaidGST = fsd.TotalOrganisationPaidGST;

            TotalPatientBilledGross = fsd.TotalPatientBilledGross;
            TotalPatientBilledAdjustments = fsd.TotalPatientBilledAdjustments;
            TotalPatientBilledQuantity = fsd.TotalPatientBilledQuantity;
            TotalPatientBilledGST = fsd.TotalPatientBilledGST;
            TotalPatientPaidGross = fsd.TotalPatientPaidGross;
            TotalPatientPaidRefunded = fsd.TotalPatientPaidRefunded;
            TotalPatientPaidQuantity = fsd.TotalPatientPaidQuantity;
            TotalPatientPaidGST = fsd.TotalPatientPaidGST;

            // Because this adds, a row that already counted 2 transactions ends up with 2 plus
            // fsd's count.
            NumTransactions += fsd.NumTransactions;

        }

        /// <summary>
        /// Detail-row money format: values strictly between -0.01 and 0.01 show blank, negatives
        /// appear in parentheses, and thousands are grouped. For example, -1234.5 gives
        /// "(1,234.50)" and 0.004 gives "".
        /// </summary>
        private string FormatDecimal(decimal d)
        {
            // The bounds are exclusive, so exactly 0.01 shows "0.01" and exactly -0.01 shows
            // "(0.01)".
            if (d < 0.01m && d > -0.01m)
                return "";
            else
                if (d < 0.0m)
                    return "(" + (-d).ToString("#,##0.00") + ")";
                else
                    return d.ToString("#,##0.00");
        }

        /// <summary>
        /// Same as FormatDecimal except that near-zero values print "0.00". Subtotal and total rows
        /// use it so their money cells are never blank.
        /// </summary>
        public string FormatDecimalShowZero(decimal d)
        {
            if (d < 0.01m && d > -0.01m)
                return "0.00";
            else
                if (d < 0.0m)
                    return "(" + (-d).ToString("#,##0.00") + ")";
                else
                    return d.ToString("#,##0.00");
        }

        /// <summary>
        /// Only an exact zero is blank. Other values are rounded to a whole number with thousands
        /// grouping, so 0.4 shows "0" and 1234 shows "1,234".
        /// </summary>
        public string FormatDecimalToInt(decimal d)
        {
            if (d == 0.0m)
                return "";
            else
                return d.ToString("#,##0");
        }

        /// <summary>
        /// The result always starts with "B", even for an empty input. P, D and R follow in that
        /// fixed order when present, and any other character is dropped. For example, "RXP" gives
        /// "BPR".
        /// </summary>
        private string SetBatchStatusInOrder(string s)
        {
            // output "BPDR" in that order

            string r = "B";

            foreach (char c in "PDR")
                if (s.Contains(c.ToString()))
                    r += c.ToString();

            return r;
        }

        /// <summary>
        /// Returns the text for one cell. The outer chain selects by LineType, and each inner
        /// switch selects by columnIndex (0 to 31). The Headings branch supplies the titles, so a
        /// change to one column index must be mirrored there and in the other row types. An
        /// unrecognised LineType or column yields "".
        /// </summary>
        public override string ToCell(int columnMode, int columnIndex)
        {
            // Every branch below reads grouping and report settings from this cast list.
            SummaryList sl = (SummaryList)DataList;

            // Detail rows use FormatDecimal, so near-zero amounts are left blank rather than
            // printed as 0.00.
            if (LineType == SummaryLineType.Details)
                switch (columnIndex)
                {
                    case 0:
                        // Column 0 shows the row's date when rows are ungrouped or grouped by
                        // date, and a provider name when grouped by provider or provider group.
                        if (sl.GroupedBy == SummaryGroupBy.Date || sl.GroupedBy == SummaryGroupBy.All || sl.GroupedBy == SummaryGroupBy.Nothing)
                            return (sl.UseSystemDate ? Created : Date).ToString("dd/MM/yyyy");
                        else
                            if (sl.GroupedBy == SummaryGroupBy.Provider || sl.GroupedBy == SummaryGroupBy.ProviderGroup )
                            {
                                // The provider is looked up by ID on each call. If no provider is
                                // found, the cell is blank.
                                Provider p = Providers.All.FindById(ProviderId);
                                return p == null ? "" : p.Name;

                            }
                            else
                                if (sl.GroupedBy == SummaryGroupBy.DaystaySurgeon)
                                {
                                    Provider dsp = Providers.All.FindById(DSProviderId);
                                    Provider p = Providers.All.FindById(ProviderId);
                                    // Produces "DS name / provider name". It is blank whenever the
                                    // Daystay provider is not found, even if the ordinary provider
                                    // is, and it drops the " / " part when only the ordinary
                                    // provider is missing.
                                    return dsp == null ? "" : dsp.Name + (p == null ? "" : " / " + p.Name);

                                }
                                else
                                    if (sl.GroupedBy == SummaryGroupBy.Batch)
                                        return this.BatchDictionaryRecord == null ? "" : this.BatchDictionaryRecord.BatchDate.ToString("dd/MM/yyyy");
                                    else
                                        return "";

                    case 1:
                        // Appends "/" and the batched master name when the row belongs to a batch.
                        // For example, patient "P" in a batch with master "M" shows "P/M".
                        if (sl.GroupedBy == SummaryGroupBy.Patient || sl.GroupedBy == SummaryGroupBy.All || sl.GroupedBy == SummaryGroupBy.Nothing)
                            return Patient + (this.BatchDictionaryRecord == null ? "" : "/" + this.BatchDictionaryRecord.BatchedMasterName);
                        else
                            if (sl.GroupedBy == SummaryGroupBy.Provider)
                            {
                                Provider p = Providers.All.FindById(ProviderId);
                                // Drops the first character of the location description, and
                                // guards against an empty description so Substring cannot fail.
                                // Missing provider or empty description gives "".
                                return p == null ? "" : p.LocationDescription == "" ? "" : p.LocationDescription.Substring(1);
                            }
                            else
                                if (sl.GroupedBy == SummaryGroupBy.ProviderGroup)
                                {
                                    return "";
                                }
                                else
                                    if (sl.GroupedBy == SummaryGroupBy.DaystaySurgeon)
                                    {
                                        Provider p = Providers.All.FindById(DSProviderId);
                                        return p == null ? "" : p.LocationDescription == "" ? "" : p.LocationDescription.Substring(1);
                                    }
                                    else
                                        if (sl.GroupedBy == SummaryGroupBy.Location)
                                        {
                                            Provider p = Providers.All.FindById(ProviderId);
                                            return p == null ? "" : p.LocationDescription == "" ? "" : p.LocationDescription.Substring(1);
                                        }
                                        else
                                            if (sl.GroupedBy == SummaryGroupBy.Revenue)
                                            {
                                                // The revenue account name is resolved from
                                                // RevenueId. A missing account gives "".
                                                RevenueAccount ra = RevenueAccounts.All.FindById(RevenueId);
                                                return ra == null ? "" : ra.Name;
                                            }
                                            else
                                                if (sl.GroupedBy == SummaryGroupBy.Feescaler)
                                                    return Feescaler == null ? "" : Feescaler.Name;
                                                else
                                                    if (sl.GroupedBy == SummaryGroupBy.Subsidiser)
                                                        return Subsidiser == null ? "" : Subsidiser.Name;
                                                    else
                                                        if (sl.GroupedBy == SummaryGroupBy.Batch)
                                                            return Patient;
                                                        else
                                                            return "";


                    case 2:
                        // The invoice number only makes sense when rows are not merged into
                        // groups.
                        if (sl.GroupedBy == SummaryGroupBy.All || sl.GroupedBy == SummaryGroupBy.Nothing)
                            return InvoiceNumber;
                        else
                            return "";

                    case 3:
                        // Item and Category grouping return the bare code or category straight
                        // away. The other listed groupings return blank. The remaining cases build
                        // a prefix that falls through to the common composition below, which adds
                        // details, batch number, GST tag and redirect names.
                        string details = "";

                        if (sl.GroupedBy == SummaryGroupBy.Item)
                            return ItemCode;
                        else
                            if (sl.GroupedBy == SummaryGroupBy.All || sl.GroupedBy == SummaryGroupBy.Nothing)
                                details = ItemCode + (DSProviderId == null ? "" : "(TB)");
                            else
                                if (sl.GroupedBy == SummaryGroupBy.Category)
                                    return ItemCategory;
                                else
                                    if (sl.GroupedBy == SummaryGroupBy.Provider)
                                    {
                                        RevenueAccount ra = RevenueAccounts.All.FindById(RevenueId);
                                        details = ra == null ? "" : ra.Name;
                                    }
                                    else
                                        if (sl.GroupedBy == SummaryGroupBy.ProviderGroup || sl.GroupedBy == SummaryGroupBy.PayType || sl.GroupedBy == SummaryGroupBy.Patient || sl.GroupedBy == SummaryGroupBy.Date ||
                                            sl.GroupedBy == SummaryGroupBy.Location || sl.GroupedBy == SummaryGroupBy.Revenue || sl.GroupedBy == SummaryGroupBy.Feescaler || sl.GroupedBy == SummaryGroupBy.Subsidiser)
                                            return "";
                                        else
                                            if (sl.GroupedBy == SummaryGroupBy.DaystaySurgeon)
                                            {
                                                // For Daystay surgeon grouping the revenue account
                                                // comes from the Daystay provider's own
                                                // RevenueAccount, not from RevenueId.
                                                Provider p = Providers.All.FindById(DSProviderId);
                                                RevenueAccount ra = p == null ? null : p.RevenueAccount;
                                                details = ra == null ? "" : ra.Name;
                                            }


                        // A space is added only before a non-empty tag, so rows without GST get no
                        // trailing separator.
                        string gst = GSTTag();
                        if (gst.Trim().Length > 0)
                            gst = " " + gst;

                        string red = RedirectorToNames.Trim().Length > 0 ? " " + RedirectorToNames : "";
                        
                        // Trace with ungrouped rows: ItemCode "A1", DSProviderId set, ItemDetails
                        // "x", no batch, IsGST. The result is "A1(TB)" + " x" + " " + "" + "
                        // (gst)" = "A1(TB) x  (gst)", with two spaces because the batch number is
                        // empty. Under batch grouping no prefix is set, so the cell starts at the
                        // details.
                        return details + (ItemDetails == "" ? "" : " " + ItemDetails) + " " +(BatchDictionaryRecord == null ? "" : BatchDictionaryRecord.Number) + gst + red;

                    case 4:
                        string categorydetails = "";

                        // Column 4 shows the category under item grouping. For ungrouped or batch
                        // grouping it shows the provider's name directly followed by its location
                        // description.
                        if (sl.GroupedBy == SummaryGroupBy.Item)
                            categorydetails = ItemCategory;
                        else
                            if (sl.GroupedBy == SummaryGroupBy.All || sl.GroupedBy == SummaryGroupBy.Nothing || sl.GroupedBy == SummaryGroupBy.Batch)
                            {
                                Provider p = Providers.All.FindById(ProviderId);
                                categorydetails = p == null ? "" : p.Name + p.LocationDescription;

                                // When the list is a Daystay report and a Daystay provider exists,
                                // both halves are trimmed of trailing commas and joined with " /
                                // ". For example, "N1 L1," and "N2 L2," give "N1 L1 / N2 L2".
                                if (sl.Daystay)
                                {
                                    Provider dsp = Providers.All.FindById(DSProviderId);

					                if (dsp != null)
                                    {
                                        categorydetails = categorydetails.Trim().TrimEnd(',') + " / " + (dsp.Name + dsp.LocationDescription).Trim().TrimEnd(',');
                                    }
                                }
					        }
                                
                        return categorydetails;

                    case 5:
                        // In debug mode the cell shows Type and LinkType, then TransactId, the
                        // row's _id and an optional "->LinkedToType". For example, Type "X", empty
                        // LinkType, TransactId 12 and _id 7 give "X:12:7".
                        if (sl.Deleted == SummaryDeleted.Debug)
                            return this.Type + this.LinkType + ":" + this.TransactId.ToString() + ":" + this._id.ToString() + (LinkedToType == "" ? "" : "->" + LinkedToType);
                        else
                            if (sl.GroupBy == SummaryGroupBy.PayType || sl.GroupBy == SummaryGroupBy.All || sl.GroupBy == SummaryGroupBy.Nothing)
                                return PaymentType;
                            else
                                return "";

                    case 6:
                        // The payment quantity is hidden under batch grouping; otherwise it is
                        // shown as a whole number.
                        if (sl.GroupedBy == SummaryGroupBy.Batch)
                            return "";
                        else
                            return FormatDecimalToInt(QuantityPayments);


                    case 7:
                        return FormatDecimal(Paid);

                    case 8:
                        return FormatDecimal(Refunded);

                    case 9:
                        return FormatDecimal(TotalPaid());

                    case 10:
                        // In a payments item analysis this column holds the GST received instead
                        // of the owing balance. The heading switches between "GST" and "Owing" to
                        // match.
                        if (sl.ReportType == SummaryReportType.ItemAnalysisPayments)
                            return FormatDecimal(TotalReceivedGST);
                        else
                            return FormatDecimal(Owing());

                    case 11:
                        return FormatDecimal(WriteOffs);

                    case 12:
                        return FormatDecimal(Discounts);

                    case 13:
                        return FormatDecimal(BatchesDeclined);

                    case 14:
                        return FormatDecimal(ManualCredits);

                    case 15:
                        // This equals the Adjustments, BatchesOverpayment and Excess terms of
                        // TotalAdjustments with their sign reversed, so these adjustments print as
                        // positive numbers. For example, Adjustments 5 and Excess 2 show 7.
                        return FormatDecimal(Adjustments - BatchesOverpayment + Excess);

                    case 16:
                        return FormatDecimal(Reversed);

                    case 17:
                        return FormatDecimal(TotalAdjustments());

                    case 18:
                        return FormatDecimal(TotalCharged());

                    case 19:
                        return FormatDecimalToInt(Quantity);

                     case 20:
                         // In a billed item analysis this column shows net billed, that is charged
                         // plus adjustments. Otherwise it shows Materials. The heading changes to
                         // match.
                         if (sl.ReportType == SummaryReportType.ItemAnalysisBilled)
                             return FormatDecimal(TotalAdjustments() + TotalCharged());
                         else
                             return FormatDecimal(Materials);

                    case 21:    // Sub Feescaler column
                        // Blank when there is no fee or materials, or under provider grouping.
                        // Otherwise an insurer's short code takes priority over the feescaler's,
                        // and a row with neither shows "Base".
                        if (Fee == 0 && Materials == 0)
                            return "";
                        else
                            if ((sl.GroupBy == SummaryGroupBy.Provider) || (sl.GroupBy == SummaryGroupBy.ProviderGroup))
                                return "";
                            else
                                if (Insurer == null)
                                    return Feescaler == null ? "Base" : Feescaler.ShortCode;
                                else
                                    return Insurer.ShortCode;

                    case 22:
                        return FormatDecimal(TotalFee());
                   
                    case 23:
                        // A billed item analysis shows billed GST here in place of the fee.
                        if (sl.ReportType == SummaryReportType.ItemAnalysisBilled)
                            return FormatDecimal(TotalBilledGST);
                        else
                            return FormatDecimal(Fee);
                 
                    case 24:
                        // Net quotes: the quote plus quotes redirected in, minus quotes redirected
                        // out.
                        return FormatDecimal(Quote + RedirectedQuoteFrom - RedirectedQuoteTo);

                    case 25:    // Subsider subcolumn
                        // The subsidiser short code is hidden under provider grouping, and a row
                        // without a subsidiser shows "".
                        if ((sl.GroupBy == SummaryGroupBy.Provider) || (sl.GroupBy == SummaryGroupBy.ProviderGroup))
                            return "";
                        else
                            return Subsidiser == null ? "" : Subsidiser.ShortCode;

                    case 26:    // Number column
                        // The status from SetBatchStatusInOrder always begins with "B". Batch
                        // grouping shows only that status, for example "BP". Other groupings
                        // prefix the batch number and a space. A row without a batch record is
                        // blank.
                        if ((sl.GroupBy == SummaryGroupBy.Provider) || (sl.GroupBy == SummaryGroupBy.ProviderGroup))
                            return "";
                        else
                            if (sl.GroupBy == SummaryGroupBy.Batch)
                                return this.BatchDictionaryRecord == null ? "" : SetBatchStatusInOrder(BatchStatuses);
                            else
                                return this.BatchDictionaryRecord == null ? "" : this.BatchDictionaryRecord.Number + " " + SetBatchStatusInOrder(BatchStatuses);


                    case 27:
                        return FormatDecimal(Subsidy);

                    case 28:
                        // Resubmitted amounts are taken off the batched figure for display only.
                        // TotalCharged still uses the full Batched value.
                        return FormatDecimal(Batched - Resubmitted);

                    case 29:
                        return FormatDecimal(RedirectedFrom);
                    
                    case 30:
                        return FormatDecimal(RedirectedTo);

                    case 31:
                        // Both names are concatenated with no separator; Add leaves a name empty
                        // where the merged rows disagreed.
                        return RedirectorToNames + RedirectorFromNames;

                    default:
                        return "";
                }

            else
                if (LineType == SummaryLineType.SubTotals || LineType == SummaryLineType.SubTotalsGST)
                    switch (columnIndex)
                    {
                        case 4:
                            // The row kind is labelled in the provider/category column.
                            return LineType == SummaryLineType.SubTotals ? "SUBTOTAL" : "GST";

                        case 6:
                            if (sl.GroupedBy == SummaryGroupBy.Batch)
                                return "";
                            else
                                return FormatDecimalToInt(QuantityPayments);


                        case 7:
                            return FormatDecimalShowZero(Paid);

                        case 8:
                            return FormatDecimalShowZero(Refunded);

                        case 9:
                            return FormatDecimalShowZero(TotalPaid());

                        case 10:
                            // The payments GST figure uses FormatDecimal, so a zero shows blank
                            // here even though the other subtotal amounts show "0.00".
                            if (sl.ReportType == SummaryReportType.ItemAnalysisPayments)
                                return FormatDecimal(TotalReceivedGST);
                            else
                                return FormatDecimalShowZero(Owing());
                            
                        case 11:
                            return FormatDecimalShowZero(WriteOffs);

                        case 12:
                            return FormatDecimalShowZero(Discounts);

                        case 13:
                            return FormatDecimalShowZero(BatchesDeclined);

                        case 14:
                            return FormatDecimalShowZero(ManualCredits);

                        case 15:
                            return FormatDecimalShowZero(Adjustments - BatchesOverpayment + Excess);

                        case 16:
                            return FormatDecimalShowZero(Reversed);

                        case 17:
                            return FormatDecimalShowZero(TotalAdjustments());

                        case 18:
                            return FormatDecimalShowZero(TotalCharged());

                        case 19:
                            return FormatDecimalToInt(Quantity);

                        case 20:
                            if (sl.ReportType == SummaryReportType.ItemAnalysisBilled)
                                return FormatDecimalShowZero(TotalAdjustments() + TotalCharged());
                            else
                                return FormatDecimalShowZero(Materials);

 
                        case 22:
                            return FormatDecimalShowZero(TotalFee());

                        case 23:
                            // Billed GST is not printed on subtotal rows, unlike on detail rows.
                            if (sl.ReportType == SummaryReportType.ItemAnalysisBilled)
                                return "";
                            else
                                return FormatDecimalShowZero(Fee);

                        case 24:
                            return FormatDecimalShowZero(Quote + RedirectedQuoteFrom - RedirectedQuoteTo);

                        case 27:
                            return FormatDecimalShowZero(Subsidy);

                        case 28:
                            return FormatDecimalShowZero(Batched - Resubmitted);

                        case 29:
                            return FormatDecimalShowZero(RedirectedFrom);

                        case 30:
                            return FormatDecimalShowZero(RedirectedTo);

                        default:
                            return "";
                    }

            else
                if (LineType == SummaryLineType.TotalsGST)
                    switch (columnIndex)
                    {
                        case 1:
                            // Removes every parenthesised part, matching lazily so each pair is
                            // removed separately. For example, "Ward (A) Total (B)" becomes "Ward
                            // Total ", and the surrounding spaces remain.
                            if (Split2.Contains("("))
                                return System.Text.RegularExpressions.Regex.Replace(Split2, @"\((.*?)\)", string.Empty);
                            else
                                return Split2;


                        case 4:
                            return "GST";


                        case 9:
                            return FormatDecimalShowZero(TotalPaid());

                        case 10:
                            if (sl.ReportType == SummaryReportType.ItemAnalysisPayments)
                                return "";
                            else
                                return FormatDecimalShowZero(Owing());


                        case 18:
                            // On total rows column 18 shows charged plus adjustments rather than
                            // TotalCharged alone. It is left blank for billed item analysis, where
                            // column 20 carries that figure instead.
                            if (sl.ReportType == SummaryReportType.ItemAnalysisBilled)
                                return "";
                            else
                                return (FormatDecimalShowZero(TotalCharged() + TotalAdjustments()));

                        case 20:
                            if (sl.ReportType == SummaryReportType.ItemAnalysisBilled)
                                return FormatDecimalShowZero(TotalCharged() + TotalAdjustments());
                            else
                                return "";

                        default:
                            return "";
                    }

                else
                    if (LineType == SummaryLineType.Totals)
                        switch (columnIndex)
                        {
                            case 1:
                                if (Split1.Contains("("))
                                    return System.Text.RegularExpressions.Regex.Replace(Split1, @"\((.*?)\)", string.Empty);
                                else
                                    return Split1;


                            case 4:
                                return "TOTAL";

                            case 6:
                                if (sl.GroupedBy == SummaryGroupBy.Batch)
                                    return "";
                                else
                                    return FormatDecimalToInt(QuantityPayments);

                            case 9:
                                return FormatDecimalShowZero(TotalPaid());

                            case 10:
                                if (sl.ReportType == SummaryReportType.ItemAnalysisPayments)
                                    return "";
                                else
                                    return FormatDecimalShowZero(Owing());


                            case 18:
                                if (sl.ReportType == SummaryReportType.ItemAnalysisBilled)
                                    return "";
                                else
                                    return (FormatDecimalShowZero(TotalCharged() + TotalAdjustments()));

                            case 19:
                                return FormatDecimalToInt(Quantity);

                            case 20:
                                if (sl.ReportType == SummaryReportType.ItemAnalysisBilled)
                                    return FormatDecimalShowZero(TotalCharged() + TotalAdjustments());
                                else
                                    return "";

                            default:
                                return "";
                        }
                    else
                       if (LineType == SummaryLineType.Headings)
                            switch (columnIndex)
                            {
                                case 0:
                                    // The date title reflects the UseSystemDate choice used for
                                    // detail dates in column 0.
                                    if (sl.GroupedBy == SummaryGroupBy.Date || sl.GroupedBy == SummaryGroupBy.All || sl.GroupedBy == SummaryGroupBy.Nothing)
                                        return sl.UseSystemDate ? "System Date" : "Service Date";
                                    else
                                        if (sl.GroupedBy == SummaryGroupBy.Provider || sl.GroupedBy == SummaryGroupBy.ProviderGroup)
                                            return "Provider";
                                        else
                                            if (sl.GroupedBy == SummaryGroupBy.DaystaySurgeon)
                                                return "DS Surgeon";
                                            else
                                                if (sl.GroupedBy == SummaryGroupBy.Batch)
                                                    return "Date";
                                                else
                                                    return "";

                                case 1:
                                    // Batch grouping titles this column "Name" because its detail
                                    // rows show the patient.
                                    if (sl.GroupedBy == SummaryGroupBy.Patient || sl.GroupedBy == SummaryGroupBy.All || sl.GroupedBy == SummaryGroupBy.Nothing || sl.GroupedBy == SummaryGroupBy.Batch)
                                        return "Name";
                                    else
                                        if (sl.GroupedBy == SummaryGroupBy.Provider)
                                            return "Location";
                                        else
                                            if (sl.GroupedBy == SummaryGroupBy.DaystaySurgeon)
                                                return "Location";
                                            else
                                                if (sl.GroupedBy == SummaryGroupBy.Location)
                                                    return "Location";
                                                else
                                                    if (sl.GroupedBy == SummaryGroupBy.Revenue)
                                                        return "Revenue";
                                                    else
                                                        if (sl.GroupedBy == SummaryGroupBy.Feescaler)
                                                            return "Feescaler";
                                                        else
                                                            if (sl.GroupedBy == SummaryGroupBy.Subsidiser)
                                                                return "Subsidiser";
                                                            else
                                                                return "";

                                case 2:
                                    if (sl.GroupedBy == SummaryGroupBy.All || sl.GroupedBy == SummaryGroupBy.Nothing)
                                        return "INV No";
                                    else
                                        return "";

                                case 3:
                                    // The Batch title covers detail cells built from item details
                                    // plus the batch number.
                                    if (sl.GroupedBy == SummaryGroupBy.Item)
                                        return "Item/Details";
                                    else
                                        if (sl.GroupedBy == SummaryGroupBy.Category)
                                            return "Item Category";
                                        else
                                            if (sl.GroupedBy == SummaryGroupBy.Provider)
                                                return "Revenue";
                                            else
                                                if (sl.GroupedBy == SummaryGroupBy.Batch)
                                                    return "Batch";
                                                else
                                                    if (sl.GroupedBy == SummaryGroupBy.ProviderGroup)
                                                        return "";
                                                    else
                                                        if (sl.GroupedBy == SummaryGroupBy.DaystaySurgeon)
                                                            return "Revenue";
                                                        else
                                                            if (sl.GroupedBy == SummaryGroupBy.All || sl.GroupedBy == SummaryGroupBy.Nothing)
                                                                return "Item/Details";
                                                            else
                                                                return "";


                                case 4:
                                    if (sl.GroupedBy == SummaryGroupBy.Item)
                                        return "Category";
                                    else
                                        if (sl.GroupedBy == SummaryGroupBy.All || sl.GroupedBy == SummaryGroupBy.Nothing || sl.GroupedBy == SummaryGroupBy.Batch)
                                            return "Provider";
                                        else
                                            return "";
                                case 5:
                                    // Tests GroupBy, as the detail column 5 does, so the title and
                                    // values appear under the same setting.
                                    if (sl.GroupBy == SummaryGroupBy.PayType || sl.GroupBy == SummaryGroupBy.All || sl.GroupBy == SummaryGroupBy.Nothing)
                                        return "Pay Type";
                                    else
                                        return "";

                                case 6:
                                    if (sl.GroupedBy == SummaryGroupBy.Batch)
                                        return "";
                                    else
                                        return "Qty";

                                case 7:
                                    return "Paid";

                                case 8:
                                    return "Refunded";

                                case 9:
                                    return "Received Total";

                                case 10:
                                    // Must stay in step with column 10 of the detail rows, which
                                    // swaps owing for received GST in payments reports.
                                    if (sl.ReportType == SummaryReportType.ItemAnalysisPayments)
                                        return "GST";
                                    else
                                        return "Owing";

                                case 11:
                                    return "Write-offs";

                                case 12:
                                    return "Discounts";

                                case 13:
                                    return "Declined";

                                case 14:
                                    return "Manual Credit";

                                case 15:
                                    return "Adjustments";

                                case 16:
                                    return "Reversals";

                                case 17:
                                    return "Adjusted Total";

                                case 18:
                                    return "Billed Total";

                                case 19:
                                    return "Qty";

                                case 20:
                                    // Titled "Net Billed" when the detail column shows charged
                                    // plus adjustments.
                                    if (sl.ReportType == SummaryReportType.ItemAnalysisBilled)
                                        return "Net Billed";
                                    else
                                        return "Materials";

                                case 21:
                                    if ((sl.GroupBy == SummaryGroupBy.Provider) || (sl.GroupBy == SummaryGroupBy.ProviderGroup))
                                        return "";
                                    else
                                        return "Feescaler/Insurer";

                                case 22:
                                    return "Total Fee";

                                case 23:
                                    // Titled "GST" when the detail column shows billed GST instead
                                    // of the fee.
                                    if (sl.ReportType == SummaryReportType.ItemAnalysisBilled)
                                        return "GST";
                                    else
                                        return "Fee";

                                case 24:
                                    return "Quotes";

                                case 25:
                                    if ((sl.GroupBy == SummaryGroupBy.Provider) || (sl.GroupBy == SummaryGroupBy.ProviderGroup))
                                        return "";
                                    else
                                        return "Subsidiser";

                                case 26:
                                    if ((sl.GroupBy == SummaryGroupBy.Provider) || (sl.GroupBy == SummaryGroupBy.ProviderGroup))
                                        return "";
                                    else
                                        return "Status";

                                case 27:
                                    return "Subsidy";
                                
                                case 28:
                                    return "Batched";

                                case 29:
                                    return "Redirected From";

                                case 30:
                                    return "Redirected To";

                                default:
                                    return "";
                            }
            else
                return "";
        }

    }
}
