/*
 * Enumerates token kinds: operands, brackets, arithmetic operators and Min, Max, DaysBetween,
 * Truncate.
 */
namespace quariria.udf
{
    public enum TokenType { Parameter, Value, OpenBracket, CloseBracket, Exponent, Modulus, Divide, Multiply, Add, Subtract, Min, Max, DaysBetween, Truncate };
}
