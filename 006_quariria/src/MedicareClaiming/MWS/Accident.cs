/*
 * Records whether a claim involves an accident and, if so, its date. The values are serialised to
 * JSON as accidentInd and accidentDate.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class Accident
    {
        [JsonProperty("accidentInd")]
        public string AccidentInd { get; set; }

        [JsonProperty("accidentDate" )]
        public string AccidentDate { get; set; }

        /// <summary>
        /// This parameterless constructor lets a JSON deserializer create an empty instance.
        /// </summary>
        public Accident ()
        {
        }

        /// <param name="isAccident"></param>
        /// <param name="accidentDate"></param>
        public Accident(bool isAccident,string accidentDate)
        {
            // A false flag gives "N" and sets the date to null, so serialisers that ignore nulls
            // leave the date out.
            AccidentInd = isAccident?"Y":"N";
            AccidentDate = isAccident? accidentDate:null;
        }
    }
}
