/*
 * Keeps the external documents of a correspondence section and converts them between XML and
 * objects. Parse builds an ExternalDocument from each entry's observation and collects its errors.
 * Validate rebuilds the error list from scratch by validating every document. Render emits nothing
 * for an empty list. Otherwise it builds a table that lists only documents whose related entry
 * shares their id root, plus one entry per document, which each document renders itself, and
 * passes both to BaseRender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;

namespace GP2GP {
	public class Correspondence:Section {
	    private string _extraText;


		public string extraText {
			get { return _extraText; }
			set { _extraText = value; }
		}

		/// <summary>
		/// Parse, AddExternalDocument, Validate and both render paths all use this list; no code
		/// here removes items from it.
		/// </summary>
		private List<ExternalDocument> externalDocs = new List<ExternalDocument>();

		public System.Collections.ObjectModel.ReadOnlyCollection<ExternalDocument> externalDocuments {
			get{
				return new ReadOnlyCollection<ExternalDocument>(externalDocs);
			}
		}

		public ArrayList externalDocumentArray {
			get{
				return new ArrayList(externalDocs);
			}
		}

		internal void AddExternalDocument(ExternalDocument attachment) {
			externalDocs.Add(attachment);
		}

		private void setup() {
			sectionCode = new Code {
				code="52033-8",
				displayName="Correspondence",
				codeSystem="2.16.840.1.113883.6.1",
				codeSystemName="LOINC STATIC"
			};
			templates.Add(new Template { oid = "2.16.840.1.113883.2.18.7.2.18" });
		}

		public Correspondence() { 
			 setup(); 
		}

		public Correspondence(XElement xCorrespondence) {
			setup();
			Parse(xCorrespondence);
		}

		/// <summary>
		/// Appends without clearing, so a second call adds the documents again. Parse errors build
		/// up in _errors until Validate clears them.
		/// </summary>
		public override void Parse(XElement xSection) {
			foreach (var entry in xSection.Elements(ns + "entry")) {
				var observationEl = entry.Element(ns + "observation");
				var xAttachment = new ExternalDocument( observationEl,clinicalDocument);
				externalDocs.Add(xAttachment);
				_errors.AddRange(xAttachment.errors);
			}
		}

		/// <summary>
		/// Clears first so repeated calls do not pile up errors. It runs each document's Validate
		/// before copying that document's errors, so the copied errors come from that validation.
		/// </summary>
		public override void Validate() {
			_errors.Clear();
			foreach (var attachment in externalDocs) {
				attachment.Validate();
				errors.AddRange(attachment.errors);
			}
		}
		public override XElement Render( XNamespace ns) {
			if (externalDocs.Count == 0) {
				return null;
			}
			voRender vo = new voRender();
			vo.text = getText(ns);
			vo.title = "Correspondence";
			vo.entries = getEntries(ns);
			vo.extraText = extraText;
			return BaseRender(vo);
		}

		/// <summary>
		/// A document becomes a row only when it has a related entry id whose root equals its own
		/// id root. If none qualify, the method returns null and the section has no table text,
		/// although getEntries still renders every document. For example, three documents of which
		/// one has matching roots give a one-row table.
		/// </summary>
		private XElement getText(XNamespace ns) {
			XElement table = null;
			var consultationAttach = new List<ExternalDocument>();
			// get list of consultations
			consultationAttach = (from attach in externalDocs
			                      where attach.relatedEntryID != null && attach.id.root == attach.relatedEntryID.root
			                      select attach).ToList();
			if (consultationAttach.Count >0) {
				table = new XElement(ns + "table",
				                     new XElement(ns + "thead",
				                                  new XElement(ns + "tr",
				                                               new XElement(ns + "th", "Date"),
				                                               new XElement(ns + "th", "Direction"),
				                                               new XElement(ns + "th", "Description"),
				                                               new XElement(ns + "th", "Type"),
				                                               new XElement(ns + "th", "Sender"),
				                                               new XElement(ns + "th", "Recipient"),
				                                               new XElement(ns + "th", ""),
				                                               new XElement(ns + "th", "+")
				                                              )
				                                 ),
				                     new XElement(ns + "tbody",
				                                  from attach in consultationAttach
				                                  select (
				                                  new XElement(ns + "tr",
				                                               new XElement(ns + "td", attach.fileDate.ToString("dd/MM/yyyy")),
				                                               new XElement(ns + "td", attach.incoming ? "incoming" : "outgoing"),
				                                               new XElement(ns + "td", attach.description),
				                                               new XElement(ns + "td", attach.correspondenceType.getTextFromCode()),
				                                               new XElement(ns + "td", attach.sender.name),
				                                               new XElement(ns + "td", attach.recipient.name),
				                                               new XElement(ns + "td", attach.nvp.getText()),
				                                               new XElement(ns + "td", attach.getAttachmentText())
				                                              )

				                                  )
				                                 )
				                    );
			}
			return table;
		}

		/// <summary>
		/// Deferred query: each document renders its own entry element when BaseRender enumerates
		/// the sequence.
		/// </summary>
		private IEnumerable getEntries(XNamespace ns) {
			var res = from attach in externalDocs select attach.Render();
			return res;
		}
	}
}
