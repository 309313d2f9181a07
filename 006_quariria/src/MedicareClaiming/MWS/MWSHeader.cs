/*
 * Builds the header values for a Medicare web services request and checks them before use. Factory
 * reads the product id and the decrypted product key from settings once, in its static
 * constructor, and stamps them on every header. NewHeaderWithValidation fills in a fresh message
 * id and a correlation id. It also sets the location as the audit id and puts N/A placeholders in
 * place of a missing subject. It returns null when any header value other than Accept is null or
 * blank.
 */
using static quariria.PRODA.HttpService;
using quariria.model;
using System;
using System.Reflection;

namespace quariria.MedicareClaiming.MWS
{
    public sealed class MWSHeader
    {
        /// <summary>
        /// The parameter order differs from NewHeader, which takes the message, correlation,
        /// subject and audit ids before accept; NewHeader maps them by position.
        /// </summary>
        private MWSHeader(string authorization, string accept, string contentType, string dhsMessageId, string dhsCorrelationId,
            string dhsAuditId, string dhsAuditIdType, string dhsSubjectId, string dhsSubjectIdType, string dhsProductId, string xIBMClientId)
        {
           this.Authorization = authorization;
           this.Accept = accept;
           this.ContentType = contentType;
           this.DhsMessageId = dhsMessageId;
           this.DhsCorrelationId = dhsCorrelationId;
           this.DhsAuditId = dhsAuditId;
           this.DhsAuditIdType = dhsAuditIdType;
           this.DhsSubjectId = dhsSubjectId;
           this.DhsSubjectIdType = dhsSubjectIdType;
           this.DhsProductId = dhsProductId;
           this.XIBMClientId = xIBMClientId;
        }

        public string Authorization { get; set; }
        public string Accept { get; set; }
        public string ContentType { get; set; }
        public string DhsMessageId { get; set; }
        public string DhsCorrelationId { get; set; }
        public string DhsAuditId { get; set; }
        public string DhsAuditIdType { get; set; }
        public string DhsSubjectId { get; set; }
        public string DhsSubjectIdType { get; set; }
        public string DhsProductId { get; set; }
        public string XIBMClientId { get; set; }

        public static class Factory
        {
            private static readonly string _dhsProductId;
            private static readonly string _xIBMClientId;

            /// <summary>
            /// Runs once before Factory is first used, so the values are shared by every header. An
            /// empty setting gives an empty string, and that makes every header fail validation.
            /// </summary>
            static Factory()
            {
                _dhsProductId = PRODAHelper.GetValueFromSetting("ProductId", "");
                _xIBMClientId = PRODAHelper.GetValueFromSetting("ProductKey", "");
                _xIBMClientId = SecureData.DecryptString(_xIBMClientId);
            }

            public static MWSHeader NewHeaderWithValidation(string authorization, string contentType, string dhsSubjectId,
                string dhsSubjectIdType, string hicLocationId, string accept = "", string dhsCorrelationId = "")
            {
                // A blank subject id replaces both the id and its type with "N/A", so validation
                // still passes for requests without a subject.
                if (string.IsNullOrWhiteSpace(dhsSubjectId))
                {
                    dhsSubjectId = "N/A";
                    dhsSubjectIdType = "N/A";
                }
                // A supplied correlation id loses its hyphens and keeps its first 24 characters: a
                // 36-character GUID string becomes 32 hex digits, then 24. Without one,
                // BaseFunctions generates an id from the location id. Both ids get the "urn:uuid:"
                // prefix.
                MWSHeader mwsReqHeader = NewHeader(authorization,
                                contentType,
                                "urn:uuid:" + Guid.NewGuid().ToString(),
                                "urn:uuid:" + (string.IsNullOrWhiteSpace(dhsCorrelationId) ? BaseFunctions.GenerateCorrelationId(hicLocationId) : dhsCorrelationId.ToString().Replace("-", "").Substring(0, 24)),
                                dhsSubjectId,
                                dhsSubjectIdType,
                                hicLocationId,
                                "Location Id",
                                accept,
                                dhsProductId: _dhsProductId,
                                xIBMClientId: _xIBMClientId);

                // Callers must check for null, which signals a failed check rather than an
                // exception.
                if (!RequestHeaderValidate(mwsReqHeader))
                {
                    mwsReqHeader = null;
                }
                return mwsReqHeader;
            }


            public static MWSHeader NewHeader(string authorization, string contentType, string dhsMessageId
                , string dhsCorrelationId, string dhsSubjectId, string dhsSubjectIdType, string dhsAuditId, string dhsAuditIdType, string accept
                , string dhsProductId, string xIBMClientId)
            {
                // Only authorization, accept, content type and the subject fields are
                // null-coalesced. A null message, correlation, audit, product or client id passes
                // through and later fails validation.
                return new MWSHeader(authorization ?? "", accept ?? "", contentType ?? "", dhsMessageId, dhsCorrelationId, dhsAuditId, dhsAuditIdType, dhsSubjectId ?? "", dhsSubjectIdType ?? "", dhsProductId, xIBMClientId);
            }


            private static bool RequestHeaderValidate(MWSHeader requestHeader)
            {
                PropertyInfo[] props = typeof(MWSHeader).GetProperties();
                foreach (var propertyInfo in props)
                {
                    // Reflection covers every public property, so any new property on MWSHeader
                    // must also be non-blank unless it is added to the Accept exemption. Accept
                    // may be empty but not null.
                    if ((propertyInfo.GetValue(requestHeader) == null )
                        || ((propertyInfo.GetValue(requestHeader).ToString().Trim()?.Length == 0) && propertyInfo.Name != "Accept"))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
