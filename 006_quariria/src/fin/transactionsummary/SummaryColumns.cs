namespace quariria.fin.transactionsummary
{
    /**
     * Holds the summary columns indexes.
     * @package quariria
     */
    public class SummaryColumns
    {
        /** Holds the number of fields */
        public const int NUM_FIELDS = 11;

        /** Holds the date */
        public const int DATE = 0;
        /** Holds the provider */
        public const int PROVIDER = 1;
        /** Holds the payee */
        public const int PAYEE = 2;
        /** Holds the item */
        public const int ITEM = 3;
        /** Holds the paytype */
        public const int PAYTYPE = 4;
        /** Holds the number of billed items */
        public const int DEBITQTY = 5;
        /** Holds the debit */
        public const int DEBIT = 6;
        /** Holds the debit GST */
        public const int DEBITGST = 7;
        /** Holds the billed to */
        public const int BILLEDTO = 8;
        /** Holds the credit */
        public const int CREDIT = 9;
        /** Holds the credit GST */
        public const int CREDITGST = 10;
    }
}
