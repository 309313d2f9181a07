/*
 * Converts an RTF string into plain text through one method.
 */
namespace quariria.viewinterfaces
{
    public interface IConverter
    {
        string RTFToText(string rtf);
    }
}
