/*
 * Holds one debtor row with contact details, a warning, links to a provider and revenue account,
 * and amounts aged into four date buckets. Add puts each amount in one bucket by comparing its
 * date against three tick thresholds, and also adds it to Total.
 */
using System;
using quariria.model;
using quariria.setup;
using System.Data.SqlClient;
using lanvevel;

namespace quariria.fin
{
    public class BadDebtor
    {
        public int TransactId;
        public int MasterId;
        public string Type;
        public string Name;
        public string Details;
        public string PhoneHome;
        public string PhoneWork;
        public string PhoneMobile;
        public string Warning;
        public DateTime Date;
        public Provider Provider = null;
        public RevenueAccount RevenueAccount = null;
        public bool IsDetailLine = false;
        public decimal Current = 0;
        public decimal First = 0;
        public decimal Second = 0;
        public decimal Third = 0;
        public decimal Total = 0;
        public string BackgroundColor = "#FFFFFF";

        public BadDebtor()
        {

        }

        /// <summary>
        /// The tests run from ticks3 up to ticks1, and the first one that holds wins, so the
        /// thresholds act as oldest to newest cut-offs. For example, with ticks3=100, ticks2=200,
        /// ticks1=300, a date at tick 150 goes to Second, 50 goes to Third and 300 goes to Current.
        /// </summary>
        public void Add(DateTime date, decimal amount, long ticks1, long ticks2, long ticks3)
        {
            if (date.Ticks < ticks3)
                Third += amount;
            else if (date.Ticks < ticks2)
                Second += amount;
            else if (date.Ticks < ticks1)
                First += amount;
            else
                Current += amount;

            // Total is raised on every call, so it always equals Current + First + Second + Third
            // as long as those fields are only changed through Add.
            Total += amount;
        }
    }
}
