using System;
using System.Windows;

using Core;

namespace TicketScan
{
    /// <summary>
    /// Loads the events from the ticket server and downloads the tickets of the chosen one. The
    /// downloaded text is handed to the owner through TicketData when Accepted is raised.
    /// </summary>
    public partial class DownloadDialog : Window
    {
        public event EventHandler Accepted;

        public String TicketData { get; set; }

        public DownloadDialog()
        {
            InitializeComponent();
        }

        private void OnLoadEventsClicked(object sender, RoutedEventArgs e)
        {
            eventsGrid.ItemsSource = new RemoteDataDao().LoadEvents(eventsUrlBox.Text, usernameBox.Text, passwordBox.Password);
        }

        private void OnDownloadClicked(object sender, RoutedEventArgs e)
        {
            Event selectedEvent = eventsGrid.SelectedItem as Event;
            if (selectedEvent == null)
            {
                MessageBox.Show("Select an event first.");
                return;
            }

            // The tickets URL holds {0}, where LoadRawTickets puts the event id.
            TicketData = new RemoteDataDao().LoadRawTickets(ticketsUrlBox.Text, usernameBox.Text, passwordBox.Password, selectedEvent);
            if (string.IsNullOrEmpty(TicketData))
            {
                MessageBox.Show("No tickets were downloaded for this event.");
                return;
            }

            if (Accepted != null)
            {
                Accepted(this, EventArgs.Empty);
            }

            Close();
        }
    }
}
