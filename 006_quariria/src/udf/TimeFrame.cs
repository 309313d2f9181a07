/*
 * Lists time frame units: dates, days, weeks and months.
 */
namespace quariria.udf
{
    public enum TimeFrame { Dates, Days, Weeks, Months };
}
