/*
 * Confirms that a signed, valid licence file is present in the application's base directory.
 * AssertLicense reads the file, decrypts it with the embedded AES key, deserializes the XML into a
 * DALVALIXLicense wrapper and hands it to ValidateLicence, which checks an RSA signature against
 * the assembly's own public key and then the issue, expiry and end-of-support dates. A passing
 * check is remembered for an hour in static state, and the first pass also decrypts the
 * XeroAuthClient endpoint strings in place. Version 1 licences are signed over a binary layout,
 * version 2 over the XML text minus its Signature element.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using DALVALIX.Xero.OAuth2.External;
using DALVALIX.Xero.OAuth2.Internal;

namespace DALVALIX.Xero.OAuth2.License
{
    /// <summary>
    /// Holds one of two licence formats. ValidateLicence checks V1 first, so V1 is used if both are
    /// present.
    /// </summary>
    [DataContract(Name = "DALVALIXLicense", Namespace = "http://www.dalvalix.com.au")]
    internal class DALVALIXLicense
    {
        /// <summary>
        ///     Gets or sets the version 1 <see cref="DALVALIXLicenseV1" />.
        /// </summary>
        [DataMember(Order = 0, EmitDefaultValue = false)]
        public DALVALIXLicenseV1? V1 { get; set; }

        /// <summary>
        ///     Gets or sets the version 2 <see cref="DALVALIXLicenseV2" />.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public DALVALIXLicenseV2? V2 { get; set; }
    }

    internal static class DALVALIXLicenseHelper
    {
        /// <summary>
        /// Starts at DateTime.MinValue, so the first call always validates. It also marks whether
        /// the endpoint strings have been decrypted yet.
        /// </summary>
        private static DateTime LastValidation { get; set; }

        /// <summary>
        ///     Asserts that a valid license was found.
        /// </summary>
        public static void AssertLicense()
        {
            var now = DateTime.UtcNow;
            // A pass within the last hour returns at once. Failures never set LastValidation, so
            // they are retried on each call.
            if (now - LastValidation < TimeSpan.FromHours(1))
            {
                // don't keep reloading
                return;
            }
            var assemblyLocation = AppContext.BaseDirectory;
            // Matches a file named exactly dalvalix.lic and any file ending in .dalvalix.lic, for
            // example site.dalvalix.lic.
            var licences =
                Directory.EnumerateFiles(assemblyLocation, "dalvalix.lic")
                    .Concat(Directory.EnumerateFiles(assemblyLocation, "*.dalvalix.lic"));
            if (!licences.Any())
            {
                throw new DALVALIXLicenseException(StringResources.FormatString("NoLicenceFound"));
            }

            // Each file either validates and returns or throws, so the search ends with the first
            // file enumerated.
            foreach (string fileName in licences)
            {
                byte[] binaryData;
                try
                {
                    // EnumerateFiles yields rooted paths here, so Path.Combine returns fileName
                    // unchanged.
                    binaryData = File.ReadAllBytes(Path.Combine(assemblyLocation, fileName));
                }
                catch (Exception ex)
                {
                    throw new DALVALIXLicenseException(StringResources.FormatString("ErrorReadingFile", fileName), ex);
                }

                try
                {
                    var xml = EncryptionHelper.DecryptStringFromBytes_Aes(binaryData);
                    var license = xml.DeserializeXml<DALVALIXLicense>();
                    ValidateLicence(license, xml);

                    // Runs only on the first success. The endpoint fields hold Base64 ciphertext
                    // until then and plaintext afterwards, so this must not run a second time.
                    if (LastValidation == DateTime.MinValue)
                    {
                        XeroAuthClient.TokenHost =
                            EncryptionHelper.DecryptStringFromBytes_Aes(Convert.FromBase64String(XeroAuthClient.TokenHost));
                        XeroAuthClient.TokenPath =
                            EncryptionHelper.DecryptStringFromBytes_Aes(Convert.FromBase64String(XeroAuthClient.TokenPath));
                        XeroAuthClient.AuthorizeHost =
                            EncryptionHelper.DecryptStringFromBytes_Aes(Convert.FromBase64String(XeroAuthClient.AuthorizeHost));
                        XeroAuthClient.AuthorizePath =
                            EncryptionHelper.DecryptStringFromBytes_Aes(Convert.FromBase64String(XeroAuthClient.AuthorizePath));
                    }

                    LastValidation = now;
                    return;
                }
                catch (DALVALIXLicenseException)
                {
                    throw;
                }
                catch (Exception)
                {
                    throw new DALVALIXLicenseException(StringResources.FormatString("ErrorReadingLicense"));
                }
            }

            throw new DALVALIXLicenseException(StringResources.FormatString("ErrorReadingLicense"));
        }

        /// <summary>
        /// Dispatches on whichever version member was deserialized; a wrapper with neither is
        /// UnsupportedLicense. The raw XML is passed along because version 2 signatures cover its
        /// text.
        /// </summary>
        internal static void ValidateLicence(DALVALIXLicense license, string xml)
        {
            if (license.V1 != null)
            {
                ValidateLicenceV1(license.V1);
            }
            else if (license.V2 != null)
            {
                ValidateLicenceV2(license.V2, xml);
            }
            else
            {
                throw new DALVALIXLicenseException(StringResources.FormatString("UnsupportedLicense"));
            }
        }

        private static void ValidateLicenceV2(DALVALIXLicenseV2 v2, string xml)
        {
            // The greedy first group and Singleline make the match split out the last Signature
            // element whose content looks like Base64; groups 1 and 3 are the text before and
            // after it. For <L>ab<Signature>QQ==</Signature>cd</L>, the signed string is
            // <L>abcd</L> and the signature bytes are decoded from QQ==.
            var regex = new Regex("^(.*)<Signature>([A-Za-z0-9+/]*?[=]*)</Signature>(.*)$",
                RegexOptions.Compiled | RegexOptions.Singleline);
            var match = regex.Match(xml);
            if (!match.Success)
            {
                // this shouldn't happen
                throw new InvalidOperationException();
            }

            var e = match.Groups[1].Value;
            var sig = match.Groups[2].Value;
            var n = match.Groups[3].Value;
            var str = e + n;
            var toCheck = Convert.FromBase64String(sig);

            // The Signature text cut from the XML must decode to the same bytes as the
            // deserialized Signature member.
            if (!v2.Signature.SequenceEqual(toCheck))
            {
                // this shouldn't happen
                throw new InvalidOperationException();
            }

            VerifyData(Encoding.UTF8.GetBytes(str), toCheck);

            // Version 2 accepts paid licences as well as free and trial ones; any other enum value
            // is InvalidLicense.
            switch (v2.LicenceType)
            {
                case LicenceType.Completely_free:
                case LicenceType.Trial:
                case LicenceType.Paid:
                    ValidateLicenceData(v2);
                    break;
                default:
                    throw new DALVALIXLicenseException(StringResources.FormatString("InvalidLicense"));
            }
        }

        private static void VerifyData(byte[] data, byte[] signature)
        {
            // The verification key is the public key from this assembly's identity, read as a CAPI
            // RSA key blob; a null key throws InvalidOperationException.
            var assemblyName = Assembly.GetExecutingAssembly().GetName();
            using var rsa = CryptoConvert.FromCapiKeyBlob(assemblyName.GetPublicKey() ??
                                                          throw new InvalidOperationException());
            // RSA with PKCS#1 v1.5 padding over a SHA-256 hash; a mismatch is InvalidLicense.
            if (rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                return;
            }

            throw new DALVALIXLicenseException(StringResources.FormatString("InvalidLicense"));
        }

        /// <summary>
        /// Version 1 signs the binary layout from GetBytes rather than XML text and accepts only
        /// free and trial types, so a paid version 1 licence is rejected as InvalidLicense.
        /// </summary>
        private static void ValidateLicenceV1(DALVALIXLicenseV1 license)
        {
            var data = license.GetBytes();
            VerifyData(data, license.Signature);

            switch (license.LicenceType)
            {
                case LicenceType.Completely_free:
                case LicenceType.Trial:
                    ValidateLicenceData(license);
                    break;
                default:
                    throw new DALVALIXLicenseException(StringResources.FormatString("InvalidLicense"));
            }
        }

        private static void ValidateLicenceData(ILicenseData data)
        {
            var now = DateTimeOffset.UtcNow;
            // A licence whose issue date lies in the future is rejected outright.
            if (data.LicenceIssuedDate > now)
            {
                throw new DALVALIXLicenseException(StringResources.FormatString("InvalidLicense"));
            }

            var licenceExpiryDate = data.LicenceExpiryDate;
            // With no expiry date, the lifted comparison is false and the licence never expires.
            // Otherwise an expired trial gets TrialExpired and any other type gets LicenceExpired.
            if (now >= licenceExpiryDate)
            {
                if (data.LicenceType == LicenceType.Trial)
                {
                    throw new DALVALIXLicenseException(StringResources.FormatString("TrialExpired"));
                }

                throw new DALVALIXLicenseException(StringResources.FormatString("LicenceExpired"));
            }

            var publishDates = GetPublishDates();
            // Depends on the embedded list being in ascending date order, since the last entry is
            // taken as the newest version.
            var newestVersion = publishDates.Last();

            var endOfSupportDate = data.EndOfSupportDate;
            // A null EndOfSupportDate compares false, so support never ends. Otherwise, if the
            // newest version is dated on or after the end of support, the message names the latest
            // version published before it. For example, with 1.0 and 1.1 before the end of support
            // and 1.2 after, it names 1.1, or (unknown) if none comes before.
            if (newestVersion.Date >= endOfSupportDate)
            {
                var availableVersion = GetLastSupportedVersion(publishDates, endOfSupportDate.Value);
                // we don't have a version < endOfSupportDate
                throw new DALVALIXLicenseException(StringResources.FormatString("SupportEnded",
                    availableVersion?.Version ?? "(unknown)"));
            }
        }

        /// <summary>
        /// Sorts by date itself, so unlike the newest-version lookup it does not depend on the
        /// list's order.
        /// </summary>
        private static PublishDate? GetLastSupportedVersion(PublishDate[] publishDates, DateTime endOfSupport)
        {
            return publishDates
                .OrderByDescending(x => x.Date)
                .FirstOrDefault(x => x.Date < endOfSupport);
        }

        private static PublishDate[] GetPublishDates()
        {
            using var stream = ResourceHelper.GetResource("Resources.VersionPublishDates.json");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd().DeserializeJson<PublishDate[]>();
        }
    }

    /// <summary>
    ///     Version 1 DALVALIX licence
    /// </summary>
    [DataContract(Namespace = "http://www.dalvalix.com.au")]
    internal class DALVALIXLicenseV1 : ILicenseData
    {
        [DataMember(Order = 0)]
        public string Name { get; set; } = string.Empty;

        [DataMember(Order = 1)]
        public string Email { get; set; } = string.Empty;

        [DataMember(Order = 2)]
        public DateTime LicenceIssuedDate { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public DateTime? LicenceExpiryDate { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public DateTime? EndOfSupportDate { get; set; }

        [DataMember(Order = 5)]
        public LicenceType LicenceType { get; set; }

        [DataMember(Order = 6)]
        public Guid Key { get; set; }

        /// <summary>
        /// Version 1 has no organisation field; this member is not serialized and is always null.
        /// </summary>
        public string? Organisation => null;

        /// <summary>
        /// Left out of GetBytes, so the signature covers every other field.
        /// </summary>
        [DataMember(Order = 7)]
        public byte[] Signature { get; set; } = Array.Empty<byte>();

        /// <summary>
        /// Layout: Name and Email as length-prefixed strings, the issue ticks, the expiry and
        /// end-of-support ticks with -1 for null, the 16 GUID bytes, then the type as a 32-bit int.
        /// FromBytes reads in the same order, and existing signatures cover exactly these bytes, so
        /// both must change together.
        /// </summary>
        public byte[] GetBytes()
        {
            using var memoryStream = new MemoryStream();
            using var writer = new BinaryWriter7Bit(memoryStream);

            writer.Write(Name);
            writer.Write(Email);
            writer.Write(LicenceIssuedDate.Ticks);
            writer.Write(LicenceExpiryDate?.Ticks ?? -1);
            writer.Write(EndOfSupportDate?.Ticks ?? -1);
            writer.Write(Key.ToByteArray());
            writer.Write((int)LicenceType);
            return memoryStream.ToArray();
        }

        /// <summary>
        ///     Loads data from bytes
        /// </summary>
        /// <param name="binaryData"></param>
        /// <returns></returns>
        public static DALVALIXLicenseV1 FromBytes(byte[] binaryData)
        {
            using var stream = new MemoryStream(binaryData);
            using var reader = new BinaryReader7Bit(stream);
            var name = reader.ReadString();
            var email = reader.ReadString();
            // The issue date may not be the -1 null marker; the expiry and end-of-support dates
            // may.
            var licenceIssued = DateTimeFromTicks(reader.ReadInt64(), false)!.Value;
            var licenceExpiry = DateTimeFromTicks(reader.ReadInt64(), true);
            var endOfSupportDate = DateTimeFromTicks(reader.ReadInt64(), true);
            var guid = new Guid(reader.ReadBytes(16));
            var licenceType = GetEnumValue<LicenceType>(reader.ReadInt32());

            return new DALVALIXLicenseV1
            {
                Name = name,
                Email = email,
                LicenceIssuedDate = licenceIssued,
                LicenceExpiryDate = licenceExpiry,
                EndOfSupportDate = endOfSupportDate,
                Key = guid,
                LicenceType = licenceType
            };
        }

        /// <summary>
        /// Rejects integers that are not declared enum members; for example, a stored 99 with no
        /// matching LicenceType member throws InvalidOperationException.
        /// </summary>
        private static T GetEnumValue<T>(int value)
        {
            if (Enum.IsDefined(typeof(T), value))
            {
                return (T)(object)value;
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Maps the -1 marker back to null, throwing if null is not allowed. Any other value
        /// becomes a DateTime of Unspecified kind, and ticks outside DateTime's range throw.
        /// </summary>
        private static DateTime? DateTimeFromTicks(long ticks, bool allowNull)
        {
            if (ticks == -1)
            {
                if (!allowNull)
                {
                    throw new InvalidOperationException();
                }

                return null;
            }

            return new DateTime(ticks);
        }
    }

    /// <summary>
    ///     Version 2 DALVALIX licence
    /// </summary>
    [DataContract(Namespace = "http://www.dalvalix.com.au")]
    internal class DALVALIXLicenseV2 : ILicenseData
    {
        /// <summary>
        /// Backing store for Version, holding parsed text so that malformed text fails during
        /// deserialization.
        /// </summary>
        private Version? _version;

        [DataMember(Order = 0)]
        public string Name { get; set; } = string.Empty;

        [DataMember(Order = 1)]
        public string Email { get; set; } = string.Empty;

        [DataMember(Order = 2)]
        public DateTime LicenceIssuedDate { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public DateTime? LicenceExpiryDate { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public DateTime? EndOfSupportDate { get; set; }

        [DataMember(Order = 5)]
        public LicenceType LicenceType { get; set; }

        [DataMember(Order = 6)]
        public Guid Key { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        public string? Organisation { get; set; } = string.Empty;

        [DataMember(Order = 8, EmitDefaultValue = false)]
        public Uri? Website { get; set; }

        [DataMember(Order = 9, EmitDefaultValue = false)]
        public string? Version
        {
            get => _version?.ToString();
            // Parses with System.Version, so 1.2.3 round-trips but text such as 1.x throws and
            // fails the whole licence read.
            set
            {
                if (value == null)
                {
                    _version = null;
                    return;
                }

                _version = new Version(value);
            }
        }

        /// <summary>
        /// Holds the same bytes as the Base64 text of the XML Signature element, which
        /// ValidateLicenceV2 compares.
        /// </summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public byte[] Signature { get; set; } = Array.Empty<byte>();
    }
}
