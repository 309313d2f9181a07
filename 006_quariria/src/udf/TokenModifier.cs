/*
 * Lists modifiers passed to IUserDefinable.CalculatedValue to alter its result.
 */
namespace quariria.udf
{
    public enum TokenModifier { None, YesOrNo, Description, Previous, PreviousValue , ClaimFirst, ClaimSixth, ClaimLast };
}
