/*
 * Holds one ticket; remote XML fills identity and visitor fields, while database reads also set
 * gender and scan state.
 */
namespace Core
{
    public class Ticket
    {
        public string Id { get; set; }
        public string TicketType { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string BirthYear { get; set; }
        public string Gender { get; set; }
        public bool Scanned { get; set; }
        public string DateScanned { get; set; }
    }
}
