/*
 * Represents one item of an expression, whether a literal, a named parameter, a bracket or an
 * operator, and answers the precedence and associativity questions ShuntingYard asks. A Parameter
 * is attached to parameter tokens after construction. They read through it on each evaluation and
 * keep the latest value in _value.
 */
using System;

namespace quariria.udf
{
    public class Token
    {
        private string _name;
        private string _value;
        private TokenModifier _tokenModifier;
        private TokenType _tokenType;

        private Parameter _parameter;

        public Token(string name, string value, TokenType tokenType) : this(name, value, TokenModifier.None, tokenType)
        {
        }

        public Token(string name, string value, TokenModifier tokenModifier, TokenType tokenType)
        {
            _name = name;
            _value = value;
            _tokenModifier = tokenModifier;
            _tokenType = tokenType;
        }

        /// <summary>
        /// Type and name must both match exactly and case-sensitively; for a parameter the name
        /// excludes any modifier suffix or attribute.
        /// </summary>
        public bool Matches(TokenType tokenType, string name)
        {
            return tokenType == _tokenType && name == _name;
        }

        public TokenType Type()
        {
            return _tokenType;
        }

        /// <summary>
        /// Higher binds tighter: ^ is 4, * / % are 3, + - are 2 and the four bracket functions are
        /// 1. Values and brackets get 0, though ShuntingYard only asks about operators.
        /// </summary>
        public int Precedence()
        {
            switch(_tokenType)
            {
                case TokenType.Exponent:
                    return 4;
                case TokenType.Modulus:
                    return 3;
                case TokenType.Divide:
                    return 3;
                case TokenType.Multiply:
                    return 3;
                case TokenType.Add:
                    return 2;
                case TokenType.Subtract:
                    return 2;
                case TokenType.Min:
                    return 1;
                case TokenType.Max:
                    return 1;
                case TokenType.DaysBetween:
                    return 1;
                case TokenType.Truncate:
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Only the listed types return true; Exponent and Modulus fall through to false, so a run
        /// of either groups from the right in ShuntingYard.
        /// </summary>
        public bool IsLeftAssociative()
        {
            switch (_tokenType)
            {
                case TokenType.Divide:
                    return true;
                case TokenType.Multiply:
                    return true;
                case TokenType.Add:
                    return true;
                case TokenType.Subtract:
                    return true;
                case TokenType.Min:
                    return true;
                case TokenType.Max:
                    return true;
                case TokenType.DaysBetween:
                    return true;
                case TokenType.Truncate:
                    return true;
            }
            return false;
        }

        public bool IsValue()
        {
            // A parameter is a value too: it goes to the output in place and is read when evaluated.
            return _tokenType == TokenType.Parameter || _tokenType == TokenType.Value;
        }

        public bool IsOperator()
        {
            return _tokenType == TokenType.Exponent || _tokenType == TokenType.Modulus || _tokenType == TokenType.Divide || _tokenType == TokenType.Multiply || _tokenType == TokenType.Add || _tokenType == TokenType.Subtract || _tokenType == TokenType.Min || _tokenType == TokenType.Max || _tokenType == TokenType.DaysBetween || _tokenType == TokenType.Truncate;
        }

        public bool IsOpenBracket()
        {
            return _tokenType == TokenType.OpenBracket;
        }

        public bool IsCloseBracket()
        {
            return _tokenType == TokenType.CloseBracket;
        }

        public void SetParameter(Parameter parameter)
        {
            _parameter = parameter;
        }

        /// <summary>
        /// Literals return their stored text, while parameters overwrite _value with the accessor's
        /// current result, so ToString afterwards shows the last value read.
        /// </summary>
        public string Evaluate()
        {
            if (_tokenType == TokenType.Parameter)
            {
                _value = _parameter.Evaluate(_tokenModifier);
            }
            return _value;
        }

        /// <summary>
        /// Gives name=value for parameters, the literal text for values, and the symbol for
        /// brackets and operators.
        /// </summary>
        public override string ToString()
        {
            switch (_tokenType)
            {
                case TokenType.Parameter:
                    return _name + "=" + _value;
                case TokenType.Value:
                    return _value;
                default:
                    return _name;
            }
        }
    }
}
