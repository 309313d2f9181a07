/*
 * Fetches letters by id as PDF or RTF bytes, converts RTF to text, and saves image files.
 */
namespace quariria.viewinterfaces
{
    public interface IProperty2
    {
        byte[] GetAsPdf(int letterId);
        byte[] GetAsRtf(int letterId);
        string ConvertRtfToText(string rtfData);
        int? SaveAsImage(string fileName, int? patientId);
    }
}
