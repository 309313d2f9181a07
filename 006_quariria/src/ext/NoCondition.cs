/*
 * Discards any SQL, so the concept is treated as unmapped.
 */
namespace quariria.ext
{
    class NoCondition : IConditionHandler
    {
        public string ReplaceConditions(string sqlWithConditions)
        {
            return "";
        }
    }
}
