/*
 * Base class for export modules. Each module holds a data store, a concept id and an optional
 * logger. The default Render asks the store for that concept's XML, parses it and returns the root
 * element.
 */
using quariria.helpers;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace quariria.ext
{
    internal abstract class ModuleBaseExport
    {
        private readonly string _conceptId;
        private readonly ILogger _logger;
        private readonly IDataStore _vipDataProvider;

        internal ModuleBaseExport(IDataStore dataProvider, string conceptId, ILogger logger)
        {
            _vipDataProvider = dataProvider;
            _conceptId = conceptId;
            _logger = logger;
        }

        internal ModuleBaseExport() : this(null, string.Empty, null)
        {
        }

        public void LogIt(string message)
        {
            // The logger may be null, for example when a module is built through the parameterless
            // constructor, and then messages are silently dropped.
            _logger?.LogMessage(message);
        }

        public virtual XElement Render()
        {
            var xRoot = XDocument.Parse(_vipDataProvider.GetDataAsXml(_conceptId));
            return xRoot.Root;
        }
    }
}
