/*
 * Registers two commands. expr compiles an expression, binds each name=value argument as a
 * parameter, prints the result, and returns 2 when the result is the NON_EXPRESSION marker. users
 * lists users, optionally filtered, and reports a database connection failure with exit code 2.
 */
using System;
using System.Data.SqlClient;
using quariria.model;
using quariria.setup;
using quariria.udf;

namespace Example
{
    // Part 006: evaluate a user-defined-field expression; list the cached users.
    internal static partial class Program
    {
        private static void AddQuariria()
        {
            Add("expr", "\"<expression>\" [name=value ...]", a =>
            {
                var expression = new CompiledExpression(a[0]);
                for (int i = 1; i < a.Length; i++)
                {
                    // The split happens at the first "=" only, so "a=b=c" binds a to "b=c", and a
                    // bare "a" binds a to an empty string.
                    var pair = a[i].Split(new[] { '=' }, 2);
                    string value = pair.Length > 1 ? pair[1] : "";
                    // value is declared inside the loop, so each lambda returns its own argument's
                    // value.
                    expression.AddParameter(null, (holder, modifier) => value, pair[0], "");
                }
                var result = expression.Evaluate();
                Console.WriteLine(result);
                return result == CompiledExpression.NON_EXPRESSION ? 2 : 0;
            });
            Add("users", "[filter-type match]  (filter types: Status Active|Inactive, Name, Initials)", a =>
            {
                try
                {
                    // A filter is applied only when both a type and a match are given; a single
                    // argument lists everyone.
                    DataList users = a.Length > 1 ? Users.All.Filter(a[0], a[1]) : Users.All;
                    // Any status other than 0 is shown as inactive.
                    foreach (User user in users) Console.WriteLine(user.Id + "\t" + user.Initials + "\t" + user.UserName + (user.Status == 0 ? "" : "\t(inactive)"));
                    Console.WriteLine(users.Count + " user(s)");
                    return 0;
                }
                catch (SqlException e)
                {
                    Console.WriteLine("Cannot connect to the database (connectionStrings \"quariria\" in Example.exe.config): " + e.Message);
                    return 2;
                }
            });
        }
    }
}
