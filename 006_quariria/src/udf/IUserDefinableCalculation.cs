/*
 * Holds calculation text alongside a CompiledExpression, both read-write.
 */
namespace quariria.udf
{
         public interface IUserDefinableCalculation
         {
             string Calculation { get; set; }
             CompiledExpression CompiledExpression { get; set; }
         }
}
