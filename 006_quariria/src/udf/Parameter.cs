/*
 * Pairs a holder object with an accessor delegate so a parameter token can fetch its value late.
 * Evaluate passes the holder and the token's modifier to the accessor on every call and keeps no
 * result.
 */
using System;

namespace quariria.udf
{
    public class Parameter
    {
        private IUserDefinable _valueHolder;
        private Func<IUserDefinable, TokenModifier, string> _valueAccessor;
        private string _type;
        public Parameter(IUserDefinable valueHolder, Func<IUserDefinable, TokenModifier, string> valueAccessor, string type)
        {
            _valueHolder = valueHolder;
            _valueAccessor = valueAccessor;
            _type = type;
        }

        public string Evaluate(TokenModifier tokenModifier)
        {
            return _valueAccessor(_valueHolder, tokenModifier);
        }
    }
}
