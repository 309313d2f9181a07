// The facilities of the practice (u_master rows of role 'Facility') are the healthcare
// organisations; the files that name them Facility and Facilities use those classes.
global using Facility = quariria.healthidentifiers.HealthcareOrganisation;
global using Facilities = quariria.healthidentifiers.HealthcareOrganisations;
