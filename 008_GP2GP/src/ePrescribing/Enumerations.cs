/*
 * Enumerations for ePrescribing: prescription and item statuses, message formats, whether a record
 * came from a prescriber or a dispenser, create versus update, and prescriber professions.
 * EndorsementSource is internal, so only this assembly can use it.
 */
namespace ePrescribing
{
    public enum StatusType { Valid, Unsigned, Returned, ToBeReconciled, Referred };
    internal enum EndorsementSource { PrescriptionItem, DispenseItem };
    public enum ItemStatus { Active, Cancelled, DispensingComplete, Inactive, RepeatsRemaining, Pending }
    public enum MessageType { HIE, NZEPS }
    public enum SourceType { prescriber, dispenser }
    public enum FunctionType { Create, Update }

    public enum PrescribingProviderType { Chiropractor, Dentist, Dietitian, Doctor, Laboratory_Scientist, Midwife, Nurse, Occupational_Therapist, Optometrist, Osteopath, Pharmacist, Physiotherapist, Podiatrist, Psychologist, Radiation_Technologist, Temp_Dentist, Temp_Doctor, Vet }

}
