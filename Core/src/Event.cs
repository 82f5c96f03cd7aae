/*
 * Holds one event's fields as strings, filled from the remote event XML.
 */
namespace Core
{
    public class Event
    {
        public string Id { get; set; }
        public string Date { get; set; }
        public string Name { get; set; }
        public string Online { get; set; }
        public string Printed { get; set; }
    }
}
