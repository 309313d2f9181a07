// Stand-in for the context manager's ExtendedContextList COM object (ExtendedContextListClass
// cannot be created under Mono): a list of name/value pairs, read and written through
// ExtendedContext elements.
using System.Collections.Generic;
using ContextManagerLib;

namespace ContextManagerStandIn
{
    public sealed class StandInContextList : IExtendedContextList
    {
        internal readonly List<KeyValuePair<string, string>> Pairs = new List<KeyValuePair<string, string>>();

        /// <summary>Fills the given ExtendedContext with the pair at nPos.</summary>
        public void GetAt(int nPos, object pExtendedContext)
        {
            var element = (ExtendedContext)pExtendedContext;
            element.Name = Pairs[nPos].Key;
            element.Value = Pairs[nPos].Value;
        }

        /// <summary>Adds a copy of the given ExtendedContext's pair.</summary>
        public void Add(object pExtendedContext)
        {
            var element = (ExtendedContext)pExtendedContext;
            Pairs.Add(new KeyValuePair<string, string>(element.Name, element.Value));
        }
    }
}
