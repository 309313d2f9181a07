/*
 * Holds a title, an XML text element, untyped entries and extra text as one plain data object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GP2GP
{
  public class voRender
  {
    public string title { get; set; }
    public XElement text { get; set; }
    public IEnumerable entries { get; set; }
    public string extraText { get; set; }
  }
}
