/*
 * Evaluates user-defined-field expressions, with each named parameter given as a callback that
 * returns its text when the expression is evaluated. It also checks how display rules compare a
 * value against an operator and an operand. The en-AU culture is set for every test, so dates such
 * as 10/03/2020 parse day first.
 */
using System;
using System.Globalization;
using quariria.udf;
using Xunit;

namespace quariria.Tests
{
    // User-defined-field calculations (CompiledExpression) and the display rules (udf.Rule).
    public class ExpressionTests
    {
        public ExpressionTests()
        {
            // The culture is set in the constructor, so it is in place before any expression or
            // rule parses a date.
            CultureInfo.CurrentCulture = new CultureInfo("en-AU");
        }

        /// <summary>
        /// Compiles the text and adds each parameter as a closure returning its fixed value, with a
        /// null holder and an empty last argument. It then returns Evaluate's string result.
        /// </summary>
        private static string Evaluate(string text, params (string Name, string Value)[] parameters)
        {
            var expression = new CompiledExpression(text);
            foreach (var (name, value) in parameters)
                expression.AddParameter(null, (holder, modifier) => value, name, "");
            return expression.Evaluate();
        }

        /// <summary>
        /// Power is right-associative: 2^3^2 = 2^9 = 512, not 64. Subtraction is left-associative:
        /// (10-4)-3 = 3. A string plus a number concatenates to "A1".
        /// </summary>
        [Theory]
        [InlineData("1+2*3", "7")]
        [InlineData("(1+2)*3", "9")]
        [InlineData("2^3^2", "512")]
        [InlineData("10-4-3", "3")]
        [InlineData("-5+2", "-3")]
        [InlineData("\"A\"+1", "A1")]
        public void ArithmeticFollowsPrecedenceAndAssociativity(string text, string expected)
        {
            Assert.Equal(expected, Evaluate(text));
        }

        [Fact]
        public void ParametersAreReadWhenEvaluated()
        {
            // Bracketed names are replaced by their parameter values: 80/(2*2) = 20.
            Assert.Equal("20", Evaluate("[weight]/([height]*[height])", ("weight", "80"), ("height", "2")));
            // [$max] sits between its two operands and gives the larger one, 5.
            Assert.Equal("5", Evaluate("[a] [$max] [b]", ("a", "5"), ("b", "3")));
            // Dates are day first (en-AU).
            Assert.Equal("9", Evaluate("[seen] [$daysbetween] [booked]", ("seen", "10/03/2020"), ("booked", "01/03/2020")));
        }

        [Theory]
        [InlineData("1/0")]
        [InlineData("(1+2")]
        [InlineData("1+2)")]
        [InlineData("[unclosed")]
        [InlineData("{1}")]
        public void BadExpressionGivesTheErrorResult(string text)
        {
            // Division by zero, unbalanced brackets or parentheses, and braces all give the
            // NON_EXPRESSION string rather than an exception.
            Assert.Equal(CompiledExpression.NON_EXPRESSION, Evaluate(text));
        }

        /// <summary>
        /// Adds one rule to a Rules list that has no owner, then sets its operator and its operand.
        /// </summary>
        private static Rule NewRule(string op, string value)
        {
            var rules = new Rules(null);
            Rule rule = rules.Add(null);
            rule.Operator = op;
            rule.Value = value;
            return rule;
        }

        [Fact]
        public void DisplayRulesCompareAsNumbersThenDatesThenText()
        {
            // Both sides parse as numbers, so 10 > 9.5 is compared numerically, not as text.
            Assert.True(NewRule("greater than", "9.5").Evaluate("10"));
            // "today+10" is a date ten days ahead, so a date two days ahead is less than it.
            Assert.True(NewRule("less than", "today+10").Evaluate(DateTime.Now.AddDays(2).ToString("dd/MM/yyyy")));
            Assert.False(NewRule("less than", "today-10").Evaluate("25/12/2999"));
            // The test expects "1" to match "Yes" under equals.
            Assert.True(NewRule("equals", "Yes").Evaluate("1"));
            Assert.True(NewRule("in", "A,B,C").Evaluate("B"));
            // "in" splits the operand on commas and matches whole items, so "A" is not found in
            // "AB,C", and an empty value is not found either.
            Assert.False(NewRule("in", "AB,C").Evaluate("A"));
            Assert.False(NewRule("in", "A,B").Evaluate(""));
            Assert.True(NewRule("equals", "today+0").Evaluate(DateTime.Today.ToString("dd/MM/yyyy")));
            // Today is not less than today-0 (today itself), though it equals today+0.
            Assert.False(NewRule("less than", "today-0").Evaluate(DateTime.Today.ToString("dd/MM/yyyy")));
            // A null value never satisfies equals.
            Assert.False(NewRule("equals", "x").Evaluate(null));
        }

        [Fact]
        public void OnlyActiveRulesApply()
        {
            var rules = new Rules(null);
            Rule kept = rules.Add(null);
            Rule deleted = rules.Add(null);
            deleted.Operator = "equals";
            deleted.Value = "never";
            rules.Delete(deleted);

            // A deleted rule evaluates to true whatever its operator, so it no longer restricts
            // anything.
            Assert.True(deleted.Evaluate("anything"));
            // Current() lists only the rules still active, so the deleted one is left out.
            Assert.Equal(new[] { kept }, rules.Current().List);
        }
    }
}
