/*
 * Simple holder for one warning entry: its text, a date kept as a plain string with no format
 * checked, a comment, and who entered it.
 */
namespace GP2GP
{
    public class Warning
    {
        string _warning;
        string _date;
        string _comment;
        string _enteredBy;

        public string warning
        {
            get { return _warning; }
            set { _warning = value; }
        }
        public string date
        {
            get { return _date; }
            set { _date = value; }
        }
        public string comment
        {
            get { return _comment; }
            set { _comment = value; }
        }
        public string enteredBy
        {
            get { return _enteredBy; }
            set { _enteredBy = value; }
        }
    }
}
