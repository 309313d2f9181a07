/*
 * One entry from the embedded version list: a version label and its publish date, compared against
 * a licence's end of support.
 */
using System;
using System.Runtime.Serialization;

namespace DALVALIX.Xero.OAuth2.License
{
    [DataContract]
    internal class PublishDate
    {
        [DataMember(Order = 0)]
        public string Version { get; set; } = string.Empty;

        [DataMember(Order = 1)]
        public DateTime Date { get; set; }
    }
}
