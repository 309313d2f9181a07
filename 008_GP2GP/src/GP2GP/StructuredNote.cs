/*
 * Holds a note as ordered items of style code, label and text. Items are parsed from list items or
 * built with addNoteSection, then flattened by getText or written back as styled content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
namespace GP2GP
{
	public class StructuredNote : Base
	{

		private List<Utility.NvpItem> _contents = new List<Utility.NvpItem>();
		public List<Utility.NvpItem> contents
		{
			get { return this._contents; }
		}

		public StructuredNote() { }
		public StructuredNote(XElement xNote)
		{

			foreach (var xItem in xNote.Elements(ns + "item"))
			{
				// The label comes from the content child, and the item's text after the label's
				// length is the item text: "BP 120/80" with label "BP" gives "120/80".
				var code = xItem.Element(ns + "content").Attribute("styleCode").Value;
				var displayName = xItem.Element(ns + "content").Value.Trim();
				var text = xItem.Value.Substring(displayName.Length).Trim();
                _contents.Add(new Utility.NvpItem() { code = code, displayName = displayName, text = text });
			}
		}

		public string getText()
		{
			string txt = string.Empty;
			foreach (var s in this._contents)
			{
				// For that item this appends "BP:120/80;".
				txt += s.displayName + ":" + s.text + ";";
			}

			return txt;
		}
		public int Count { get { return _contents.Count; } }
		public void addNoteSection(string key, string text)
		{
			string formatters = "Bold;Italics;Underline;Bold Italics;Bold Underline;Bold Italics Underline;Italics Underline;";
			string code = "Bold";
			string dn = key;
			string txt = text;
			// A key found in the style list becomes the style code, the text becomes the label,
			// and the item has no text; otherwise the style stays Bold.
			if (formatters.IndexOf(key) >= 0)
			{
				code = key;
				dn = text;
				txt = string.Empty;
			}


			_contents.Add(new Utility.NvpItem() { code = code, displayName = dn, text = txt });
		}

		public XElement Render(string Id)
		{
			// Each item is written as its styled label and a space, followed by its text.
			XElement block = new XElement(ns + "content", new XAttribute("ID", Id),
				 from e in _contents
				 select new object[] { new XElement(ns + "content", new XAttribute("styleCode", e.code), e.displayName + " "), e.text });

			return block;
		}

	}
}
