namespace GP2GP.Utility
{
    /// <summary>
    /// A class to represent a Person internally in the GP2GP messages
    /// </summary>
    public class Person
    {
        public string name { get; set; }

        public II Id { get; set; }



        public Person()
        {
            // Starts with an empty name and an id that renders as nullFlavor 'NI'.
            name = "";
            Id = new II();
        }

    }
}
