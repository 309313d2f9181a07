/*
 * ObservationGroup groups Vital objects under one code, id, status and effective date, and renders
 * them as a CLUSTER organizer inside an entry element. Vitals are added one at a time through
 * AddVital. They are exposed only through read-only or copied views, and they render in the order
 * they were added. Validate runs each vital's own validation and gathers the messages.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GP2GP.Utility;

namespace GP2GP
{
    public class ObservationGroup : Entry
    {
        /// <summary>
        /// The only list of vitals; callers change it solely through AddVital.
        /// </summary>
        private List<Vital> _vitals = new List<Vital>();

        public String status;
        public DateTime date;

        //**** Read Only Collections - DO NOT TOUCH THIS.
        public ReadOnlyCollection<Vital> vitals
        {
            get
            {
                return new ReadOnlyCollection<Vital>(_vitals);
            }
        }
        /// <summary>
        /// Returns a fresh ArrayList copy on each call; changes to the copy do not reach the group.
        /// </summary>
        public System.Collections.ArrayList vitalArray
        {
            get
            {
                return new System.Collections.ArrayList(_vitals);
            }
        }
        public void AddVital(Vital vital)
        {
            _vitals.Add(vital);
        }

        public ObservationGroup(){
            setUp();
        }
        /// <summary>
        /// Defaults shared by both constructors: a random GUID id, an empty code, status
        /// "completed" and the current time.
        /// </summary>
        private void setUp(){
            code = new Code();
            id = new II(Guid.NewGuid().ToString());
            status = "completed";
            date = DateTime.Now;
        }
        /// <summary>
        /// Overwrites id, code and date from the element. status keeps its "completed" default
        /// because it is never parsed. A missing effectiveTime is passed to safeGetDate as null.
        /// </summary>
        public ObservationGroup(XElement xGroup){
            setUp();
            id = new II(xGroup.Element(ns + "id"));
            code = new Code(xGroup.Element(ns + "code"));
            XElement xEffectiveTime = xGroup.Element(ns + "effectiveTime");
            date = xEffectiveTime.safeGetDate();
        }
        public XElement Render(){
            XElement element = new XElement(ns + "entry", 
                 new XElement(ns + "organizer", new XAttribute("classCode", "CLUSTER"), new XAttribute("moodCode", "EVN"),
                    new XElement(ns + "templateId", new XAttribute("root", "2.16.840.1.113883.2.18.7.2.7.2")),
                        getId(this.id),
                        new XElement(ns + "code").safeGetCodeWithOrigText(this.code),
                        new XElement(ns + "statusCode", new XAttribute("code", this.status)),
                            new XElement(ns + "effectiveTime", new XAttribute("value", date.ToString("yyyyMMddHHmm"))),
                                from vital in this.vitals select vital.Render()
                        )
                );
            return element;
        }
        public override void Validate()
        {
            _errors.Clear();
            foreach (Vital vital in _vitals)
            {
                vital.Validate();
                errors.AddRange(vital.errors);
            }
        }
    }
}
