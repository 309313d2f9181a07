/*
 * Fills each {word} placeholder in SQL text with the value the shared property store gives for
 * that token. Null or empty SQL comes back as an empty string.
 */
using System.Text.RegularExpressions;
using quariria.viewinterfaces;

namespace quariria.ext
{
    class BaseCondition : IConditionHandler
    {
        public virtual string ReplaceConditions(string sqlWithConditions)
        {
            if (string.IsNullOrEmpty(sqlWithConditions))
                return "";
            
            var rgx = new Regex(@"{\w+}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            var constraints = rgx.Matches(sqlWithConditions);

            foreach (Match constraint in constraints)
            {
                // Replace fills every copy of the token at once, so a placeholder that occurs
                // twice is filled on its first match and the second match finds nothing left.
                sqlWithConditions = sqlWithConditions.Replace(constraint.ToString(), quariria.viewinterfaces.Statics.Property.Get(constraint.ToString()));
            }
            return sqlWithConditions;
        }
    }
}
