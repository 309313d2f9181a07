/*
 * Gives user-defined fields their context: master, medical, previous medical, glasses and problem
 * ids, setup and logged-in provider ids, user and security group data, a rights check, the
 * licensee id, and medical data records keyed by string.
 */
using System.Collections.Generic;
using quariria.udf;

namespace quariria.viewinterfaces
{
    public interface IUDFProperty
    {
        int CurrentMasterId();
        int CurrentMedicalId();
        int PreviousMedicalId();
        int CurrentGlassesId();
        int CurrentProblemId();
        int SetupProviderId();
        int? LoggedInProviderId();
        int UserId();
        int SecurityGroupId();
        bool SecurityGroupRestrictFin();
        bool CheckRights(string key, int attrib);
        int? LicenseeId();
        Dictionary<string, DataRecord> CurrentPatientMedicalDataRecords(int medicalId);
    }
}
