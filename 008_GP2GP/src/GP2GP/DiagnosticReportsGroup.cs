/*
 * Groups diagnostic reports under one CDA battery organizer entry: reports are added one at a
 * time, rendered in insertion order inside the organizer, and validated together so that their
 * errors collect on the group. A new group gets a fresh GUID id, an empty code, status "completed"
 * and the current time. A group built from XML keeps that status but takes its id, code and
 * effective time from the element.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using GP2GP.Utility;
using System.Collections.Generic;
using System.Collections;

namespace GP2GP {

    public class DiagnosticReportsGroup : Entry {

        public String status;
        public DateTime date;

        /// <summary>
        /// Wraps the live list without copying it, so reports added later also show through an
        /// instance already handed out.
        /// </summary>
        public ReadOnlyCollection<DiagnosticReport> diagnosticReports {
            get {
                return new ReadOnlyCollection<DiagnosticReport>(_diagnosticReports);
            }
        }

        /// <summary>
        /// Copies the list into a new ArrayList on each read, so changes to the result do not reach
        /// the group.
        /// </summary>
        public ArrayList diagnosticReportsArray {
            get {
                return new ArrayList(_diagnosticReports);
            }
        }

        public void AddDiagnosticReport(DiagnosticReport dr) {
            _diagnosticReports.Add(dr);
        }

        private List<DiagnosticReport> _diagnosticReports = new List<DiagnosticReport>();

        public DiagnosticReportsGroup() {
            setUp();
        }

        private void setUp() {
            code = new Code();
            id = new II(Guid.NewGuid().ToString());
            status = "completed";
            date = DateTime.Now;
        }

        public DiagnosticReportsGroup(XElement xGroup) {
            // Defaults are set first so that status stays "completed"; id, code and date are then
            // replaced from the element.
            setUp();
            id = new II(xGroup.Element(ns + "id"));
            code = new Code(xGroup.Element(ns + "code"));
            XElement temp = xGroup.Element(ns+"effectiveTime");
            date = temp.safeGetDate();
        }

        /// <summary>
        /// The effective time is written to the minute, so seconds are dropped.
        /// </summary>
        public XElement Render() {
            XElement x = new XElement(ns + "entry",
                // Organizer = battery
                new XElement(ns + "organizer",
                    new XAttribute("classCode", "BATTERY"),
                    new XAttribute("moodCode", "EVN"),
                    new XElement(ns + "templateId", new XAttribute("root", "2.16.840.1.113883.2.18.7.2.6.2")),
                    getId(id),
                    new XElement(ns + "code").safeGetCodeWithOrigText(code),
                    new XElement(ns + "statusCode", new XAttribute("code", status)),
                    new XElement(ns + "effectiveTime", new XAttribute("value", date.ToString("yyyyMMddHHmm"))),
                    from dr in _diagnosticReports
                    select dr.Render())
            );
            return x;
        }

        /// <summary>
        /// Each child report is revalidated before its errors are copied, so the result reflects
        /// the reports' current state.
        /// </summary>
        public override void Validate() {
            _errors.Clear();
            foreach (DiagnosticReport dr in _diagnosticReports) {
                dr.Validate();
                errors.AddRange(dr.errors);
            }
        }

    }
}
