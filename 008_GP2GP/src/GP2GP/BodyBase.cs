/*
 * Adds template and effective-time handling for document body parts on top of Common. Templates
 * are read from templateId children into the shared templates list and written back as one element
 * per template. The date readers pull low and high bounds out of an HL7 effectiveTime element. The
 * two builders go the other way, turning low and high strings into either a single-value or an
 * interval (IVL_TS) effectiveTime. Missing input gives empty strings or DateTime.MinValue, and the
 * builders treat that minimum date's yyyyMMdd form as empty, so a default date never reaches the
 * XML.
 */
using System;
using GP2GP.Utility;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GP2GP
{
    public abstract class BodyBase : Common
    {
        protected void getTemplates(XElement xTemplates)
        {
            // Clears first so a repeated parse replaces the list rather than appending; a
            // templateId with no root attribute throws a NullReferenceException here.
            templates.Clear();
            foreach (XElement xTemplate in xTemplates.Elements(ns + "templateId"))
            {
                templates.Add(new Template() { oid = xTemplate.Attribute("root").Value });
            }
        }

        public ArrayList templatesList {
            get {
                // Returns a fresh ArrayList copy on each call, so adding or removing items on it
                // does not change templates, though the Template objects themselves are shared.
                return new ArrayList(templates);
            }
        }

        public BodyBase()
        {
            templates = new List<Template>();
        }

        public XElement getTemplateElement(Template template)
        {
            XElement rtn = new XElement(ns + "templateId",
                new XAttribute("root", template.oid));
            return rtn;
        }

        protected string getLowDate(XElement effectiveTime)
        {
            if (effectiveTime == null) return "";

            // The interval form is preferred; with no low value the element is read as a single
            // point in time through its own value attribute, matching what getEffectiveTime writes
            // when only one date is given.
            string lowDate = effectiveTime.safeElementAttributeValue(ns + "low", "value");
            if (!string.IsNullOrEmpty(lowDate)) return lowDate;

            return effectiveTime.safeAttributeValue("value");
        }

        protected DateTime getLowDateAsDate(XElement effectiveTime)
        {
            if (effectiveTime == null) return DateTime.MinValue;

            DateTime rtn = effectiveTime.safeGetHighLowDate("low");
            if (rtn != DateTime.MinValue) return rtn;

            return effectiveTime.safeGetDate();
        }

        protected string getHighDate(XElement effectiveTime)
        {
            if (effectiveTime == null) return "";

            // There is no fallback to the element's own value attribute, so a single-value
            // effectiveTime reads back as a low date with an empty high date.
            return effectiveTime.safeElementAttributeValue(ns + "high", "value");
        }

        protected DateTime getHighDateAsDate(XElement effectiveTime)
        {
            if (effectiveTime == null) return DateTime.MinValue;

            return effectiveTime.safeGetHighLowDate("high");
        }

        protected XElement getEffectiveTime(string lowDate, string highDate)
        {
            // MinValue formats as 00010101; either bound equal to that is treated as absent.
            string emptyDate = DateTime.MinValue.ToString("yyyyMMdd");
            if (lowDate == emptyDate) lowDate = "";
            if (highDate == emptyDate) highDate = "";
            XElement rtn;
            // Four cases: neither bound gives null, so the element drops out of its parent;
            // exactly one bound gives a plain value attribute; both give an IVL_TS interval with
            // low and high children.
            if (string.IsNullOrEmpty(lowDate) && string.IsNullOrEmpty(highDate)) return null;
            if (!string.IsNullOrEmpty(lowDate) && string.IsNullOrEmpty(highDate))
            {
                rtn = new XElement(ns + "effectiveTime",
                    new XAttribute("value", lowDate));
                return rtn;
            }
            if (string.IsNullOrEmpty(lowDate) && !string.IsNullOrEmpty(highDate))
            {
                rtn = new XElement(ns + "effectiveTime",
                    new XAttribute("value", highDate));

                return rtn;
            }
            rtn = new XElement(ns + "effectiveTime",
                new XAttribute(xsi + "type", "IVL_TS"),
                new XElement(ns + "low",
                    new XAttribute("value", lowDate)),
                new XElement(ns + "high",
                    new XAttribute("value", highDate)));
            return rtn;
        }

        protected XElement getEffectiveDrugTime(string lowDate, string highDate)
        {
            string emptyDate = DateTime.MinValue.ToString("yyyyMMdd");
            if (lowDate == emptyDate) lowDate = string.Empty;
            if (highDate == emptyDate) highDate = string.Empty;
            XElement rtn = null;
            // Unlike getEffectiveTime, every non-null result here is typed IVL_TS and keeps a lone
            // bound in its own low or high child, so a high-only input still reads back as a high
            // date; with neither bound the result stays null.
            if (!string.IsNullOrEmpty(lowDate) && !string.IsNullOrEmpty(highDate))
            {
                rtn = new XElement(ns + "effectiveTime",
                    new XAttribute(xsi + "type", "IVL_TS"),
                    new XElement(ns + "low",
                        new XAttribute("value", lowDate)),
                    new XElement(ns + "high",
                        new XAttribute("value", highDate)));
                return rtn;
            }
            if (!string.IsNullOrEmpty(lowDate))
            {
                rtn = new XElement(ns + "effectiveTime",
                    new XAttribute(xsi + "type", "IVL_TS"),
                    new XElement(ns + "low",
                        new XAttribute("value", lowDate)));
                return rtn;
            }
            if (!string.IsNullOrEmpty(highDate))
            {
                rtn = new XElement(ns + "effectiveTime",
                    new XAttribute(xsi + "type", "IVL_TS"),
                    new XElement(ns + "high",
                        new XAttribute("value", highDate)));
                return rtn;
            }
            return rtn;
        }

    }
}
