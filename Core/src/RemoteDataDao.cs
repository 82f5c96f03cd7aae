/*
 * Fetches event and ticket lists from a web endpoint and turns the returned XML into Event and
 * Ticket objects. Each load builds a new WebWorker, which posts the credentials to the given URL
 * and returns the response body as text. That text is parsed by ParseXml, and the matching
 * elements are projected with LINQ to XML. Failures are shown in a message box and become an empty
 * list, so the two list loaders never return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Windows.Forms;

namespace Core
{
    public class RemoteDataDao
    {
        /// <summary>
        /// When true, LoadRawTickets returns the embedded sample ticket XML instead of calling the
        /// server.
        /// </summary>
        public Boolean Debug { get; set; }

        public RemoteDataDao()
        {
            
        }

        public RemoteDataDao(bool debug)
        {
            Debug = debug;
        }

        /// <summary>
        /// Posts to url as given; selectedevent is not read here. An empty or malformed response
        /// makes ParseXml throw, and the catch below turns that into a message box and an empty
        /// list.
        /// </summary>
        public IList<Ticket> LoadTickets(string url, string username, string password, Event selectedevent)
        {
            WebWorker worker = new WebWorker(url, username, password);
            string xmldata = worker.FetchRemoteData();
            try
            {
                var xdoc = ParseXml(xmldata);

                // Descendants matches ticket elements at any depth. The explicit string cast gives
                // null for a missing child element, so an absent field becomes null instead of
                // throwing.
                var tickets = (from item in xdoc.Descendants("ticket")
                        select
                            new Ticket
                                {
                                    Id = (string) item.Element("ticket_id"),
                                    TicketType = (string) item.Element("ticket_type"),
                                    FirstName = (string) item.Element("visitor_first_name"),
                                    Surname = (string) item.Element("visitor_last_name"),
                                    BirthYear = (string) item.Element("visitor_birth_year"),
                                }).ToList();
                return tickets;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Er is een fout opgetreden:\n"+ex.ToString());
            }
            return new List<Ticket>();
        }

        /// <summary>
        /// Returns the response text without parsing it. url is a format string whose {0} is
        /// replaced by the event id: a template ending in "/{0}" with Id "12" requests a URL ending
        /// in "/12".
        /// </summary>
        public string LoadRawTickets(string url, string username, string password, Event selectedevent)
        {
            if (Debug)
            {
                return Resources.TicketXml;          
            }

            url = string.Format(url, selectedevent.Id);
            
            WebWorker worker = new WebWorker(url, username, password);
            var data = worker.FetchRemoteData();

            // An empty or whitespace-only response becomes string.Empty. This includes the empty
            // string that WebWorker returns after a failed request.
            if (string.IsNullOrWhiteSpace(data))
            {
                return string.Empty;
            }

            return data;
        }

        public IList<Event> LoadEvents(string url, string username, string password)
        {
            WebWorker worker = new WebWorker(url, username, password);
            string xmldata = worker.FetchRemoteData();

            // FetchRemoteData also returns an empty string after showing its own error, so this
            // case yields an empty list without a second dialog.
            if (string.IsNullOrWhiteSpace(xmldata))
            {
                return new List<Event>();
            }

            try
            {
                var xdoc = ParseXml(xmldata);

                // Online is filled from the sold element, not from an element named online.
                var events = (from item in xdoc.Descendants("event")
                              select
                                  new Event
                                  {
                                      Id = (string)item.Element("event_id"),
                                      Name = (string)item.Element("name"),
                                      Date = (string)item.Element("date"),
                                      Online = (string)item.Element("sold"),
                                      Printed = (string)item.Element("printed")
                                  }).ToList();
                return events;
            }
            catch(Exception ex)
            {
                MessageBox.Show("Er is een fout opgetreden:\n" + ex.ToString());
            }
            return new List<Event>();
        }

        /// <summary>
        /// Reads the whole string and returns its root element; the reader is disposed once loading
        /// finishes.
        /// </summary>
        private static XElement ParseXml(string xml)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(xml), settings))
            {
                return XElement.Load(reader);
            }
        }
    }
}
