/*
 * Holds the allergy entries of one document section and converts them between XML and objects.
 * Parse walks each entry element, builds an Allergy from its observation element and appends both
 * the allergy and its errors to the shared lists; AddAllergy appends allergies built in code.
 * Render turns the list into two forms: a readable table from getList and coded observation
 * entries from getEntries. Both go to BaseRender. The allergy list is the only state the two paths
 * share, and an empty list renders nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;

namespace GP2GP {

	public class Allergies : Section {		
		private string _extraText;
		public string extraText {
			get { return _extraText; }
			set { _extraText = value; }
		}

		List<Allergy> _allergies = new List<Allergy>();

		/// <summary>
		/// Wraps the live list without copying, so later AddAllergy or Parse calls show through;
		/// allergyArray below instead copies the list on every call.
		/// </summary>
		public ReadOnlyCollection<Allergy> allergies {
			get{
				return new ReadOnlyCollection<Allergy>(_allergies);
			}
		}

		public ArrayList allergyArray {
			get{
				return new ArrayList(_allergies);
			}
		}

		List<Template> _entryTemplates;
		public List<Template> entryTemplates {
			get { return _entryTemplates; }
			set { _entryTemplates = value; }
		}

		public void AddAllergy(Allergy allergy) {
			_allergies.Add(allergy);
		}

		XElement _xAllergies;
		public XElement xAllergies {
			get { return _xAllergies; }
			set { _xAllergies = value; }
		}

		/// <summary>
		/// Both constructors call this first, so the section has its fixed LOINC section code and
		/// one template id before any parsing or rendering.
		/// </summary>
		private void setup() {
			sectionCode = new Code {
				code="48765-2",
				displayName="Allergies",
				codeSystem="2.16.840.1.113883.6.1",
				codeSystemName="LOINC STATIC"
			};
			templates.Add(new Template { oid = "2.16.840.1.113883.2.18.7.2.3" });
		}

		public Allergies() { 
			setup(); 
		}

		/// <summary>
		/// Appends rather than replaces: each call adds one Allergy per entry child and keeps the
		/// ones already held, and each allergy's parse errors are added to the section's error
		/// list.
		/// </summary>
		public override void Parse(XElement xSection) {
			xAllergies = xSection;
			foreach (var entry in xSection.Elements(ns + "entry")) {
				var allergy =  new Allergy( entry.Element(ns + "observation"),clinicalDocument);
				_allergies.Add(allergy);
				_errors.AddRange(allergy.errors);
			}
		}

		public Allergies(XElement xallergies) {
			setup();
			Parse(xallergies);
		}

		/// <summary>
		/// Returning null for an empty list lets the caller leave the section out. With two
		/// allergies, the table gets two body rows and the entries query yields two entry elements.
		/// </summary>
		public override XElement Render( XNamespace ns) {
			if (_allergies.Count ==0) {
				return null;
			}
			voRender vo = new voRender();
			vo.text = getList(ns);
			vo.title = "Allergies";
			vo.entries = getEntries(ns);
			vo.extraText = extraText;
			return BaseRender(vo);
		}

		/// <summary>
		/// There is one row per allergy, in list order. A missing substance, reaction or allergyType
		/// gives an empty cell; getEntries likewise tolerates nulls for them.
		/// </summary>
		private XElement getList(XNamespace ns) {
			var aList = new XElement ( ns + "table",
				new XElement ( ns + "thead",
					new XElement ( ns + "tr",
						new XElement ( ns + "th" , "Allergen"),
						new XElement ( ns + "th" , "Reaction"),
						new XElement ( ns + "th" , "Type"),
						new XElement ( ns + "th" , "Date(s)"),
						new XElement ( ns + "th" , ""),
						new XElement ( ns + "th" , "+")
					)
				),
				new XElement ( ns + "tbody",
					from a in _allergies 
					select (
						new XElement(ns + "tr",
							new XElement(ns + "td" , a.substance == null ? null : a.substance.value.getTextFromValue()),
							new XElement(ns + "td" , a.reaction == null ? null : a.reaction.value.getTextFromValue()),
							new XElement(ns + "td" , a.allergyType.getTextFromCode()),
							new XElement(ns + "td" , a.startDate.dateDisplayFormatter(a.endDate)),
							new XElement(ns + "td" , a.nvp.getText()),
							new XElement(ns + "td" , a.getAttachmentText())
						)
					)
				)
			);
			return aList;
		}

		/// <summary>
		/// Returns a deferred LINQ query, so the entries are built only when BaseRender enumerates
		/// them and reflect the list at that moment. A helper that returns null, such as
		/// getAllergyType when there is no type, just leaves that child out, because LINQ to XML
		/// skips null content.
		/// </summary>
		private IEnumerable getEntries(XNamespace ns) {
			var eList = from a in _allergies select 
				new XElement(ns + "entry",
					new XElement( ns + "observation",
						new XAttribute("classCode", "OBS"),
						new XAttribute("moodCode", "EVN"),
						from t in a.templates select getTemplateElement(t),
						getId(a.id),
						getAllergyType(a),
						getEffectiveTime(a.startDate,a.endDate),
						getSubstance(a.substance),
						getReaction(a.reaction),
							from s in a.commonRendering() select s
					)
				);
			return eList;
		}

		private XElement getAllergyType(Allergy allergy) {
		    XElement res = null;
			if (allergy.allergyType != null) {
				res = allergy.allergyType.Render("code");
			}
			return res;
		}

		/// <summary>
		/// Wraps the substance's code in a participant with typeCode CSM. A null substance yields
		/// null, so no participant element is written.
		/// </summary>
		private XElement getSubstance(Observation subst) {	
			XElement res = null;
			if (subst !=null ) {
				res = new XElement(ns + "participant",
			                                 new XAttribute("typeCode", "CSM"),
			                                 new XElement(ns + "participantRole",
			                                              new XAttribute("classCode", "MANU"),
			                                              new XElement(ns + "playingEntity",
			                                                           new XAttribute("classCode", "MMAT"),
			                                                          subst.code.Render()
			                                                          )
			                                             )
			                    );
			}
			return res;
		}

		/// <summary>
		/// Attaches the reaction code as an entryRelationship with typeCode MFST and inversionInd
		/// true. A null reaction gives no element.
		/// </summary>
		private XElement getReaction(Observation reaction) {
			XElement res = null;
			if (reaction != null) {
				res=  new XElement(ns + "entryRelationship",
			                                 new XAttribute("typeCode", "MFST"),
			                                 new XAttribute("inversionInd", "true"),
			                                 new XElement(ns + "observation",
			                                              new XAttribute("classCode", "OBS"),
			                                              new XAttribute("moodCode", "EVN"),
			                                             reaction.code.Render() 
			                                             )
			                    );
			}
			return res;
		}
	}
}
