/*
 * Holds one free-text description and checks that it is present, adding a message prefixed with
 * the given section title when it is null or empty.
 */
using System.Collections.Generic;

namespace eDischarge
{
    public class Level2Entry 
    {
        internal List<string> errors;

        private string _description;
        public string description
        {
            get { return _description; }
            set { _description = value; }      
        }

        /// <summary>
        /// A new list is made on each call, so repeated validations report only current problems,
        /// and errors stays null until Validate first runs.
        /// </summary>
        internal void Validate(string sectionTitle)
        {
            errors = new List<string>(); // Re-initialise the error list
            // Validate the mandatory fields
            if (string.IsNullOrEmpty(description))
                errors.Add(sectionTitle + ": Description Missing");
        }

    }
}
