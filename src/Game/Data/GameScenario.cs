/*
 * Builds a scenario description from one split text record, reading the fields in the order id,
 * name, long name, start year and availability.
 */
namespace Game.Data
{
    public class GameScenario : Element
    {
        /// <summary>
        /// Needs at least five entries, otherwise it throws IndexOutOfRangeException. Non-numeric
        /// text throws FormatException, and so does text other than true or false in any case.
        /// </summary>
        public GameScenario(string[] data)
        {
            Id = short.Parse(data[0]);
            Name = data[1];
            LongName = data[2];
            StartYear = short.Parse(data[3]);
            Available = bool.Parse(data[4]);
        }

        private string longName;
        private short startYear;
        private bool available;


        public string LongName { get { return longName; } set { longName = value; } }
        public short StartYear { get { return startYear; } set { startYear = value; } }
        public bool Available { get { return available; } set { available = value; } }
    }
}
