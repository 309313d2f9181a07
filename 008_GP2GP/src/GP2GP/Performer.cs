/*
 * Models a performer as an id and a single name string, parsed from or rendered to a performer
 * element that holds assignedEntity/id and assignedEntity/assignedPerson/name.
 */
using System.Xml.Linq;
using GP2GP.Utility;


namespace GP2GP
{
    public class Performer : BodyBase
    {

        string _name;
        private II _id;

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public II id
        {
            get { return _id; }
            set { _id = value; }
        }

        public void setup()
        {
            id = new II();
        }

        public Performer()
        {
            setup();
        }

        /// <summary>
        /// setup runs first and the given Id then replaces the fresh II, so a null Id leaves id
        /// null.
        /// </summary>
        public Performer(II Id, string name)
        {
            setup();
            this.name = name;
            this.id = Id;
        }

        /// <summary>
        /// There are no null checks here: a missing assignedEntity, assignedPerson or name element
        /// throws NullReferenceException out of the constructor.
        /// </summary>
        public Performer(XElement xPerformer)
        {
            setup();
            XElement xID = xPerformer.Element(ns + "assignedEntity").Element(ns + "id");
            this.id = new II(xID);
            this.name = xPerformer.Element(ns + "assignedEntity").Element(ns + "assignedPerson").Element(ns + "name").Value;
        }
        
        /// <summary>
        /// Writes the same element shape that the XML constructor reads, using the inherited ns.
        /// </summary>
        public XElement Render()
        {
            XElement perf = new XElement(ns + "performer",
                                new XElement(ns + "assignedEntity",
                                    id.Render(),
                                    new XElement(ns + "assignedPerson",
                                        new XElement(ns + "name", name))));
            return perf;
        }
    }
}
