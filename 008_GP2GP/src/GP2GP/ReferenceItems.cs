/*
 * A registry that maps each document section to a domain key, a section template id, a section
 * code and a processor Type, alongside a list of Extra items. The constructor fills domains with
 * 21 fixed entries. Callers then resolve a domain by key or by section code, and an extra by its
 * code. Each lookup is a linear scan that returns the first match, or null when nothing matches.
 */
using System;

using System.Collections.Generic;
using GP2GP;


namespace GP2GP
{
    public class ReferenceItems
    {
        /// <summary>
        /// Starts empty, and nothing in this class adds to it, so getExtraByCode finds only what
        /// callers put in.
        /// </summary>
        public List<Extra> extras = new List<Extra>();
        /// <summary>
        /// Public and mutable; entries added later are scanned after the built-in ones, so they
        /// cannot shadow an existing key or code.
        /// </summary>
        public List<Domain> domains = new List<Domain>();


        public ReferenceItems()
        {
            // Each key and section code registered here is distinct, so the lookups below cannot
            // return a different domain depending on order.
            domains.Add(new Domain { domain = "encounter", Tprocessor = typeof(Encounters), sectionTemplateId = Constants.SECTION_ENCOUNTER, code = Constants.SEC_CODE_ENCOUNTER });
            domains.Add(new Domain { domain = "regmed", Tprocessor = typeof(Drugs), sectionTemplateId = Constants.SECTION_REGMED, code = Constants.SEC_CODE_REGMED });
            domains.Add(new Domain { domain = "allergy", Tprocessor = typeof(Allergies), sectionTemplateId = Constants.SECTION_ALLERGY, code = Constants.SEC_CODE_ALLERGY });
            domains.Add(new Domain { domain = "problem", Tprocessor = typeof(Problems), sectionTemplateId = Constants.SECTION_PROBLEM, code = Constants.SEC_CODE_PROBLEM });
            domains.Add(new Domain { domain = "vital", Tprocessor = typeof(Vitals), sectionTemplateId = Constants.SECTION_VITALS, code = Constants.SEC_CODE_VITAL });
            domains.Add(new Domain { domain = "payers", Tprocessor = typeof(Payers), sectionTemplateId = Constants.SECTION_PAYER, code = Constants.SEC_CODE_PAYER });
            domains.Add(new Domain { domain = "warnings", Tprocessor = typeof(Warnings), sectionTemplateId = Constants.SECTION_WARNINGS, code = Constants.SEC_CODE_WARNING });
            domains.Add(new Domain { domain = "familyhistory", Tprocessor = typeof(FamilyHxs), sectionTemplateId = Constants.SECTION_FAMILYHX, code = Constants.SEC_CODE_FAMILYHX });
            domains.Add(new Domain { domain = "socialhx", Tprocessor = typeof(SocialHxs), sectionTemplateId = Constants.SECTION_SOCIALHX, code = Constants.SEC_CODE_SOCIALHX });
            domains.Add(new Domain { domain = "medicationhx", Tprocessor = typeof(MedicationHx), sectionTemplateId = Constants.SECTION_MEDHX, code = Constants.SEC_CODE_MEDHX });
            domains.Add(new Domain { domain = "procedure", Tprocessor = typeof(Procedures), sectionTemplateId = Constants.SECTION_PROCEDURE, code = Constants.SEC_CODE_PROCEDURE });
            domains.Add(new Domain { domain = "careplans", Tprocessor = typeof(CarePlan), sectionTemplateId = Constants.SECTION_CAREPLAN, code = Constants.SEC_CODE_CAREPLAN });
            domains.Add(new Domain { domain = "maternity", Tprocessor = typeof(Maternity), sectionTemplateId = Constants.SECTION_MATERNITY, code = Constants.SEC_CODE_MATERNITY });
            domains.Add(new Domain { domain = "extrademographics", Tprocessor = typeof(ExtraDemographics), sectionTemplateId = Constants.SECTION_EXTRADEMOGRAPHICS, code = Constants.SEC_CODE_EXTRADEMOGRAPHICS });
            // The key medicationequipment maps to the equipment history section and code.
            domains.Add(new Domain { domain = "medicationequipment", Tprocessor = typeof(MedicalEquipment), sectionTemplateId = Constants.SECTION_EQUIPHX, code = Constants.SEC_CODE_EQUIPHX });
            domains.Add(new Domain { domain = "functionalstatus", Tprocessor = typeof(FunctionalStatus), sectionTemplateId = Constants.SECTION_FUNCTIONALSTATUS, code = Constants.SEC_CODE_FUNCTIONALSTATUS });
            domains.Add(new Domain { domain = "correspondence", Tprocessor = typeof(Correspondence), sectionTemplateId = Constants.SECTION_CORRESPONDENCE, code = Constants.SEC_CODE_CORRESPONDENCE });
            domains.Add(new Domain { domain = "diagnosticreports", Tprocessor = typeof(DiagnosticReports), sectionTemplateId = Constants.SECTION_DIAGNOSTIC, code = Constants.SEC_CODE_DIAGNOSTIC });
            domains.Add(new Domain { domain = "immunisations", Tprocessor = typeof(Immunisations), sectionTemplateId = Constants.SECTION_IMMUNISATION, code = Constants.SEC_CODE_IMMUNISATION });
            domains.Add(new Domain { domain = "advancedirectives", Tprocessor = typeof(AdvanceDirectives), sectionTemplateId = Constants.SECTION_ADVANCEDIRECTIVE, code = Constants.SEC_CODE_ADVANCEDIRECTIVE });
            domains.Add(new Domain { domain = "annotationcomments", Tprocessor = typeof(General), sectionTemplateId = Constants.SECTION_COMMENT, code = Constants.SEC_CODE_COMMENT });
        }


        /// <summary>
        /// Compares each Extra's code.code exactly and case-sensitively, unlike the two domain
        /// lookups.
        /// </summary>
        public Extra getExtraByCode(string code)
        {
            foreach (Extra e in extras)
            {
                if (e.code.code == code) return e;
            }
            return null;
        }
        /// <summary>
        /// Case-insensitive through ToLower on both sides: "Regmed" and "REGMED" both return the
        /// Drugs domain. A null domainKey throws NullReferenceException at the first comparison.
        /// </summary>
        public Domain getDomainByKey(string domainKey)
        {
            foreach (Domain d in domains)
            {
                if (d.domain.ToLower() == domainKey.ToLower()) return d;
            }
            return null;
        }
        /// <summary>
        /// Same scan on section codes: getDomainByCode("48765-2") returns the allergy domain, and
        /// lower-casing leaves these digit-and-hyphen codes unchanged.
        /// </summary>
        public Domain getDomainByCode(string code)
        {
            foreach (Domain d in domains)
            {
                if (d.code.ToLower() == code.ToLower()) return d;
            }
            return null;
        }



    }
}
