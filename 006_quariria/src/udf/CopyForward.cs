/*
 * Lists copy-forward choices: none, previous visit, or previous entry.
 */
namespace quariria.udf
{
    public enum CopyForward { None, PreviousVisit, PreviousEntry };
}
