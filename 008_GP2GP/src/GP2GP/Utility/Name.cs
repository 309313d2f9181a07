/*
 * Reads a person's name from an HL7 v3 XML element, joining every descendant given element into
 * fname and every family element into lname.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace GP2GP.Utility
{
  public class Name
  {
    public string fname {get; set;}
    public string lname {get; set;}

    public string fullName {
      get {
        // Trim drops the joining space when a part is empty, so fname "Ann" with an empty lname
        // gives "Ann".
        return (fname + " " + lname).Trim();
      }
    }

    public Name() {
      fname = String.Empty;
      lname = String.Empty;
    }

    public Name(XElement x) : this() {
      XNamespace ns = "urn:hl7-org:v3";

      var fnameList = from n in x.Descendants() where (n.Name == (ns + "given")) select n;
      foreach (var i in fnameList) {
        XElement e = i;
        fname = fname + e.Value + " ";
      }
      fname = fname.Trim();

      var lnameList = from n in x.Descendants() where (n.Name == (ns + "family")) select n;
      foreach (var i in lnameList) {
        XElement e = i;
        lname = lname + e.Value + " ";
      }
      lname = lname.Trim();
    }
  }
}
