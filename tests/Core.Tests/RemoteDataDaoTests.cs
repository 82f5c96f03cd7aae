/*
 * Starts the Python script in stubs once per test class and checks RemoteDataDao against it over
 * HTTP on loopback. TicketServer picks a free port, launches python3 with that port, then polls
 * with TCP connects until the script accepts, so no test runs before it listens. Dispose kills the
 * process. The tests share one server and one dao. They cover the event list, raw ticket XML for a
 * chosen event, parsed tickets, and a debug mode that returns a bundled resource without making a
 * request.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Threading;
using System.Xml.Linq;
using Core;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// Runs stubs/ticket_server.py, the stand-in ticket server, on a free loopback port.
    /// </summary>
    public class TicketServer : IDisposable
    {
        private readonly Process process;

        public string Address { get; private set; }

        public TicketServer()
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped
            // straight away so the script can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs", "ticket_server.py");
            // The script path is quoted so a base directory with spaces still reaches python3 as
            // one argument, followed by the port.
            process = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + port) { UseShellExecute = false });
            Address = "http://127.0.0.1:" + port;

            // This makes up to 101 connect attempts, 100 ms apart, or about ten seconds. On the
            // last failure the SocketException is rethrown, so the fixture fails instead of
            // waiting forever.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        // A connect that succeeds means the script is listening. Returning from
                        // inside the loop ends the constructor.
                        return;
                    }
                }
                catch (SocketException)
                {
                    if (tries == 100)
                    {
                        throw;
                    }
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure the process has ended before the fixture is
            // considered disposed.
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// With IClassFixture, xUnit builds one TicketServer for all tests in this class and disposes
    /// it after the last one.
    /// </summary>
    public class RemoteDataDaoTests : IClassFixture<TicketServer>
    {
        private readonly TicketServer server;
        private readonly RemoteDataDao dao = new RemoteDataDao();

        public RemoteDataDaoTests(TicketServer server)
        {
            this.server = server;
        }

        [Fact]
        public void LoadEventsGivesTheServersEventsWithCountedSold()
        {
            var events = dao.LoadEvents(server.Address + "/events", "scanner", "letmein");

            // Event fields are strings, so the sold counts below are compared as text.
            Assert.Equal(new[] { "1001", "1002" }, events.Select(e => e.Id));
            Assert.Equal("Winter concert", events[0].Name);
            Assert.Equal("2026-12-20", events[0].Date);
            Assert.Equal("3", events[0].Online);
            Assert.Equal("1", events[0].Printed);
            Assert.Equal("1", events[1].Online);
        }

        [Fact]
        public void LoadRawTicketsAsksForTheSelectedEvent()
        {
            // Only Id is set, and the response asserted below belongs to event 1002, not the first
            // event in the list.
            var selected = new Event { Id = "1002" };

            var xml = XElement.Parse(dao.LoadRawTickets(server.Address + "/tickets?event={0}", "scanner", "letmein", selected));

            Assert.Equal("New year party", (string)xml.Element("metadata").Element("event"));
            Assert.Equal("P", (string)xml.Descendants("event_ticket_char").Single());
            Assert.Equal(new[] { "P100200001" }, xml.Descendants("ticket_id").Select(t => (string)t));
        }

        [Fact]
        public void LoadTicketsGivesIdTypeAndNames()
        {
            // Here the event id is already in the URL, and null is passed for the event.
            var tickets = dao.LoadTickets(server.Address + "/tickets?event=1001", "scanner", "letmein", null);

            Assert.Equal(3, tickets.Count);
            var vip = tickets[2];
            Assert.Equal("V100100003", vip.Id);
            Assert.Equal("VIP", vip.TicketType);
            Assert.Equal("Kees", vip.FirstName);
            Assert.Equal("Bakker", vip.Surname);
            Assert.Equal("1972", vip.BirthYear);
        }

        [Fact]
        public void DebugReturnsTheSampleWithoutARequest()
        {
            // Nothing listens on port 1: a request would fail and show a message, which throws here.
            var debug = new RemoteDataDao(true);

            string xml = debug.LoadRawTickets("http://127.0.0.1:1/tickets?event={0}", "scanner", "letmein", new Event { Id = "1001" });

            // Debug mode returns the TicketXml string from the Core.Resources resources exactly as
            // stored.
            Assert.Equal(new ResourceManager("Core.Resources", typeof(RemoteDataDao).Assembly).GetString("TicketXml"), xml);
            Assert.NotEmpty(XElement.Parse(xml).Element("tickets").Elements("ticket"));
        }
    }
}
