/*
 * Models one family history record as an Entry that can be read from and written to an observation
 * XML element. The XML constructor reads id, code and effective dates first. It then reads a
 * nested condition act, four coded sub-observations that hold family member, relationship, age at
 * onset and age at death as strings, and a comment observation. Render writes the same structure
 * back, each value in its own coded entryRelationship, so parsing and rendering rely on the same
 * codes. Validate checks only the main code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;

namespace GP2GP {
	public class FamilyHx : Entry {
		private string _FamilyMember;
		private string _relationship;
		private string _ageOnset;
		private string _ageDied;
		private Code _condition;
		private string _comment;

		public string FamilyMember {
			get { return _FamilyMember; }
			set { _FamilyMember = value; }
		}

		public string relationship {
			get { return _relationship; }
			set { _relationship = value; }
		}

		public string ageOnset {
			get { return _ageOnset; }
			set { _ageOnset = value; }
		}

		public string ageDied {
			get { return _ageDied; }
			set { _ageDied = value; }
		}

		public Code condition {
			get { return _condition; }
			set { _condition = value; }
		}

		public string comment {
			get { return _comment; }
			set { _comment = value; }
		}

		/// <summary>
		/// Codes that identify the sub-observations: the constructor switches on them and
		/// getValueProperty writes them with code system 2.16.840.1.113883.6.96, so parse and
		/// render must agree on these values.
		/// </summary>
		private const string AGE_ONSET_CODE = "445518008";
		private const string AGE_DIED_CODE = "420259009";
		private const string CONDITION_CODE = "260905004";
		private const string RELATIONSHIP_CODE = "263498003";
		private const string FAMILY_MEMBER_CODE = "303071001";


		/// <summary>
		/// Gives every instance a non-null code and condition, the family history template and a
		/// fresh GUID id. The XML constructor then overwrites id and code with parsed values, so
		/// the GUID survives only for records built in code.
		/// </summary>
		private void setUp() {
			code = new Code();
			condition = new Code();
			templates.Add(new Template { oid = "2.16.840.1.113883.2.18.7.2.12.1" });
			id = new II(Guid.NewGuid().ToString());
		}
		public FamilyHx() {
			setUp();
		}

		public FamilyHx(XElement xobservation, ClinicalDocument clinDoc) {
			setUp();
			clinicalDocument=clinDoc;
			commonParsing(xobservation);
			getTemplates(xobservation);
			id = new II(xobservation.Element(ns + "id"));
			code = new Code(xobservation.Element(ns + "code"));
			var effective = xobservation.Element(ns + "effectiveTime");
			startDate = getLowDate(effective);
			endDate = getHighDate(effective);
			try {
				// Finds the inner act that getCondition writes, meaning an act whose parent
				// entryRelationship sits in an outer act coded CONDITION_CODE. Single throws on
				// zero or several matches, and a missing code element throws inside the filter;
				// the empty catch then keeps the blank Code from setUp.
				var conditions = from er in xobservation.Descendants(ns + "entryRelationship").Descendants(ns + "act").Descendants(ns + "entryRelationship").Descendants(ns + "act")
								 where er.Parent.Parent.Element(ns + "code").Attribute("code").Value== CONDITION_CODE
								 select er.Element(ns + "code");
				var condition_el = conditions.Single();
				condition = new Code(condition_el);
			} catch {}
			// Elements starts from direct entryRelationship children only, but Descendants then
			// picks up observations at any depth below them. Each one is dispatched on its code,
			// and an unrecognised code is logged to _parsingErrors without stopping the parse.
			var data = from er in xobservation.Elements(ns + "entryRelationship").Descendants(ns + "observation") select er;
			foreach (var entry in data) {
				var code =entry.Element(ns+"code").safeAttributeValue("code");
				switch (code) {
				case AGE_ONSET_CODE:
					ageOnset= entry.Element(ns+"value").Value.ToString();
					break;
				case AGE_DIED_CODE:
					ageDied = entry.Element(ns+"value").Value.ToString();
					break;
				case FAMILY_MEMBER_CODE:
					FamilyMember = entry.Element(ns+"value").Value.ToString();
					break;
				case RELATIONSHIP_CODE:
					relationship = entry.Element(ns+"value").Value.ToString();
					break;
				default:
					_parsingErrors.Add("FamilyHx: Unknown Attribute Code:"+code);
					break;
				}
			}
			try {
				// Reads the comment observation that renderComment writes; if several match, the
				// last one's value is kept.
				var comments = from ob in xobservation.Descendants(ns + "entryRelationship").Descendants(ns + "observation")
							   where ob.safeElementAttributeValue(ns + "code", "code") == "288790002"
							   select ob;
				foreach (var com in comments) {
					comment = com.Element(ns + "value").Value;
				}
			} catch { }
		}

		/// <summary>
		/// Builds the observation in a fixed child order. renderComment and getCondition may return
		/// null, which LINQ to XML omits, while each of the four getValueProperty calls always adds
		/// an element.
		/// </summary>
		public XElement Render() {
			XElement res = new XElement(ns + "entry",
			                            new XElement(ns + "observation",
			                                         new XAttribute("classCode", "COND"),
			                                         new XAttribute("moodCode", "EVN"),
			                                         from t in templates select getTemplateElement(t),
			                                         getId(id),
			                                         code.Render(),
			                                         getEffectiveTime(startDate,endDate),
			                                         renderComment(),
			                                         getValueProperty(FAMILY_MEMBER_CODE,FamilyMember),
			                                         getValueProperty(RELATIONSHIP_CODE,relationship),
			                                         getValueProperty(AGE_ONSET_CODE,ageOnset),
			                                         getValueProperty(AGE_DIED_CODE,ageDied),
			                                         getCondition(),
			                                         from s in commonRendering() select s));
			return res;
		}

		/// <summary>
		/// Always returns an element; when ivalue is null, the value element carries only its type
		/// attribute. The constructor reads the value back through the element's text.
		/// </summary>
		private XElement getValueProperty(string icode,string ivalue ) {
			Observation obs = new Observation();
			obs.code = new Code{code=icode,codeSystem="2.16.840.1.113883.6.96"};
			obs.value = new GP2GP.Utility.Value{value=ivalue,code=icode};
			 return new XElement(ns + "entryRelationship",
				new XAttribute("typeCode", "COMP"),
				new XElement(ns + "observation",
					new XAttribute("classCode", "COND"),
					new XAttribute("moodCode", "EVN"),
					new XElement(ns + "code",
						new XAttribute("code", icode),
						new XAttribute("codeSystem", "2.16.840.1.113883.6.96")
					),
					new XElement(ns + "value",
						new XAttribute(xsi + "type", "ST"),
						ivalue
		              )
	           )
	               );
		}

		/// <summary>
		/// setUp always sets condition, so this is skipped only if a caller assigns null. The
		/// act-inside-act shape is what the constructor's condition query matches.
		/// </summary>
		private XElement getCondition() {
			XElement res = null;
			if (condition!= null) {
				res = new XElement(ns + "entryRelationship",
				new XAttribute("typeCode", "COMP"),
				new XElement(ns + "act",
				             new XAttribute("classCode", "ACT"),
				             new XAttribute("moodCode", "EVN"),
				             new XElement(ns + "code",
				                          new XAttribute("code", CONDITION_CODE),
				                          new XAttribute("codeSystem", "2.16.840.1.113883.6.96"),
				                          new XAttribute("displayName", "condition")
				                         ),
				             new XElement(ns + "entryRelationship",
				                          new XAttribute("typeCode", "COMP"),
				                          new XElement(ns + "act",
				                                       new XAttribute("classCode", "ACT"),
				                                       new XAttribute("moodCode", "EVN"),
				                                       condition.Render()
				                                      )
				                         )
				            )
			);
			}
			return res;
		}

		/// <summary>
		/// A null or empty comment produces no element. The code 288790002 here is the same one the
		/// constructor filters on.
		/// </summary>
		private XElement renderComment() {
			XElement res = null;
			if (!String.IsNullOrEmpty(comment)){
				res= new XElement(ns + "entryRelationship",
					new XAttribute("typeCode", "REFR"),
					new XElement(ns + "observation",
						new XAttribute("classCode", "OBS"),
						new XAttribute("moodCode", "EVN"),
						new XElement(ns + "code",
						             new XAttribute("code", "288790002"),
						             new XAttribute("codeSystem", "2.16.840.1.113883.6.96"),
						             new XAttribute("displayName", "comments")
						            ),
						new XElement(ns + "value",
						             new XAttribute(xsi + "type", "ST"),
						             comment
						            )
					)
				);
			}
			return res;
		}

		/// <summary>
		/// Returns null for a missing performer so the result can go straight into an XElement.
		/// Otherwise it wraps the FamilyMemberRender output in an act with a fixed code in the
		/// 2.16.840.1.113883.6.1 system.
		/// </summary>
		private XElement getFamilyMember(Performer fm) {
			if (fm == null) {
				return null;
			}
			return new XElement(ns + "entryRelationship",
			                    new XAttribute("typeCode", "COMP"),
			                    new XElement(ns + "act",
			                                 new XAttribute("classCode", "ACT"),
			                                 new XAttribute("moodCode", "DEF"),
			                                 (new Code() { code = "10157-6", codeSystem = "2.16.840.1.113883.6.1", displayName = "FamilyMember" }).Render(),
			                                 FamilyMemberRender(fm)
			                                )
			                   );
		}

		/// <summary>
		/// Dereferences the performer and its id without checks, so both must be non-null;
		/// getFamilyMember guards only the performer itself.
		/// </summary>
		internal XElement FamilyMemberRender(Performer fm) {
			XElement res = new XElement(ns + "performer",
			                            new XAttribute("typeCode", "PRF"),
			                            new XElement(ns + "assignedEntity",
			                                         fm.id.Render(),
			                                         new XElement(ns + "assignedPerson",
			                                                      new XElement(ns + "name", fm.name))));
			return res;
		}

		/// <summary>
		/// Resets the errors and checks only the main code; values, dates and condition are not
		/// validated here.
		/// </summary>
		public override void Validate() {
			_errors.Clear();
			_errors.AddRange(code.validate("FamilyHx"));
		}
	}
}
