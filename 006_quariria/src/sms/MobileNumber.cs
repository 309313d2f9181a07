namespace hm.Classes
{
    /// <summary>
    /// A mobile phone number as the SMS messages hold it: the text it was given, stored as it is,
    /// and the plain form sent to the SMS server (digits only, a leading + kept).
    /// </summary>
    public class MobileNumber
    {
        private readonly string _number;

        /// <summary>
        /// Whom the number reaches; a new message takes it as its recipient's name.
        /// </summary>
        public string Name { get; set; } = "";

        public MobileNumber(string number)
        {
            this._number = (number ?? "").Trim();
        }

        public override string ToString()
        {
            return this._number;
        }

        public string ToServerString()
        {
            var digits = new System.Text.StringBuilder(this._number.StartsWith("+") ? "+" : "");
            foreach (char c in this._number)
            {
                if (char.IsDigit(c)) digits.Append(c);
            }
            return digits.ToString();
        }
    }
}
