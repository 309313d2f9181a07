/*
 * Fills {word} placeholders in patient export SQL by asking a subscriber to a static event for
 * each value.
 */
using System;
using System.Text.RegularExpressions;
using quariria.viewinterfaces;

namespace quariria.ext
{
    class PatientExportCondition : IConditionHandler
    {
        public delegate string GetConstraintValueDelegate(string constraintName);

        /// <summary>
        /// Event handler to be invoked to get the constraint values to be replaced in SQL
        /// </summary>
        public static event GetConstraintValueDelegate GetConstraintValueEvent;
        
        public virtual string ReplaceConditions(string sqlWithConditions)
        {
            if (string.IsNullOrEmpty(sqlWithConditions))
                return "";

            var rgx = new Regex(@"{\w+}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            var constraints = rgx.Matches(sqlWithConditions);

            foreach (Match constraint in constraints)
            {
                // With no subscriber, every placeholder becomes 0. With several subscribers, the
                // multicast call returns the last handler's value.
                var replacementValue = "0";
                if (GetConstraintValueEvent != null)
                {
                    replacementValue = GetConstraintValueEvent(constraint.ToString());
                }

                // Replace fills all copies of a token, so a repeated placeholder is asked for once
                // per match but replaced on its first match.
                sqlWithConditions = sqlWithConditions.Replace(constraint.ToString(), replacementValue);
            }

            return sqlWithConditions;
        }
    }
}
