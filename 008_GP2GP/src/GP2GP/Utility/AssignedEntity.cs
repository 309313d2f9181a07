using System.Linq;
using System.Xml.Linq;

namespace GP2GP.Utility
{
    /// <summary>
    /// Represents an agent or Org
    /// </summary>
    public class AssignedEntity : Base
    {
        /// <summary>
        /// Problematic as it has two names depending on position - Person or Org
        /// </summary>
        public II Id { get; set; }

        /// <summary>
        /// When rendered, goes into the representedOrganization element at the bottom
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Basic constructor that creates an empty II element
        /// </summary>
        public AssignedEntity()
        {
            // A new entity renders its id as nullFlavor 'NI' until a root or extension is set.
            Id = new II();
        }

        /// <summary>
        /// Renders the object as an Xml Element (examine example for structure)
        /// </summary>
        /// <returns></returns>
        public XElement Render()
        {
            // The name element is always written, empty when name is null.
            return
                new XElement(ns + "assignedEntity",
                        Id.Render(),
                        new XElement(ns + "representedOrganization", new XElement(ns + "name", name)));
        }

        /// <summary>
        /// Can create an AssignedEntity from an Xml element
        /// </summary>
        /// <param name="xEntity"></param>
        public AssignedEntity(XElement xEntity)
        {
            var idnode = xEntity.Element(ns + "id");
            Id = new II(idnode);
            // Throws if representedOrganization or its name is absent; there is no fallback.
            name = xEntity.Element(ns + "representedOrganization").Element(ns + "name").Value;
        }
    }
}
