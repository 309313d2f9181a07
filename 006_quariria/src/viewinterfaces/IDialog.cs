/*
 * Abstracts message boxes: OK and Warning return nothing; OKCancel, YesNo and Error return bool;
 * YesNoCancel returns a Response.
 */
namespace quariria.viewinterfaces
{
    public interface IDialog
    {
       void OK(string message, string title);
       bool OKCancel(string message, string title);
       bool YesNo(string message, string title);
       Response YesNoCancel(string message, string title);
       bool Error(string message, string title);
       void Warning(string message, string title);
    }
}
