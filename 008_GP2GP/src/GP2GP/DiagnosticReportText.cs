/*
 * Plain holder for one cell of the results grid that DiagnosticReports builds: the test label that
 * names its row, the result text, and the group date.
 */
namespace GP2GP
{
    public class DiagnosticReportText
    {
        string _testTxt;
        string _resultTxt;
        string _dateTxt;
        public string testTxt
        {
            get { return _testTxt; }
            set { _testTxt = value; }
        }
        public string resultTxt
        {
            get { return _resultTxt; }
            set { _resultTxt = value; }
        }
        public string dateTxt
        {
            get { return _dateTxt; }
            set { _dateTxt = value; }
        }
    }
}
