/*
 * Holds a participant entry from the participants reply. The JSON keys are "name" and "id", and
 * DisplayName gives the labels shown for the two properties.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace quariria.MedicareClaiming.MWS
{
    public class GPRWParticipant
    {
        [JsonProperty("name")]
        [DisplayName("Participant Name")]
        public string ParticipantName { get; set; }
        [JsonProperty("id")]
        [DisplayName("Participant Id")]
        public string ParticipantId { get; set; }

        public GPRWParticipant()
        {
        }

        /// <summary>
        /// Sets both values as given, without checks.
        /// </summary>
        public GPRWParticipant(string name, string id)
        {
            ParticipantName = name;
            ParticipantId = id;
        }
    }
}
