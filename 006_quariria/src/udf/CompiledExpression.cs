/*
 * Turns an infix expression string into a postfix token list once, when the object is constructed,
 * and then evaluates that list on demand against values pulled from caller-supplied accessors. The
 * constructor runs Tokenise, a character state machine that fills _tokens, and then ShuntingYard,
 * which puts the same Token objects into _rpn in postfix order. Either step can clear _valid.
 * AddParameter binds bracketed names to accessors after construction, and Evaluate can then run
 * any number of times, reading fresh parameter values on each run. Every value on the evaluation
 * stack is a string, so operators parse and format as they go, and an invalid or failing
 * evaluation returns NON_EXPRESSION.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

/*
    CompiledExpression : compiles an expression and produces a Reverse Polish Notation stack for evaluation

    Usage:
        CompiledExpression ce = new CompiledExpression(expression)                     compiles an expression
        ce.AddParameter(valueHolder, valueAccessor, "parameterName", "parameterType")  adds a parameter
        string value = ce.Evaluate()                        evaluates the compiled expression (recommended)

 */

namespace quariria.udf
{
    public class CompiledExpression
    {
        /// <summary>
        /// Sentinel that Evaluate returns both for an expression marked invalid at compile time and
        /// for any exception during evaluation, such as a missing operand, an unbound parameter or
        /// a zero divisor.
        /// </summary>
        public const string NON_EXPRESSION = "NON_EXPRESSION";

        private string _expression;
        /// <summary>
        /// Tokenise sets this from its final state, and ShuntingYard can only clear it, so a
        /// failure in either step makes Evaluate return the sentinel without reading any tokens.
        /// </summary>
        private bool _valid;
        private List<Parameter> _parameters;
        /// <summary>
        /// Tokens in source order; AddParameter searches this list to bind parameters.
        /// </summary>
        private List<Token> _tokens;
        /// <summary>
        /// Holds the same Token instances as _tokens, in postfix order, so a parameter bound
        /// through _tokens is bound here too; Evaluate walks this list from left to right.
        /// </summary>
        private List<Token> _rpn;

        // tokenises the constant expression text at initiation
        private void Tokenise()
        {
            // The scanner has five named states: search between items, token inside [...],
            // modifier after @ inside brackets, number while reading digits, and string inside
            // quotes. The value set by braces or commas matches no case, so from then on every
            // character is ignored and _valid ends false.
            string state = "search";
            string accumulate = "";
            string atribute = "";
            // Modifier picked by a trailing ^, ! or $ inside brackets; it is reset at each [ so it
            // never carries over to the next name.
            TokenModifier tokenModifier = TokenModifier.None;
            for (int i = 0; i < _expression.Length; i++)
            {
                // Used by the bracket-suffix checks so that peeking at the next character for ]
                // never reads past the end of the text.
                bool endOfString = i == _expression.Length - 1;
                switch (state)
                {
                    // looking for start of a new subexpression
                    case "search":
                        // Characters with no case here, such as spaces and letters outside
                        // brackets or quotes, are skipped, so a space only separates numbers: 1 2
                        // gives two separate values.
                        switch (_expression[i])
                        {                            
                            // bracket
                            case '(':
                                _tokens.Add(new Token("(", "", TokenType.OpenBracket));
                                break;
                            case ')':
                                _tokens.Add(new Token(")", "", TokenType.CloseBracket));
                                break;
                            case '^':
                                _tokens.Add(new Token("^", "", TokenType.Exponent));
                                break;
                            case '%':
                                _tokens.Add(new Token("^", "", TokenType.Modulus));
                                break;
                            case '/':
                                _tokens.Add(new Token("/", "", TokenType.Divide));
                                break;
                            // A backslash also yields a Divide token, so \ and / evaluate the same
                            // way.
                            case '\\':
                                _tokens.Add(new Token("\\", "", TokenType.Divide));
                                break;
                            case '*':
                                _tokens.Add(new Token("*", "", TokenType.Multiply));
                                break;
                            case '+':
                                _tokens.Add(new Token("+", "", TokenType.Add));
                                break;
                            case '-':
                                _tokens.Add(new Token("-", "", TokenType.Subtract));
                                break;

                            // A number that starts with a dot gets a leading zero, so .5 is kept
                            // as 0.5.
                            case '.':
                                state = "number";
                                accumulate = "0.";
                                break;
                            // Each digit starts a number with itself as the first character; the
                            // number state appends the digits that follow.
                            case '0':
                                state = "number";
                                accumulate = "0";
                                break;
                            case '1':
                                state = "number";
                                accumulate = "1";
                                break;
                            case '2':
                                state = "number";
                                accumulate = "2";
                                break;
                            case '3':
                                state = "number";
                                accumulate = "3";
                                break;
                            case '4':
                                state = "number";
                                accumulate = "4";
                                break;
                            case '5':
                                state = "number";
                                accumulate = "5";
                                break;
                            case '6':
                                state = "number";
                                accumulate = "6";
                                break;
                            case '7':
                                state = "number";
                                accumulate = "7";
                                break;
                            case '8':
                                state = "number";
                                accumulate = "8";
                                break;
                            case '9':
                                state = "number";
                                accumulate = "9";
                                break;

                            // The opening quote is not kept, and there is no escape sequence, so a
                            // literal runs to the next quote and cannot contain one.
                            case '"':
                                state = "string";
                                accumulate = "";
                                break;

                            // Opens a bracketed name, which becomes a parameter, a function or a
                            // modified parameter when ] is reached.
                            case '[':
                                state = "token";
                                accumulate = "";
                                tokenModifier = TokenModifier.None;
                                break;
                            // Braces and commas move to a state with no case, so no further tokens
                            // are added and the expression ends invalid.
                            case '{':
                                state = "invalid";
                                break;
                            case '}':
                                state = "invalid";
                                break;
                            case ',':
                                state = "invalid";
                                break;
                        }
                        break;

                    // looking for data name
                    case "token":
                        switch (_expression[i])
                        {
                            // ^, ! and $ act as a modifier only when ] follows at once, so [rate^]
                            // is parameter rate with Previous, while [a^b] keeps ^ in the name
                            // a^b. As the last character of the input they are dropped and the
                            // bracket stays open.
                            case '^':
                                if (!endOfString)
                                {
                                    if (_expression[i + 1] == ']')
                                    {
                                        tokenModifier = TokenModifier.Previous;
                                    }
                                    else
                                    {
                                        accumulate += _expression[i];
                                    }
                                }
                                break;
                            case '!':
                                if (!endOfString)
                                {
                                    if (_expression[i + 1] == ']')
                                    {
                                        tokenModifier = TokenModifier.YesOrNo;
                                    }
                                    else
                                    {
                                        accumulate += _expression[i];
                                    }
                                }
                                break;
                            case '$':
                                if (!endOfString)
                                {
                                    if (_expression[i + 1] == ']')
                                    {
                                        tokenModifier = TokenModifier.Description;
                                    }
                                    else
                                    {
                                        accumulate += _expression[i];
                                    }
                                }
                                break;
                            // @ switches to reading an attribute, as in [rate@previous]; an @ that
                            // is the last input character is ignored and the bracket stays open.
                            case '@':
                                if (!endOfString)
                                {
                                    state = "modifier";
                                    atribute = "";
                                }
                                break;
                            // Four reserved names become function operators instead of parameters.
                            // The match is exact, so [$MAX] is an ordinary parameter named $MAX,
                            // and any name followed by an @ attribute is always a parameter.
                            case ']':
                                switch(accumulate)
                                {
                                    case "$max":
                                        _tokens.Add(new Token(accumulate, "", tokenModifier, TokenType.Max));
                                        break;
                                    case "$min":
                                        _tokens.Add(new Token(accumulate, "", tokenModifier, TokenType.Min));
                                        break;
                                    case "$daysbetween":
                                        _tokens.Add(new Token(accumulate, "", tokenModifier, TokenType.DaysBetween));
                                        break;
                                    case "$truncate":
                                        _tokens.Add(new Token(accumulate, "", tokenModifier, TokenType.Truncate));
                                        break;
                                    default:
                                        // Any other name becomes a parameter token that has no
                                        // value source until AddParameter binds it.
                                        _tokens.Add(new Token(accumulate, "", tokenModifier, TokenType.Parameter));
                                        break;
                                }
                                state = "search";
                                break;
                            default:
                                accumulate += _expression[i];
                                break;
                        }
                        break;

                    // looking for attribute name
                    case "modifier":
                        switch (_expression[i])
                        {
                            // Attribute names are matched exactly and in lower case, and an
                            // unknown attribute gives None. The attribute always decides the
                            // modifier, replacing any ^, ! or $ suffix seen earlier in the same
                            // bracket.
                            case ']':
                                switch (atribute)
                                {
                                    case "yesorno":
                                        _tokens.Add(new Token(accumulate, "", TokenModifier.YesOrNo, TokenType.Parameter));
                                        break;
                                    case "description":
                                        _tokens.Add(new Token(accumulate, "", TokenModifier.Description, TokenType.Parameter));
                                        break;
                                    case "previous":
                                        _tokens.Add(new Token(accumulate, "", TokenModifier.Previous, TokenType.Parameter));
                                        break;
                                    case "previousvalue":
                                        _tokens.Add(new Token(accumulate, "", TokenModifier.PreviousValue, TokenType.Parameter));
                                        break;
                                    case "claimfirst":
                                        _tokens.Add(new Token(accumulate, "", TokenModifier.ClaimFirst, TokenType.Parameter));
                                        break;
                                    case "claimsixth":
                                        _tokens.Add(new Token(accumulate, "", TokenModifier.ClaimSixth, TokenType.Parameter));
                                        break;
                                    case "claimlast":
                                        _tokens.Add(new Token(accumulate, "", TokenModifier.ClaimLast, TokenType.Parameter));
                                        break;
                                    default:
                                        _tokens.Add(new Token(accumulate, "", TokenModifier.None, TokenType.Parameter));
                                        break;
                                }
                                state = "search";
                                break;
                            default:
                                atribute += _expression[i];
                                break;
                        }
                        break;

                    // looking for a number
                    case "number":
                        // Digits and dots are appended without counting the dots, so text such as
                        // 1.2.3 stays one value, which Evaluate then cannot parse as a decimal.
                        switch (_expression[i])
                        {
                            case '.':
                                accumulate += ".";
                                break;
                            case '0':
                                accumulate += "0";
                                break;
                            case '1':
                                accumulate += "1";
                                break;
                            case '2':
                                accumulate += "2";
                                break;
                            case '3':
                                accumulate += "3";
                                break;
                            case '4':
                                accumulate += "4";
                                break;
                            case '5':
                                accumulate += "5";
                                break;
                            case '6':
                                accumulate += "6";
                                break;
                            case '7':
                                accumulate += "7";
                                break;
                            case '8':
                                accumulate += "8";
                                break;
                            case '9':
                                accumulate += "9";
                                break;

                            // The first other character ends the number, and i is stepped back so
                            // the loop reads that character again in the search state; in 12+3 the
                            // + still becomes an Add token.
                            default:
                                _tokens.Add(new Token("", accumulate, TokenModifier.None, TokenType.Value));
                                state = "search";
                                i--;
                                break;
                        }
                        break;

                    // looking for end of a string
                    case "string":
                        switch (_expression[i])
                        {
                            // The closing quote emits the collected text as a Value token,
                            // untrimmed.
                            case '"':
                                _tokens.Add(new Token("", accumulate, TokenModifier.None, TokenType.Value));
                                state = "search";
                                break;
                            default:
                                accumulate += _expression[i];
                                break;
                        }
                        break;
                }
            }

            // The loop only emits a number when a later character ends it, so a number or string
            // still open at the end of the text is emitted here. As a result an unclosed quote is
            // accepted as running to the end.
            if (state == "number" || state == "string")
            {
                _tokens.Add(new Token("", accumulate, TokenModifier.None, TokenType.Value));
                state = "search";
            }

            // The expression is valid only if scanning ended between items; an unclosed bracket or
            // attribute, or the state set by a brace or comma, makes it invalid.
            _valid = state == "search";
        }

        // uses Dijkstra's shunting yard algorithm to convert tokens in to Reverse Polish stack
        private void ShuntingYard()
        {
            // Holds pending operators and open brackets while values go straight to _rpn. For
            // 1+2*3, the + stays on the stack when * arrives because it binds less tightly, and
            // the final flush gives 1 2 3 * +.
            Stack<Token> stack = new Stack<Token>();
            for (int i = 0; i < _tokens.Count; i++)
            {
                if (_tokens[i].IsValue())
                {
                    _rpn.Add(_tokens[i]);
                }

                else if (_tokens[i].IsOperator())
                {
                    // Operators that bind at least as tightly are popped first: higher precedence
                    // always, equal precedence only when the incoming operator is
                    // left-associative. Exponent is not, so 2^3^2 becomes 2 3 2 ^ ^ and evaluates
                    // as 2^9. The functions rank lowest, so [a][$max][b]+1 becomes a b 1 + $max,
                    // the larger of a and b+1.
                    while (
                        stack.Count > 0
                        && stack.Peek().IsOperator()
                        && (
                            (_tokens[i].IsLeftAssociative() && _tokens[i].Precedence() == stack.Peek().Precedence())
                            || _tokens[i].Precedence() < stack.Peek().Precedence()
                        )
                    )
                    {
                        _rpn.Add(stack.Pop());
                    }
                    stack.Push(_tokens[i]);
                }

                else if (_tokens[i].IsOpenBracket())
                {
                    stack.Push(_tokens[i]);
                }

                else if (_tokens[i].IsCloseBracket())
                {
                    // A close bracket moves operators to the output back to its matching open
                    // bracket, which is then discarded, so brackets never reach _rpn.
                    while (stack.Count > 0 && !stack.Peek().IsOpenBracket())
                    {
                        _rpn.Add(stack.Pop());
                    }
                    // No open bracket on the stack means more closing than opening brackets; the
                    // expression is marked invalid.
                    if (stack.Count == 0)
                    {
                        _valid = false;
                    }
                    else
                    {
                        stack.Pop();
                    }
                }
            }
            // Leftover operators are emitted in stack order. An open bracket still on the stack
            // was never closed, so the expression is invalid and flushing stops.
            while (stack.Count > 0)
            {
                if (stack.Peek().IsOpenBracket() || stack.Peek().IsCloseBracket())
                {
                    _valid = false;
                    break;
                }
                _rpn.Add(stack.Pop());
            }
        }

        // create the expression and process the tokens in to Reverse Polish notation
        public CompiledExpression(string expression)
        {
            // Compilation happens only here, and in this order, because ShuntingYard reads what
            // Tokenise produced. Parameter tokens stay unbound until AddParameter is called.
            _expression = expression;
            _parameters = new List<Parameter>();
            _tokens = new List<Token>();
            _rpn = new List<Token>();
            Tokenise();
            ShuntingYard();
        }
        
        // adds a parameter accessor to the tokens with the specified name
        public void AddParameter(IUserDefinable valueHolder, Func<IUserDefinable, TokenModifier, string> valueAccessor, string name, string type)
        {
            // A single Parameter is created on the first match and shared by every occurrence of
            // the name, so [x]+[x] reads the same holder twice. Matching is exact, case-sensitive
            // and ignores modifiers. A name that never occurs creates nothing, and calling again
            // with the same name rebinds all of its tokens.
            Parameter parameter = null;

            foreach (Token token in _tokens)
            {
                if(token.Matches(TokenType.Parameter, name))
                {
                    if(parameter == null)
                    {
                        parameter = new Parameter(valueHolder, valueAccessor, type);
                    }
                    token.SetParameter(parameter);
                }
            }
        }

        // root node for all subexpressions
        public string Evaluate()
        {
            // An expression marked invalid at compile time is never evaluated and returns
            // NON_EXPRESSION directly.
            if (_valid)
            {
                string result = "";
                try
                {
                    // Values are strings: literals as written, parameters as their accessor
                    // returns them, and results formatted with ToString. Each operator therefore
                    // re-parses its operands using the current culture.
                    Stack<string> evaluationStack = new Stack<string>();
                    string left;
                    string right;
                    decimal ldecimal;
                    decimal rdecimal;
                    DateTime ldatetime;
                    DateTime rdatetime;
                    for (int i = 0; i < _rpn.Count; i++)
                    {
                        // Every binary case pops the right operand before the left, which matters
                        // for -, /, %, ^ and $daysbetween. When an operand is missing, Pop throws
                        // and the catch below handles it.
                        switch (_rpn[i].Type())
                        {
                            // Computed in double through Math.Pow and formatted as a double, so
                            // results such as 2^0.5 come back as a long fraction; a non-numeric
                            // operand gives 0.
                            case TokenType.Exponent:
                                {
                                    right = evaluationStack.Pop();
                                    left = evaluationStack.Pop();
                                    if (Decimal.TryParse(left, out ldecimal))
                                    {
                                        if (Decimal.TryParse(right, out rdecimal))
                                        {
                                            evaluationStack.Push(Math.Pow((double)ldecimal, (double)rdecimal).ToString());
                                        }
                                        else
                                        {
                                            evaluationStack.Push("0");
                                        }
                                    }
                                    else
                                    {
                                        evaluationStack.Push("0");
                                    }
                                    break;
                                }
                            // Decimal remainder, so 7%3 gives 1 and 7.5%2 gives 1.5; a zero right
                            // operand throws and ends evaluation as the sentinel.
                            case TokenType.Modulus:
                                {
                                    right = evaluationStack.Pop();
                                    left = evaluationStack.Pop();
                                    if (Decimal.TryParse(left, out ldecimal))
                                    {
                                        if (Decimal.TryParse(right, out rdecimal))
                                        {
                                            evaluationStack.Push((ldecimal % rdecimal).ToString());
                                        }
                                        else
                                        {
                                            evaluationStack.Push("0");
                                        }
                                    }
                                    else
                                    {
                                        evaluationStack.Push("0");
                                    }
                                    break;
                                }
                            // Decimal division keeps up to 28 digits, so 1/3 gives
                            // 0.3333333333333333333333333333; a zero divisor throws
                            // DivideByZeroException, which becomes NON_EXPRESSION.
                            case TokenType.Divide:
                                {
                                    right = evaluationStack.Pop();
                                    left = evaluationStack.Pop();
                                    if (Decimal.TryParse(left, out ldecimal))
                                    {
                                        if (Decimal.TryParse(right, out rdecimal))
                                        {
                                            evaluationStack.Push((ldecimal / rdecimal).ToString());
                                        }
                                        else
                                        {
                                            evaluationStack.Push("0");
                                        }
                                    }
                                    else
                                    {
                                        evaluationStack.Push("0");
                                    }
                                    break;
                                }
                            // A product outside the decimal range throws OverflowException, which
                            // the catch turns into NON_EXPRESSION.
                            case TokenType.Multiply:
                                {
                                    right = evaluationStack.Pop();
                                    left = evaluationStack.Pop();
                                    if (Decimal.TryParse(left, out ldecimal))
                                    {
                                        if (Decimal.TryParse(right, out rdecimal))
                                        {
                                            evaluationStack.Push((ldecimal * rdecimal).ToString());
                                        }
                                        else
                                        {
                                            evaluationStack.Push("0");
                                        }
                                    }
                                    else
                                    {
                                        evaluationStack.Push("0");
                                    }
                                    break;
                                }
                            // Add is the only operator that falls back to text: if either side is
                            // not a decimal the two strings are joined, so "a"+1 gives a1.
                            case TokenType.Add:
                                {
                                    right = evaluationStack.Pop();
                                    left = evaluationStack.Pop();
                                    if (Decimal.TryParse(left, out ldecimal))
                                    {
                                        if (Decimal.TryParse(right, out rdecimal))
                                        {
                                            evaluationStack.Push((ldecimal + rdecimal).ToString());
                                        }
                                        else
                                        {
                                            evaluationStack.Push(left + right);
                                        }
                                    }
                                    else
                                    {
                                        evaluationStack.Push(left + right);
                                    }
                                    break;
                                }
                            // The left operand counts as 0 when the stack is empty, which makes a
                            // leading minus work: -5 becomes 5 - in postfix and evaluates as 0-5.
                            // This only helps when nothing is stacked, so in 2*-3 the * is emitted
                            // first without a right operand and evaluation ends as NON_EXPRESSION.
                            case TokenType.Subtract:
                                {
                                    right = evaluationStack.Pop();
                                    if(evaluationStack.Count == 0)
                                    {
                                        left = "0";
                                    }
                                    else
                                    {
                                        left = evaluationStack.Pop();
                                    }
                                    if (Decimal.TryParse(left, out ldecimal))
                                    {
                                        if (Decimal.TryParse(right, out rdecimal))
                                        {
                                            evaluationStack.Push((ldecimal - rdecimal).ToString());
                                        }
                                        else
                                        {
                                            evaluationStack.Push("0");
                                        }
                                    }
                                    else
                                    {
                                        evaluationStack.Push("0");
                                    }
                                    break;
                                }
                            // Compares numerically when both sides parse. Otherwise
                            // String.CompareTo compares the two strings under the current culture
                            // and the smaller one is kept, with the right operand winning a tie.
                            case TokenType.Min:
                                {
                                    right = evaluationStack.Pop();
                                    left = evaluationStack.Pop();
                                    if (Decimal.TryParse(left, out ldecimal))
                                    {
                                        if (Decimal.TryParse(right, out rdecimal))
                                        {
                                            evaluationStack.Push(Math.Min(ldecimal, rdecimal).ToString());
                                        }
                                        else
                                        {
                                            evaluationStack.Push(left.CompareTo(right) < 0 ? left : right);
                                        }
                                    }
                                    else
                                    {
                                        evaluationStack.Push(left.CompareTo(right) < 0 ? left : right);
                                    }
                                    break;
                                }
                            // Mirror of Min: numeric when both sides parse, otherwise the
                            // culture-aware larger string, with the right operand pushed on a tie.
                            case TokenType.Max:
                                {
                                    right = evaluationStack.Pop();
                                    left = evaluationStack.Pop();
                                    if (Decimal.TryParse(left, out ldecimal))
                                    {
                                        if (Decimal.TryParse(right, out rdecimal))
                                        {
                                            evaluationStack.Push(Math.Max(ldecimal, rdecimal).ToString());
                                        }
                                        else
                                        {
                                            evaluationStack.Push(left.CompareTo(right) > 0 ? left : right);
                                        }
                                    }
                                    else
                                    {
                                        evaluationStack.Push(left.CompareTo(right) > 0 ? left : right);
                                    }
                                    break;
                                }
                            // Computes left date minus right date in whole days, with the time of
                            // day dropped through .Date first. [a][$daysbetween][b] is negative
                            // when a is the earlier date, and an unparsable date gives 0.
                            case TokenType.DaysBetween:
                                {
                                    right = evaluationStack.Pop();
                                    left = evaluationStack.Pop();
                                    if (DateTime.TryParse(left, out ldatetime))
                                    {
                                        if (DateTime.TryParse(right, out rdatetime))
                                        {
                                            evaluationStack.Push((new TimeSpan(ldatetime.Date.Ticks-rdatetime.Date.Ticks).Days).ToString());
                                        }
                                        else
                                        {
                                            evaluationStack.Push("0");
                                        }
                                    }
                                    else
                                    {
                                        evaluationStack.Push("0");
                                    }
                                    break;
                                }
                            // The only unary function: it pops one operand and drops the fraction
                            // toward zero, so 2.9 gives 2. Both [x][$truncate] and [$truncate][x]
                            // compile to x $truncate.
                            case TokenType.Truncate:
                                {
                                    left = evaluationStack.Pop();
                                    if (Decimal.TryParse(left, out ldecimal))
                                    {
                                        evaluationStack.Push((Math.Truncate(ldecimal)).ToString());
                                    }
                                    else
                                    {
                                        evaluationStack.Push("0");
                                    }
                                    break;
                                }
                            // Value and Parameter tokens push their own Evaluate result. A
                            // parameter calls its accessor here, so each run sees current data,
                            // and an unbound parameter throws and yields NON_EXPRESSION.
                            default:
                                {
                                    evaluationStack.Push(_rpn[i].Evaluate());
                                    break;
                                }
                        }
                    }
                    // The top of the stack is the result. Values left below it, as when 1 2 has no
                    // operator between them, are dropped, and an empty expression throws here.
                    result = evaluationStack.Pop();
                }
                catch
                {
                    // Any exception, including stack underflow, a zero divisor, overflow or an
                    // error from a parameter accessor, becomes the sentinel instead of reaching
                    // the caller.
                    result = NON_EXPRESSION;
                }
                
                return result;
            }
            return NON_EXPRESSION;
        }
    }
}
