/*
 * Models an immunisation entry that can be read from, and written back to, a
 * substanceAdministration element. The parsing constructor first calls setUp for defaults. It then
 * reads the id, product code, dates, route, site and repeat number from fixed child elements, and
 * searches nested entryRelationship acts for status, indication, batch and diluent by their code
 * values. Render rebuilds the same shape: getBatch, getDiluent, getStatus and getIndication
 * produce the nested acts that the constructor searches for, so parsed data can be written out
 * again. Validate checks only the product code, and a second class holds three plain strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;

namespace GP2GP
{
    public class Immunisation:Entry
    {
        #region Fields
        private int _sequence;
        /// <summary>
        /// Batch text and its expiry. A null batch suppresses the whole batch act on render, even
        /// when an expiry is set.
        /// </summary>
        private string _batch;
        private string _batchExpiryDate;
        /// <summary>
        /// Diluent text and its expiry, with the same rule: a null diluent drops the diluent act
        /// whatever its expiry holds.
        /// </summary>
        private string _diluent;
        private string _diluentExpiryDate;
        /// <summary>
        /// Status, site, route and indication start as empty Code objects from setUp. Render tests
        /// status and indication only for null, so an empty Code still produces its relationship
        /// element.
        /// </summary>
        private GP2GP.Utility.Code _status;
        private GP2GP.Utility.Code _site;
        private GP2GP.Utility.Code _route;
        private GP2GP.Utility.Code _indication;
        #endregion

        #region Properties
        public int sequence
        {
            get { return _sequence; }
            set { _sequence = value; }
        }

        public string batch
        {
            get { return _batch; }
            set { _batch = value; }
        }

        public string batchExpiryDate
        {
            get { return _batchExpiryDate; }
            set { _batchExpiryDate = value; }
        }

        public string diluent
        {
            get { return _diluent; }
            set { _diluent = value; }
        }

        public string diluentExpiryDate
        {
            get { return _diluentExpiryDate; }
            set { _diluentExpiryDate = value; }
        }

        public GP2GP.Utility.Code status
        {
            get { return _status; }
            set { _status = value; }
        }

        public GP2GP.Utility.Code site
        {
            get { return _site; }
            set { _site = value; }
        }

        public GP2GP.Utility.Code route
        {
            get { return _route; }
            set { _route = value; }
        }

        public GP2GP.Utility.Code indication
        {
            get { return _indication; }
            set { _indication = value; }
        }
        #endregion

        #region local functions
        /// <summary>
        /// Gives every Code property a non-null empty instance, so Render can call route.Render,
        /// site.Render and code.Render without null checks. It also adds this entry's template and
        /// assigns a fresh GUID id, which the parsing constructor later replaces with the id read
        /// from the element.
        /// </summary>
        private void setUp()
        {
            code = new Utility.Code();
            status = new Utility.Code();
            route = new Utility.Code();
            site = new Utility.Code();
            indication = new Utility.Code();

            templates.Add(new Utility.Template { oid = "2.16.840.1.113883.2.18.7.2.5.1" });
            id = new Utility.II(Guid.NewGuid().ToString());
        }
        #endregion

        #region Construction
        /// <summary>
        /// Holds only the setUp defaults; the other properties stay null or 0 until assigned.
        /// </summary>
        public Immunisation()
        {
            setUp();
        }
        public Immunisation(XElement xImm, ClinicalDocument clinDoc)
        {
            // setUp runs first so that its defaults remain for every optional part that the
            // parsing below does not find.
            setUp();
            clinicalDocument = clinDoc;
            commonParsing(xImm);
            getTemplates(xImm);
            // Replaces the GUID id from setUp with the id given in the element.
            id = new Utility.II(xImm.Element(ns + "id"));
            // The product code is read through a fixed four-level path with no try block. If any
            // level is missing, Element returns null and the next call throws out of the
            // constructor.
            code = new Utility.Code(xImm
                .Element(ns + "consumable")
                .Element(ns + "manufacturedProduct")
                .Element(ns + "manufacturedMaterial")
                .Element(ns + "code"));
            XElement effTime = xImm.Element(ns + "effectiveTime");
            startDate = getLowDate(effTime);
            endDate = getHighDate(effTime);
            route = new Utility.Code(xImm.Element(ns + "routeCode"));
            site = new Utility.Code(xImm.Element(ns + "approachSiteCode"));
            // A missing repeatNumber, a missing value attribute or a non-integer value all throw
            // and fall back to 1; for value="3", sequence becomes 3.
            try { sequence = Int32.Parse(xImm.Element(ns + "repeatNumber").Attribute("value").Value.ToString()); }
            catch { sequence = 1; }

            #region status
            try
            {
                // Walks entryRelationship/act/entryRelationship/act, the shape getStatus writes,
                // and keeps inner acts whose grandparent (the outer act) carries code STATUS.
                // Single throws on zero or several matches, and the empty catch then leaves status
                // as the blank Code from setUp.
                XElement status1 = xImm
                    .Descendants(ns + "entryRelationship")
                    .Descendants(ns + "act")
                    .Descendants(ns + "entryRelationship")
                    .Descendants(ns + "act")
                    .Where(stat => stat.Parent.Parent.safeElementAttributeValue(ns + "code", "code") == "STATUS")
                    .Select(stat => stat.Element(ns + "code")).Single();
                status = new Utility.Code(status1);
            }
            catch { }
            #endregion

            #region indication
            try
            {
                // Same search as for status but keyed on IND, matching what getIndication writes.
                // No match, or several matches, leave the blank indication from setUp.
                XElement indication1 = xImm.Descendants(ns + "entryRelationship")
                    .Descendants(ns + "act")
                    .Descendants(ns + "entryRelationship")
                    .Descendants(ns + "act")
                    .Where(ind => ind.Parent.Parent.safeElementAttributeValue(ns + "code", "code") == "IND")
                    .Select(ind => ind.Element(ns + "code")).Single();
                indication = new Utility.Code(indication1);
            }
            catch { }
            #endregion

            #region Batch
            try
            {
                // Unlike status and indication, batch is matched on the act's own code, BTCH, at
                // any depth under an entryRelationship. Any exception, including none or several
                // matches, is swallowed.
                XElement batch1 = xImm.Descendants(ns + "entryRelationship")
                    .Descendants(ns + "act").Where(batch => (batch.Element(ns + "code").Attribute("code").safeValue() == "BTCH")).Single();
                this.batch = batch1.Element(ns + "text").Value.ToString();
                // batch is assigned before this line, so an act with text but no
                // effectiveTime/@value keeps its batch and leaves the expiry null.
                this.batchExpiryDate = batch1.Element(ns + "effectiveTime").Attribute("value").Value.ToString();
            }
            catch { }
            #endregion

            #region Diluent
            try
            {
                // Mirrors the batch search with code DILT; the same partial-assignment rule
                // applies to diluent and its expiry.
                XElement diluent1 = xImm.Descendants(ns + "entryRelationship")
                    .Descendants(ns + "act").Where(diluent => (diluent.Element(ns + "code").Attribute("code").safeValue() == "DILT")).Single();
                this.diluent = diluent1.Element(ns + "text").Value.ToString();
                this.diluentExpiryDate = diluent1.Element(ns + "effectiveTime").Attribute("value").Value.ToString();
            }
            catch { }
            #endregion

        }
        #endregion

        #region methods
        /// <summary>
        /// Builds entry/substanceAdministration in a fixed child order. The helpers below return
        /// null when their field is null, and LINQ to XML ignores null content, so an absent batch,
        /// diluent, status or indication simply leaves no element.
        /// </summary>
        public XElement Render()
        {
            XElement entry = new XElement(ns + "entry",
                new XElement(ns + "substanceAdministration",
                new XAttribute("classCode", "SBADM"),
                new XAttribute("moodCode", "EVN"),
                templates.Select(t => getTemplateElement(t)),
                getId(id),                
                getEffectiveTime(startDate, endDate),
                new XElement(ns + "repeatNumber", new XAttribute("value", sequence.ToString())),
                route.Render("routeCode"),
                site.Render("approachSiteCode"),
                new XElement(ns + "consumable",
                    new XElement(ns + "manufacturedProduct",
                        new XElement(ns + "manufacturedMaterial",
                            code.Render(string.Empty)))),
                getBatch(),
                getDiluent(),
                getStatus(),
                getIndication(),
                commonRendering().Select(s => s)
                    ));
            return entry;
        }

        #region
        /// <summary>
        /// Wraps the status code two acts deep: an outer act coded STATUS holds a COMP relationship
        /// to an inner act containing status.Render(). The parsing constructor relies on exactly
        /// this nesting to find it again.
        /// </summary>
        private XElement getStatus()
        {
            XElement statusRelationship = null;
            if (status!=null)
            {
                statusRelationship = new XElement(ns + "entryRelationship", new XAttribute("typeCode", "COMP"), 
                    new XElement(ns + "act",new XAttribute("classCode", "ACT"),new XAttribute("moodCode", "EVN"),
                        new XElement(ns + "code", new XAttribute("code", "STATUS"),
                            new XAttribute("codeSystem", "2.16.840.1.113883.2.18.25"),
                            new XAttribute("displayName", "status")),
                        new XElement(ns + "entryRelationship",new XAttribute("typeCode","COMP"),
                            new XElement(ns + "act",new XAttribute("classCode","ACT"),
                                new XAttribute("moodCode","EVN"),
                                status.Render()))));
            }
            return statusRelationship;
        }

        /// <summary>
        ///  Immunisations and drug administration only (both for evidence + training).
        /// </summary>
        private XElement getIndication()
        {
            XElement indicationRelationship = null;
            if (indication != null)
            {
                // Same two-level layout as getStatus, with code IND, so the constructor's IND
                // search can recover it.
                indicationRelationship = new XElement(ns + "entryRelationship", new XAttribute("typeCode", "COMP"),
                    new XElement(ns + "act", new XAttribute("classCode", "ACT"), 
                        new XAttribute("moodCode", "EVN"),
                        new XElement(ns + "code", 
                            new XAttribute("code", "IND"),
                            new XAttribute("codeSystem", "2.16.840.1.113883.2.18.25"),
                            new XAttribute("displayName", "indication")),
                        new XElement(ns + "entryRelationship", new XAttribute("typeCode", "COMP"),
                            new XElement(ns + "act",
                                new XAttribute("classCode", "ACT"),
                                new XAttribute("moodCode", "EVN"),
                                indication.Render()))));
            }
            return indicationRelationship;
        }


        /// <summary>
        /// Batch number and expiry date – immunisations only (obviously)
        /// </summary>
        private XElement getBatch()
        {
            XElement batchRelationship = null;
            if (batch != null)
            {
                // Only batch is tested. A batch with a null expiry is still emitted, passing the
                // expiry as the end of getEffectiveTime with an empty start.
                batchRelationship = new XElement(ns + "entryRelationship", new XAttribute("typeCode", "COMP"),
                        new XElement(ns + "act", 
                            new XAttribute("classCode","ACT"),
                            new XAttribute("moodCode","EVN"),
                            new XElement(ns + "code", new XAttribute("code", "BTCH"),
                                                new XAttribute("codeSystem", "2.16.840.1.113883.2.18.25"),
                                                new XAttribute("displayName", "batch")),
                            new XElement(ns + "text", batch),
                            getEffectiveTime(string.Empty, batchExpiryDate)));
            }
            return batchRelationship;
        }

        /// <summary>
        /// Diluent for immunisation and drugs only.
        /// </summary>
        private XElement getDiluent()
        {
            XElement diluentRelationship = null;
            if (diluent != null)
            {
                // Same layout as getBatch, with code DILT and the diluent expiry as the end time.
                diluentRelationship = new XElement(ns + "entryRelationship", new XAttribute("typeCode", "COMP"),
                    new XElement(ns + "act",
                        new XAttribute("classCode", "ACT"),
                        new XAttribute("moodCode", "EVN"),
                        new XElement(ns + "code", new XAttribute("code", "DILT"),
                                                new XAttribute("codeSystem", "2.16.840.1.113883.2.18.25"),
                                                new XAttribute("displayName", "diluent")),
                        new XElement(ns + "text", diluent),
                        getEffectiveTime(string.Empty, diluentExpiryDate)));
            }
            return diluentRelationship;
        }
        #endregion overrides
        public override void Validate()
        {
            // Clearing first means repeated calls do not pile up old messages. Only the product
            // code is validated, under the label immunisation, so batch, status and the other
            // fields are not checked here.
            _errors.Clear();
            _errors.AddRange(code.validate("immunisation"));
        }
        #endregion
    }

    /// <summary>
    /// Holds three free-text strings with no parsing, rendering or validation of its own.
    /// </summary>
    public class FunctionalStatusItem
    {
        private string _condition;
        private string _effectiveDates;
        private string _conditionStatus;

        public string condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        public string effectiveDates
        {
            get { return _effectiveDates; }
            set { _effectiveDates = value; }
        }

        public string conditionStatus
        {
            get { return _conditionStatus; }
            set { _conditionStatus = value; }
        }
    }
}
