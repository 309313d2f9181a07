/*
 * Concrete export modules, each producing one XElement from Render. Some build a fixed or
 * time-based element without touching a data store. Others parse the store's XML for a fixed
 * concept id, and Practice rewrites its PracticeID values from application properties.
 * GenericModule and Visits keep the base Render, so only their store and concept id differ.
 */
using quariria.helpers;
using quariria.viewinterfaces;
using System.Xml.Linq;

namespace quariria.ext
{

    // Some of these modules may not be necessary, but they are included for completeness, extra XML isn't an issue

    internal class RootBase : ModuleBaseExport
    {
        public override XElement Render()
        {
            return new XElement("Root");
        }
    }

    internal class GenericModule : ModuleBaseExport
    {
        internal GenericModule(IDataStore dataProvider, string conceptId) : base(dataProvider, conceptId, null)
        {

        }
    }
    
    internal class ELLERAVersion : ModuleBaseExport
    {
        /// <summary>
        /// These fields shadow the base ones because this class chains to the parameterless base
        /// constructor, which leaves the base store null and the concept id empty.
        /// </summary>
        private readonly IDataStore _vipDataProvider;
        private readonly string _conceptId;

        internal ELLERAVersion(IDataStore dataProvider)
        {
            _vipDataProvider = dataProvider;
            _conceptId = "ELLERAVersion";
        }

        public override XElement Render()
        {
            var xDoc = XDocument.Parse(_vipDataProvider.GetDataAsXml(_conceptId));
            // Only the text content of the parsed root is kept, wrapped in a new element named
            // after the concept id, so any child markup is flattened into one string.
            return new XElement(_conceptId, xDoc.Root.Value);
        }
    }



    internal class Practice : ModuleBaseExport
    {
        private readonly IDataStore _vipDataProvider;
        internal Practice(IDataStore dataProvider)
        {
            _vipDataProvider = dataProvider;

        }
        public override XElement Render()
        {

            var xDoc = XDocument.Parse(_vipDataProvider.GetDataAsXml("Practice"));

            foreach (var practice in xDoc.Descendants("PracticeID"))
            {
                // The property key is the element name wrapped in braces and upper-cased, so each
                // PracticeID element is filled from {PRACTICEID}.
                practice.Value = Statics.Property.Get(("{" + practice.Name.LocalName + "}").ToUpper());
            }

            return xDoc.Root;
        }
    }

    internal class ELLERAProduct : ModuleBaseExport
    {
        public override XElement Render()
        {
            return new XElement("ELLERAProduct", "Vip.net");
        }
    }

    internal class ExportDate : ModuleBaseExport
    {
        public override XElement Render()
        {

            // Local time, formatted with the invariant culture's separators and AM/PM designator.
            return new XElement("ExportDate", System.DateTime.Now.ToString("dd/MM/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    internal class Visits : ModuleBaseExport
    {
        /// <summary>
        /// With includeConfidential true the store is asked for concept Visits-confidential instead
        /// of Visits.
        /// </summary>
        internal Visits(bool includeConfidential) : base(new PatientExportDataStoreFactory("Visits", "Visit").GetDataStoreObject(), "Visits" + (includeConfidential?"-confidential":string.Empty), null)
        {
        }
    }
}
