/*
 * Maps TransactionType values to and from the one-letter codes used to store them, and builds the
 * display text for a transaction line. toString and toTransactionType are inverse switches over
 * the same eighteen members, so a code written by one is read back as the same member by the
 * other. description uses neither of them; it works from the type, a link code and a payment type
 * name, and falls back to the enum's own member name.
 */
namespace quariria.fin
{
    public static class TransactionTypeExtension
    {
        /// <summary>
        /// Callers must use this lowercase name. transactionType.ToString() resolves to
        /// Enum.ToString and gives the member name, such as "Payment", not "P".
        /// </summary>
        public static string toString(this TransactionType transactionType)
        {
            switch (transactionType)
            {
                // Each code is a single uppercase letter. It must stay unique and match its case
                // in toTransactionType; for example Payment gives "P", and "P" reads back as
                // Payment.
                case TransactionType.Batch:
                    return "B";
                case TransactionType.Credit:
                    return "C";
                case TransactionType.Debit:
                    return "D";
                case TransactionType.BatchOverpayment:
                    return "E";
                case TransactionType.BatchOverpaymentAdjustment:
                    return "F";
                case TransactionType.Consultation:
                    return "I";
                case TransactionType.DeclineAdjustment:
                    return "L";
                case TransactionType.ManualCredit:
                    return "M";
                case TransactionType.Decline:
                    return "N";
                case TransactionType.Discount:
                    return "O";
                case TransactionType.Payment:
                    return "P";
                case TransactionType.Quote:
                    return "Q";
                case TransactionType.Refund:
                    return "R";
                case TransactionType.Statement:
                    return "S";
                case TransactionType.Reversal:
                    return "V";
                case TransactionType.Writeoff:
                    return "W";
                case TransactionType.BatchRefund:
                    return "Y";
                case TransactionType.Transfer:
                    return "T";
                // Members not listed get an empty string, which toTransactionType turns into
                // Consultation, so such a value does not survive a round trip.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reverse of toString. Any unknown or null code gives Consultation.
        /// </summary>
        public static TransactionType toTransactionType(this string type)
        {
            // The string switch compares ordinally and is case-sensitive, so "p" is not read as
            // Payment and falls to the default.
            switch (type)
            {
                case "B":
                    return TransactionType.Batch;
                case "C":
                    return TransactionType.Credit;
                case "D":
                    return TransactionType.Debit;
                case "E":
                    return TransactionType.BatchOverpayment;
                case "F":
                    return TransactionType.BatchOverpaymentAdjustment;
                case "I":
                    return TransactionType.Consultation;
                case "L":
                    return TransactionType.DeclineAdjustment;
                case "M":
                    return TransactionType.ManualCredit;
                case "N":
                    return TransactionType.Decline;
                case "O":
                    return TransactionType.Discount;
                case "P":
                    return TransactionType.Payment;
                case "Q":
                    return TransactionType.Quote;
                case "R":
                    return TransactionType.Refund;
                case "S":
                    return TransactionType.Statement;
                case "V":
                    return TransactionType.Reversal;
                case "W":
                    return TransactionType.Writeoff;
                case "Y":
                    return TransactionType.BatchRefund;
                case "T":
                    return TransactionType.Transfer;
                default:
                    return TransactionType.Consultation;
            }
        }

        /// <summary>
        /// Produces the label for one transaction. Payment, Credit, Refund and Reversal vary with
        /// linkType, and some labels embed paymentTypeName. Neither argument is checked; a null
        /// paymentTypeName concatenates as empty, so a Payment gives " Payment ".
        /// </summary>
        public static string description(this TransactionType transactionType, string linkType, string paymentTypeName)
        {
            switch(transactionType)
            {
                case TransactionType.Consultation:
                    return "";
                case TransactionType.Payment:
                    // With paymentTypeName "Cash", linkType "S" gives "Split Cash Payment " and
                    // any other linkType gives "Cash Payment ". The trailing space is part of the
                    // text.
                    return (linkType == "S" ? "Split " : "") + paymentTypeName + " Payment ";
                case TransactionType.Credit:
                    // Link codes "A" and "B" share one label. Any code not listed, including null,
                    // gives plain "Credit".
                    switch(linkType)
                    {
                        case "A":
                            return "Redirection Credit";
                        case "B":
                            return "Redirection Credit";
                        case "G":
                            return paymentTypeName + " Payment Transferred";
                        case "D":
                            return "Credit - Reversal of discount";
                        case "E":
                            return "Adjustment of Refund";
                        case "M":
                            return "Manual Credit Transferred";
                        case "N":
                            return "Credit: Owing Refund";
                        case "O":
                            return "Discount Transferred"; 
                        case "Q":
                            return "Credit - Transferred Credit on Hold";
                        case "R":
                            return "Credit - Reversal of paid debt";
                        case "V":
                            return "Credit - Reversal of owing debt";
                        case "W":
                            return "Write-off Transferred";
                        case "X":
                            return "Credit - Excess offset from transfer";
                        case "Y":
                            return "Credit - Reversal of manual credit";
                        case "Z":
                            return "Credit - Reversal of write-off";
                        default:
                            return "Credit";
                    }
                case TransactionType.ManualCredit:
                    return "Manual Credit";
                case TransactionType.Refund:
                    switch(linkType)
                    {
                        // These three link codes all name the payment type, for example "Cash
                        // Refund".
                        case "C":
                        case "R":
                        case "V":
                            return paymentTypeName + " Refund";
                        case "D":
                            return "Reversal of discount";
                        case "Q":
                            return "Refund - Credit on Hold Refund";
                        case "T":
                            return "Reversal of payment";
                        case "Y":
                            return "Reversal of manual credit";
                        case "Z":
                            return "Reversal of write-off";
                        default:
                            return "Refund";
                    }
                case TransactionType.BatchOverpayment:
                    return "Debit : Batch Adjustment";
                case TransactionType.BatchOverpaymentAdjustment:
                    return "Credit: Batch Adjustment";
                case TransactionType.BatchRefund:
                    return paymentTypeName + " Batch Refund";
                case TransactionType.DeclineAdjustment:
                    return "Decline Adjustment";
                case TransactionType.Reversal:
                    // Only link code "V" is worded as a reversal; every other code, null included,
                    // is worded as an adjustment.
                    switch(linkType)
                    {
                        case "V":
                            return"Reversal of Items";
                        default:
                            return "Adjustment of Items";
                    }
            }

             // Types with no case above reach this line and show the enum member name, for example
             // "Writeoff". Those types are Batch, Debit, Decline, Discount, Quote, Statement,
             // Writeoff and Transfer.
             return transactionType.ToString();
        }


        
    }
}
