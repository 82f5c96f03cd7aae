/*
 * Tests TicketDao against a real SQLite file. Before each test, the constructor copies
 * ticketScan.s3db from the output folder into a new temp folder and makes that folder the current
 * directory. Dispose then restores the directory and deletes the folder. The current directory is
 * shared by the whole process, so test parallelization is turned off for the assembly. Rows come
 * either from CreateTicket or from AddVisitor, which inserts visitor rows with plain SQL. They are
 * read back through AvailableTickets and SearchTickets.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Core;
using Xunit;

// Every test works in its own copy of the database, made the current directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
    public class TicketDaoTests : IDisposable
    {
        /// <summary>
        /// This is captured when the field is initialized, before the constructor changes the
        /// current directory.
        /// </summary>
        private readonly string previousDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// A random name gives each test instance its own folder, so File.Copy never meets an
        /// existing file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly TicketDao dao = new TicketDao();

        public TicketDaoTests()
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ticketScan.s3db"), Path.Combine(folder, "ticketScan.s3db"));
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(folder, true);
        }

        // Stores a visitor as the XML import does.
        private static void AddVisitor(string ticketId, string firstName, string lastName, string age)
        {
            // The relative Data Source resolves against the temp folder. FailIfMissing=True makes
            // Open throw instead of creating an empty database.
            using (var conn = new SQLiteConnection("Data Source=ticketScan.s3db;FailIfMissing=True"))
            {
                conn.Open();
                // Gender and ticket type are fixed. The age column receives the birth year, which
                // the tests later read back as BirthYear.
                using (var cmd = new SQLiteCommand("INSERT INTO visitor (firstName,lastName,gender,age,ticket_id,ticket_type) VALUES(@firstName,@lastName,'F',@age,@ticketId,'Regular')", conn))
                {
                    cmd.Parameters.AddWithValue("@firstName", firstName);
                    cmd.Parameters.AddWithValue("@lastName", lastName);
                    cmd.Parameters.AddWithValue("@age", age);
                    cmd.Parameters.AddWithValue("@ticketId", ticketId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private Ticket Find(string ticketId)
        {
            // Single throws if the id is absent or appears twice, so each lookup also checks that
            // the ticket exists exactly once.
            return dao.AvailableTickets().Single(t => t.Id == ticketId);
        }

        [Fact]
        public void CreatedTicketIsScannedWithItsDate()
        {
            Assert.True(dao.CreateTicket("R000100001", false, "Regular"));
            Assert.False(Find("R000100001").Scanned);

            // Scanning an existing ticket and creating one already scanned should both leave
            // Scanned true with a non-empty DateScanned.
            Assert.True(dao.ScanTicket("R000100001", true));
            Assert.True(dao.CreateTicket("V000100002", true, "VIP"));

            foreach (var ticket in new[] { Find("R000100001"), Find("V000100002") })
            {
                Assert.True(ticket.Scanned);
                Assert.NotEqual(string.Empty, ticket.DateScanned);
            }
            Assert.Equal("VIP", Find("V000100002").TicketType);
        }

        [Fact]
        public void UnscanningClearsFlagAndDate()
        {
            dao.CreateTicket("R000100001", true, "Regular");

            // Unscanning returns true and must clear the date as well as the flag.
            Assert.True(dao.ScanTicket("R000100001", false));

            var ticket = Find("R000100001");
            Assert.False(ticket.Scanned);
            Assert.Equal(string.Empty, ticket.DateScanned);
        }

        [Fact]
        public void ScanningUnknownTicketFails()
        {
            dao.CreateTicket("R000100001", false, "Regular");

            // An unknown id returns false and must leave the existing row unscanned.
            Assert.False(dao.ScanTicket("X999999999", true));
            Assert.False(Find("R000100001").Scanned);
        }

        [Fact]
        public void AvailableTicketsAreSortedByTheNamedColumn()
        {
            AddVisitor("R000100001", "Anna", "Bakker", "1990");
            AddVisitor("R000100002", "Piet", "de Vries", "1985");
            AddVisitor("R000100003", "Kees", "Jansen", "2000");

            // This passes the column's header text and false for descending order. The expected
            // order is de Vries, Jansen, Bakker, which a case-sensitive comparison gives because
            // lowercase 'd' ranks after capital letters.
            var tickets = dao.AvailableTickets("Last name", false);

            Assert.Equal(new[] { "de Vries", "Jansen", "Bakker" }, tickets.Select(t => t.Surname));
            Assert.Equal("Kees", tickets[1].FirstName);
            Assert.Equal("2000", tickets[1].BirthYear);
        }

        [Fact]
        public void UnknownSortNameFallsBackToTicketId()
        {
            AddVisitor("R000100002", "Piet", "Bakker", "1985");
            AddVisitor("R000100001", "Anna", "Jansen", "1990");

            // Before any header click the program sorts by an empty name.
            Assert.Equal(new[] { "R000100001", "R000100002" }, dao.AvailableTickets(string.Empty, true).Select(t => t.Id));
            // A null sort name with false also falls back to ticket id, here in descending order,
            // so R000100002 comes first.
            Assert.Equal(new[] { "R000100002", "R000100001" }, dao.SearchTickets("R0001", null, false).Select(t => t.Id));
        }

        [Fact]
        public void SearchFindsPartOfSurname()
        {
            AddVisitor("R000100001", "Anna", "Bakker", "1990");
            AddVisitor("R000100002", "Piet", "Jansen", "1985");

            // The search term matches the middle of a surname, so 'anse' finds Jansen but not
            // Bakker.
            var found = dao.SearchTickets("anse", "Ticket Id", true);

            Assert.Equal("R000100002", Assert.Single(found).Id);
            // A longer term that merely starts with a first name matches nothing.
            Assert.Empty(dao.SearchTickets("Pietersen", "Ticket Id", true));
        }

        [Fact]
        public void ClearScanHistoryKeepsScannedFlag()
        {
            dao.CreateTicket("R000100001", true, "Regular");

            // Clearing the history empties every scan date but leaves the Scanned flags as they
            // were.
            Assert.True(dao.ClearScanHistory());

            var ticket = Find("R000100001");
            Assert.True(ticket.Scanned);
            Assert.Equal(string.Empty, ticket.DateScanned);
        }
    }
}
