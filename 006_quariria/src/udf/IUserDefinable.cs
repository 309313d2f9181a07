/*
 * Describes a user-definable field: its Field, visibility, enabled, mandatory and copy-forward
 * settings, and a string data value, plus operations to initialise, modify, validate, set display
 * state, and compute a value under a TokenModifier.
 */
namespace quariria.udf
{
    public interface IUserDefinable
    {
        Field Field {get; set;}
        bool Visible {get; set;}
        bool Enabled  { get;  set;}
        CopyForward CopyForward  { get;  set;}
        string PropertyInfo {get; set;}
        string Description {get; set;}
        string DataValue  { get; set;}
        bool Mandatory  { get; set;}
        void Initialise();
        bool Modify(string udcName);
        bool IsValid();
        void MakeReadOnly(bool value);
        void DisplayAsNormal();
        void SetAsCopiedForward();
        string CalculatedValue(udf.TokenModifier tokenModifier);
    }
}
