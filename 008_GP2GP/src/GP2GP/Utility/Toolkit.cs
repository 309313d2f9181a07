using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace GP2GP.Utility
{
    /// <summary>
    /// This class will package up all the shared code for eDischarge into one area.
    /// </summary>
    public static class Toolkit
    {
        /// <summary>
        /// Gets the authoring device name.
        /// </summary>
        public static string manufacturerName
        {
            get
            {
                // Reads the company attribute of this assembly; if the attribute is absent the
                // cast gives null and the property access throws.
                var executingAssembly = Assembly.GetExecutingAssembly();
                var nameAttribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(executingAssembly, typeof(AssemblyCompanyAttribute), false);
                return nameAttribute.Company;
            }
        }

        /// <summary>
        /// Gets the unique indentifier, this is a static value.
        /// </summary>
        public static string oid { get { return "2.16.840.1.113883.2.18.32"; } }

        /// <summary>
        /// Gets the release date of the executing assembly.
        /// </summary>
        public static DateTime releaseDate { get { return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location); } }

        /// <summary>
        /// Gets the authroing device name.
        /// </summary>
        public static string softwareName
        {
            get
            {
                var executingAssembly = Assembly.GetExecutingAssembly();
                var descriptionAttribute = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(executingAssembly, typeof(AssemblyDescriptionAttribute), false);
                return descriptionAttribute.Description;
            }
        }
        /// <summary>
        /// Gets the version from the executing assembly.  It is advisable that all calling assemblies
        /// update the Version info accordingly.
        /// </summary>
        public static string version
        {
            get
            {
                // Uses the calling assembly, unlike the other properties, so the version depends
                // on which assembly calls in. When RenderAsAuthoringDevice calls it, that is this
                // assembly.
                Version myver = Assembly.GetCallingAssembly().GetName().Version;
                return myver.ToString();
            }
        }

        /// <summary>
        /// The Prescriber Organisation.
        /// </summary>
        /// <param name="ns">The XML namespace this XML element will be coded within.</param>
        /// <returns>An <see cref="XElement"/> containg the Prescriber organisation information.</returns>
        public static XElement RenderAsAuthoringDevice(XNamespace ns)
        {
            II iiAssigned = new II { root = oid, extension = version };
            XElement customerOrganisation = new XElement(ns + "author",
                        new XElement(ns + "time", new XAttribute("value", releaseDate.ToString("yyyyMMddHHmmss"))),
                        new XElement(ns + "assignedAuthor",
                            iiAssigned.Render(),
                            new XElement(ns + "assignedAuthoringDevice",
                                new XElement(ns + "manufacturerModelName", manufacturerName),
                                new XElement(ns + "softwareName", softwareName)
                                )
                            )
                        );

            return customerOrganisation;
        }
    }
}
