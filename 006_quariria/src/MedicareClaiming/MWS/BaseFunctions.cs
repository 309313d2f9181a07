/*
 * Builds the request objects sent to MWS from raw field values, and formats dates, times, amounts
 * and sex codes into the strings those objects carry. Most builders turn blank strings into null
 * so optional members can be left unset. The small builders (GetIdentity, GetMedicare,
 * GetHealthFund, GetKnownAs, GetResidentialAddress) produce the parts that GetClaimPatient,
 * GetDVAClaimPatient and GetClaimant wrap. The class keeps no state, so its methods can be called
 * in any order. The patient, claimant, identity and address builders are virtual so a subclass can
 * change how they are assembled. InPatientMedicalClaim inherits it to build its patient, and
 * IMCClaim calls the static GenerateCorrelationId.
 */
using quariria.helpers;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;

namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Abstract so that it is used through a subclass, either a model that inherits the builders or
    /// the nested Default.
    /// </summary>
    public abstract class BaseFunctions
    {
        protected BaseFunctions()
        {
        }

        /// <summary>
        /// Wraps already-built parts without checking them; any part left null stays null on the
        /// patient.
        /// </summary>
        public virtual ClaimPatient GetClaimPatient(Identity identity, Medicare medicare = null, HealthFund healthFund = null, AlsoKnownAs knownAs = null)
        {
            var _patient = new ClaimPatient()
            {
                PatientIdentity = identity,
                PatientMedicare = medicare,
                PatientHealthFund = healthFund,
                PatientAlsoKnownAs = knownAs
            };
            return _patient;
        }

        /// <summary>
        /// Uses a different set of parts from GetClaimPatient: identity, address and veteran
        /// membership, with no Medicare or fund details.
        /// </summary>
        public virtual ClaimPatient GetDVAClaimPatient(Identity identity, ResidentialAddress residentialAddress, VeteranMembership veteranMembership)
        {
            var _patient = new ClaimPatient()
            {
                PatientIdentity = identity,
                ResidentialAddress = residentialAddress,
                VeteranMembership = veteranMembership
            };
            return _patient;
        }

        /// <summary>
        /// Builds the claimant through the three-argument overload, then adds a contact only when
        /// the phone number is not blank, so a blank number leaves ClaimantContact unset.
        /// </summary>
        public virtual Claimant GetClaimant(Identity identity, Medicare medicare, ResidentialAddress residentialAddress, string claimContactPhoneNo)
        {
            var _claimant = GetClaimant(identity, medicare, residentialAddress);

            if (!string.IsNullOrWhiteSpace(claimContactPhoneNo))
                _claimant.ClaimantContact = new Contact() { PhoneNumber = claimContactPhoneNo };

            return _claimant;
        }

        public virtual Claimant GetClaimant(Identity identity, Medicare medicare, ResidentialAddress residentialAddress)
        {
            return new Claimant()
            {
                ClaimantIdentity = identity,
                ClaimantMedicare = medicare,
                ClaimantAddress = residentialAddress
            };
        }

        /// <summary>
        /// familyName must not be null, because it is trimmed without a check. A blank given name
        /// becomes "Onlyname". The second initial is left(1) of the trimmed middle name, or null
        /// when that name is blank. Sex goes through GetSexCode, and the birth date through
        /// FormatToMwsDate.
        /// </summary>
        public virtual Identity GetIdentity(string givenName, string familyName, string sex = null, DateTime? birthdate = null, string middleName = null)
        {

            return new Identity()
            {
                SecondInitial = string.IsNullOrWhiteSpace(middleName) ? null : middleName.Trim().left(1),
                Sex = GetSexCode(sex),
                GivenName = string.IsNullOrWhiteSpace(givenName) ? "Onlyname" : givenName.Trim(),
                FamilyName = familyName.Trim(),
                DateOfBirth = FormatToMwsDate(birthdate)
            };
        }
        /// <summary>
        /// Matching ignores case. "m", "f" and "i" map to "1", "2" and "3", null stays null, and
        /// "u" falls out of the switch to "9" together with any other value. For example, "X" gives
        /// "9".
        /// </summary>
        public string GetSexCode(string sex)
        {
            if (sex == null)
                return null;

            switch (sex.ToLower())
            {
                case "m": return "1";
                case "f": return "2";
                case "i": return "3";
                case "u": break;
            }

            return "9";
        }
        /// <summary>
        /// The format string puts a space before the offset and Replace then removes it, giving
        /// yyyy-MM-ddTHH:mm:ss+hh:mm. For a DateTime, zzz takes the offset from the local system
        /// time zone. Null gives null.
        /// </summary>
        public string FormatToMwsDateTime(DateTime? datetime)
        {
            return datetime.HasValue ? datetime.Value.ToString("yyyy-MM-ddTHH:mm:ss zzz").Replace(" ", "") : null;
        }
        /// <summary>
        /// Date only, as yyyy-MM-dd, with no offset. Null gives null.
        /// </summary>
        public string FormatToMwsDate(DateTime? datetime)
        {
            return datetime.HasValue ? datetime.Value.ToString("yyyy-MM-dd") : null;
        }
        /// <summary>
        /// Time with its offset attached and no separator, as HH:mm:ss+hh:mm. Null gives null.
        /// </summary>
        public string FormatToMwsTime(DateTime? datetime)
        {
            return datetime.HasValue ? datetime.Value.ToString("HH:mm:sszzz") : null;
        }

        /// <summary>
        /// The member number goes through SanitiseMedicareNumber, so hyphens are removed. A blank
        /// reference number becomes null and any other is kept as given, untrimmed.
        /// </summary>
        public Medicare GetMedicare(string medicareNo, string medicareRefNo)
        {
            return new Medicare()
            {
                MemberNumber = SanitiseMedicareNumber(medicareNo),
                MemberRefNumber = string.IsNullOrWhiteSpace(medicareRefNo) ? null : medicareRefNo
            };
        }
        /// <summary>
        /// Strips hyphens and returns null when nothing but whitespace is left. For example,
        /// "12-34" becomes "1234" and "--" becomes null. Spaces are not removed.
        /// </summary>
        public string SanitiseMedicareNumber(string medicareNumber)
        {
            return string.IsNullOrWhiteSpace(medicareNumber?.Replace("-", "")) ? null : medicareNumber.Replace("-", "");
        }

        /// <summary>
        /// The blank test runs before the hyphens are removed, so "--" becomes an empty string
        /// rather than null.
        /// </summary>
        public string SanitiseHealthFundNumber(string healthFundNumber)
        {
            return string.IsNullOrWhiteSpace(healthFundNumber) ? null : healthFundNumber.Replace("-", "");
        }

        /// <summary>
        /// The organisation is the result of left(3), upper-cased. Blank values become null, and
        /// the member number is kept with its hyphens.
        /// </summary>
        public HealthFund GetHealthFund(string healthFundNo, string healthFundOrg, string memberRefNumber = null)
        {
            return new HealthFund()
            {
                MemberNumber = string.IsNullOrWhiteSpace(healthFundNo) ? null : healthFundNo,
                MemberRefNumber = string.IsNullOrWhiteSpace(memberRefNumber) ? null : memberRefNumber,
                Organisation = string.IsNullOrWhiteSpace(healthFundOrg) ? null : healthFundOrg.left(3).ToUpper()
            };
        }

        /// <summary>
        /// Returns null when both names are blank, so the caller can leave the alias out. Otherwise
        /// it trims each name and turns a blank one into null.
        /// </summary>
        public AlsoKnownAs GetKnownAs(string knownAsGivenName, string kownAsFamilyName)
        {
            if (!string.IsNullOrWhiteSpace(knownAsGivenName) || !string.IsNullOrWhiteSpace(kownAsFamilyName))
                return new AlsoKnownAs()
                {
                    GivenName = string.IsNullOrWhiteSpace(knownAsGivenName) ? null : knownAsGivenName.Trim(),
                    FamilyName = string.IsNullOrWhiteSpace(kownAsFamilyName) ? null : kownAsFamilyName.Trim()
                };

            return null;
        }

        /// <summary>
        /// The default Guid string has 32 hex digits and four hyphens. With the hyphens removed,
        /// the first 16 digits are appended, so the id is 16 characters longer than locationId.
        /// </summary>
        public static string GenerateCorrelationId(string locationId)
        {
            return locationId + Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);
        }

        /// <summary>
        /// The whole line is null when there is no street name.
        /// </summary>
        public virtual ResidentialAddress GetResidentialAddress(string buildingBox, string streetNumber, string streetName, string townName, string postcode)
        {
            var residentialAddress = new ResidentialAddress();
            // Null parts join as empty strings and only the ends are trimmed. So null, "12", "Main
            // St" gives "12 Main St", while "Unit 3", null, "Main St" keeps a double space inside.
            residentialAddress.AddressLineOne = string.IsNullOrWhiteSpace(streetName) ? null : (buildingBox + " " + streetNumber + " " + streetName).Trim();
            residentialAddress.Locality = townName;
            residentialAddress.PostCode = postcode;

            return residentialAddress;
        }
        /// <summary>
        /// Hands both values straight to the VeteranMembership constructor; the entitlement code
        /// may be null.
        /// </summary>
        public virtual VeteranMembership GetVeteranMembership(string veteranNumber, string entitlemenCode = null)
        {
            return new VeteranMembership(veteranNumber, entitlemenCode);
        }
        /// <summary>
        /// Returns null when all three values are blank. Otherwise only the blank ones are set to
        /// null.
        /// </summary>
        public Contact GetContact(string name, string emailAddress, string phoneNumber)
        {
            return string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(emailAddress) && string.IsNullOrWhiteSpace(phoneNumber) ? null : new Contact()
            {
                Name = string.IsNullOrWhiteSpace(name) ? null : name,
                EmailAddress = string.IsNullOrWhiteSpace(emailAddress) ? null : emailAddress,
                PhoneNumber = string.IsNullOrWhiteSpace(phoneNumber) ? null : phoneNumber
            };
        }

        /// <summary>
        /// Any text that int.TryParse rejects, including null and values out of int range, gives
        /// null.
        /// </summary>
        public int? ToNullableInt(string value)
        {
            return !int.TryParse(value, out int val) ? (int?)null : val;
        }
        /// <summary>
        /// Converts dollars to whole cents as a string. For example, 45.50 gives "4550". 12.345
        /// gives 1234.5, which Convert.ToInt32 rounds to the even neighbour, so "1234".
        /// </summary>
        public string FormatMWSAmount(decimal? amount, bool allowZeroAmount = false)
        {
            int _100 = 100;
            string _amount = null;
            // A lifted comparison, so null, zero and negative amounts all skip this step. A cent
            // value above int.MaxValue makes Convert.ToInt32 throw OverflowException.
            if (amount > 0)
                _amount = Convert.ToInt32(amount * _100).ToString();

            // When no amount was produced, the result is "0" if allowZeroAmount is set, otherwise
            // null.
            return _amount != null ? _amount.ToString() : allowZeroAmount ? 0.ToString() : null;
        }

        /// <summary>
        /// Differs from GetResidentialAddress in that the building or box goes on line two instead
        /// of being joined in front of the street number and name.
        /// </summary>
        public virtual ResidentialAddress GetResidentialAddressPCIW(string buildingBox, string streetNumber, string streetName, string townName, string postcode)
        {
            var residentialAddress = new ResidentialAddress();
            residentialAddress.AddressLineOne = string.IsNullOrWhiteSpace(streetName) ? null : (streetNumber + " " + streetName).Trim();
            residentialAddress.AddressLineTwo = string.IsNullOrWhiteSpace(buildingBox) ? null : buildingBox;
            residentialAddress.Locality = townName;
            residentialAddress.PostCode = postcode;

            return residentialAddress;
        }

        /// <summary>
        /// A concrete subclass with no overrides, so the shared builders can be used without a
        /// model class.
        /// </summary>
        public class Default : BaseFunctions
        {
            public Default()
            {
            }
        }
    }
}
