using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Collections;
using System.Linq;
using GP2GP.Utility;

namespace ePrescribing
{
	/// <summary>
	/// Class Participant the person or organisation participant in the current message
	/// </summary>
	internal class Participant : GP2GP.Common
	{
		#region Constructors & setups

		internal Participant()
		{
			setup();
		}

		private void setup()
		{
			this.addresses = new List<Address>();
			this.code = new Code();
			// Unknown values carry nullFlavor NA so a participant built without parsing still
			// renders valid placeholder elements.
			this.code.nullFlavor = "NA";
			this.id = new II();
			this.id.nullFlavor = "NA";
			this.name = new PersonName();
			this.organisationID = new II();
			this.organisationID.nullFlavor = "NA";
			this.organisationName = string.Empty;
			// Defaults match the common case of an individual care provider.
			this.role = "PROV";
			this.telecoms = new List<Tel>();
			this.type = "IND";
		}

		//Clears the validation errors.
		internal void Validate(string sectionName)
		{
			_errors.Clear();
		}

		//Parses xml participant element.
		internal Participant(XElement xParticipant)
		{
			setup();
			try
			{
				// Any missing element on this path throws a null reference exception, which the
				// catch records as a parsing error instead of failing the document.
				XElement xName = xParticipant.Element(ns + "associatedEntity").Element(ns + "associatedPerson").Element(ns + "name");
				if (xName == null)
				{
					throw new Exception("Participant must have a name.");
				}
				this.name = new PersonName(xName);

				// A missing typeCode attribute also throws here; fields read after the failing
				// step keep their setup defaults.
				this.type = xParticipant.Attribute("typeCode").Value;
				if (string.IsNullOrEmpty(this.type))
				{
					throw new Exception("Participant must have a type.");
				}

				this.role = xParticipant.Element(ns + "associatedEntity").Attribute("classCode").Value;
				if (string.IsNullOrEmpty(this.role))
				{
					throw new Exception("Participant must have a role.");
				}

				// Code is optional; without it the NA placeholder from setup stays.
				if (xParticipant.Element(ns + "associatedEntity").Element(ns + "code") != null)
				{
					this.code = new Code(xParticipant.Element(ns + "associatedEntity").Element(ns + "code"));
				}

				foreach (XElement xTelecom in xParticipant.Element(ns + "associatedEntity").Elements(ns + "telecom"))
				{
					this.telecoms.Add(new Tel(xTelecom));
				}

				foreach (XElement xAddress in xParticipant.Element(ns + "associatedEntity").Elements(ns + "addr"))
				{
					this.addresses.Add(new Address(xAddress));
				}
			}
			catch (Exception e)
			{
				this._parsingErrors.Add("There was a parsing error:" + e.Message);
			}
		}

		#endregion

		#region Properties sent in message

		/// <summary>
		/// An optional attribute that indicate an organization coded value describing the person.
		/// </summary>
		internal Code code { get; set; }

		/// <summary>
		/// An unorded collection of values indicating different locations that the custodian may make health
		/// care materials available such as health records, release of Information forms, notices of privacy, 
		/// and consent forms. 
		/// </summary>
		internal List<Address> addresses { get; set; }
		internal ArrayList addressArray
		{
			// Returns a copy, so adding to this ArrayList does not change the participant's
			// addresses.
			get { return new ArrayList(this.addresses); }
		}

		/// <summary>
		/// Adds an address to the patients demographics.
		/// </summary>
		/// <param name="address"></param>
		internal void AddAddress(Address address)
		{
			this.addresses.Add(address);
		}

		/// <summary>
		/// An optional attribute that provides a unique identifier for the person that was the subject of the encounter.
		/// </summary>
		internal II id { get; set; }

		/// <summary>
		/// The name of the person the patient belongs to.
		/// </summary>
		internal PersonName name { get; set; }

		/// <summary>
		/// An optional attribute that provides the role of the person in the context of the encounter or act,
		/// such as "teacher" or "employee" or "parent" or "spouse".
		/// </summary>
		internal string role { get; set; }

		/// <summary>
		/// An optional attribute that provides the organization name that the person belongs to or represents.
		/// </summary>
		internal string organisationName { get; set; }

		/// <summary>
		/// An optional attribute that provides the organization identifier for the organization to whom the person belongs or represents.
		/// </summary>
		internal II organisationID { get; set; }

		/// <summary>
		/// An unorded collection of values indicating how to reach the patient such as phone number or email.
		/// </summary>
		internal List<Tel> telecoms { get; set; }
		internal ArrayList telecomArray
		{
			get { return new ArrayList(this.telecoms); }
		}

		/// <summary>
		/// Adds a telecom to the patients demographics.
		/// </summary>
		/// <param name="tel"></param>
		internal void AddTelecom(Tel tel)
		{
			this.telecoms.Add(tel);
		}

		/// <summary>
		/// Attribute indicating this telecom is a person or device of a given type
		/// IND - a human person  DEV - a non-human device
		/// </summary>
		internal string type { get; set; }

		#endregion

		#region Render
		//Renders participant xml.
		internal XElement Render(XNamespace ns)
		{
			// The functionCode is always the primary care physician code, whatever the
			// participant's role.
			XElement participant =
				new XElement(ns + "participant",
					new XAttribute("typeCode", this.type),
					RenderProviderType(),
						new XElement(ns + "associatedEntity",
							new XAttribute("classCode", this.role),
							this.id.Render(),
							this.code.Render(),
							from telecom in this.telecoms select telecom.Render(),
							from address in this.addresses select address.Render(),
							new XElement(ns + "associatedPerson",
								this.name.Render()
							),
							RenderOrganisation(ns)
						)
			);
			return participant;
		}

		//Renders the provider type in xml.
		private XElement RenderProviderType()
		{
			XElement providerType = null;
			try
			{
				Code code = new Code();
				code.code = "PCP";
				code.displayName = "primary care physician"; 
				code.codeSystem = "2.16.840.1.113883.5.88";
				// A null return from here is dropped by LINQ to XML, so a failure leaves out
				// functionCode rather than stopping the render.
				providerType = new XElement(ns + "functionCode",
						new XAttribute("code", code.code),
						new XAttribute("codeSystem", code.codeSystem),
						new XAttribute("displayName", code.displayName)
					);
			} catch
			{
			}
			return providerType;
		}

		//Renders the organizations name for the document.
		private XElement RenderOrganisation(XNamespace ns)
		{
			XElement organisation = null;
			// The scoping organisation is written only when it has a name; the organisation id
			// alone is never rendered.
			if (!string.IsNullOrEmpty(this.organisationName))
			{
				organisation = 
				new XElement(ns + "scopingOrganization",
					this.organisationID.Render(),
					new XElement(ns + "name", this.organisationName)
				);
			}
		return organisation;
		}
		#endregion
	}
}
