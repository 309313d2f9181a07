/*
 * Condition handler for the HISO module. It passes the SQL to the wrapped handler, which
 * ConditionHandlerFactory sets to BaseCondition, and returns that result unchanged.
 */
using quariria.viewinterfaces;

namespace quariria.ext
{
    class HISOCondition : IConditionHandler
    {
        readonly IConditionHandler _base;

        public HISOCondition(IConditionHandler baseCondition)
        {
            _base = baseCondition;
        }
        
        public string ReplaceConditions(string sqlWithConditions)
        {
            var replacedSql = _base.ReplaceConditions(sqlWithConditions);
            return replacedSql;
        }
    }
}
