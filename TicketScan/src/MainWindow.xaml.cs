/*
 * Runs a WPF window for scanning tickets against a local SQLite database. It imports an XML ticket
 * list into the visitor and ticket_types tables, shows both in grids, and checks each 10-character
 * code entered in textBox1. A code is accepted when it is listed in visitor, or when its last five
 * characters match an HMAC-SHA256 signature of its first five, keyed by the ticket type its first
 * letter selects. A code with any scanHistory row is reported as already scanned; otherwise it is
 * recorded through TicketDao. After each scan a BackgroundWorker waits for the slider's delay,
 * then its completion handler moves the result to a second display and clears the input. One
 * connection, opened in the constructor, serves every query, and State carries the sort column,
 * direction and search mode between handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Security.Cryptography; 
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Media;
using System.Windows.Media;
using System.Data;

using System.Data.SQLite;
using Microsoft.Win32;
using System.Xml;
using System.Windows.Input;

using Core;

namespace TicketScan
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Cleared before grid refreshes, sorts and searches; the ticket grid itself is bound to
        /// lists returned by TicketDao.
        /// </summary>
        private readonly DataTable dtTicketsGridView = new DataTable();
        /// <summary>
        /// Holds the ticket_types rows loaded by FillDataGrid. It backs dataGridView2 and is the
        /// table the scan handler searches by first character to find a type's HMAC key and name.
        /// </summary>
        private readonly DataTable dtTicketTypesGridView = new DataTable();

        /// <summary>
        /// Staging set for an XML import. ImportData adds a "ticket" table to it, so Reset must run
        /// before the next import, because adding a table with the same name again throws.
        /// </summary>
        readonly DataSet dsImportedData = new DataSet();
        /// <summary>
        /// Staging set for the "event_ticket_type" rows of an import, reset between imports for the
        /// same reason.
        /// </summary>
        readonly DataSet dsTicketTypes = new DataSet();
        /// <summary>
        /// Single connection created by SetConnection and opened in the constructor; every command
        /// and the ticket-types adapter use it.
        /// </summary>
        private SQLiteConnection sqlCon;
        /// <summary>
        /// Replaced with a new adapter on each FillDataGrid call.
        /// </summary>
        private SQLiteDataAdapter dataAdapter;
 
        /// <summary>
        /// Full paths of the error and OK wave files in the executable's directory, assigned in the
        /// constructor.
        /// </summary>
        private readonly String errorSound = "";
        private readonly String okSound = "";
        /// <summary>
        /// Directory returned by GetExeDir, used to build the sound paths.
        /// </summary>
        private readonly String exeDir = "";
        /// <summary>
        /// Used only as a delay. DoWork sleeps for speed milliseconds and the completion handler
        /// then resets the scan box, so one run sets how long a result stays on screen.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Players for the two wave files; the scan handler plays one of them for each processed
        /// code.
        /// </summary>
        private readonly SoundPlayer sndPlayerOk;
        private readonly SoundPlayer sndPlayerError;

        /// <summary>
        /// Delay in milliseconds for the worker's sleep, set from slider1 whenever the slider value
        /// changes.
        /// </summary>
        private int speed;
        /// <summary>
        /// Ticket total: the visitor row count at start-up, or the number of ticket nodes after an
        /// import. It is shown in label_ticketTotalValue and used as the progress maximum.
        /// </summary>
        private int iNumberOfTickets;
        /// <summary>
        /// Counts scans marked in this session only. It starts at 0, goes up for each recorded scan
        /// or checked box, goes down for each unchecked box, and is shown in label13.
        /// </summary>
        private int iNumberScanned;

        /// <summary>
        /// HMAC key for the scan check, overwritten from the matched ticket-type row just before
        /// each signature is computed.
        /// </summary>
        private String mPassword = "secret";

        /// <summary>
        /// Data access used for the ticket grid, for recording scans and for search; created before
        /// InitializeComponent.
        /// </summary>
        public TicketDao TicketDao { get; set; }
        /// <summary>
        /// Shared sort and search state: the column and direction last chosen in the grid, the grid
        /// column itself, and whether the grid shows search results.
        /// </summary>
        public ApplicationState State { get; set; }

        public MainWindow()
        {
            // Any failure during start-up is written to textBox4 instead of stopping the window
            // from opening.
            try
            {
                TicketDao = new TicketDao();
                State = new ApplicationState();

                InitializeComponent();

                textBox1.Focus();
                // The connection must exist and be open before init_old_info, which runs its
                // queries straight away.
                SetConnection();
                sqlCon.Open();

                // Both worker handlers are attached once here; each scan then only calls
                // RunWorkerAsync.
                worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                worker.DoWork += backgroundWorker1_DoWork;

                // Restores counts, grids and the event name from whatever the database already
                // holds from an earlier session.
                init_old_info();

                exeDir = GetExeDir();

                errorSound = exeDir + "/error.wav";
                okSound = exeDir + "/OK.wav";

                sndPlayerError = new System.Media.SoundPlayer(errorSound);
                sndPlayerOk = new System.Media.SoundPlayer(okSound);
                            
            }
            catch (Exception ex)
            {
               textBox4.Text = ex.ToString();
            }
        }


        /// <summary>
        /// Counts visitor and scanHistory rows by reading every row, then shows the first metaData
        /// event name. With no visitor rows the grids are not filled and the totals stay untouched.
        /// With no scanHistory rows the progress bar keeps its current value.
        /// </summary>
        public void init_old_info()
        {
           
            SQLiteCommand cmd = sqlCon.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT * from visitor";
            SQLiteDataReader reader = cmd.ExecuteReader();
            int iCount = 0;
            if (reader.HasRows)
            {
                while (reader.Read())
                {
                    iCount++;                        
                }

                // At start-up FillDataGrid runs only here, so it also loads the ticket types that
                // the signature check needs.
                iNumberOfTickets = iCount;
                FillDataGrid();

                progressbar_ScanProgress.Maximum = iCount; 
                label_ticketTotalValue.Content = iCount.ToString();
                
            }
            reader.Close();

            SQLiteCommand cmd2 = sqlCon.CreateCommand();
            cmd2.CommandType = CommandType.Text;
            cmd2.CommandText = "SELECT * from scanHistory";
            SQLiteDataReader reader2 = cmd2.ExecuteReader();
            int iCount2 = 0;
            if (reader2.HasRows)
            {
                while (reader2.Read())
                {
                    iCount2++;                        
                }

                // The progress bar shows scanHistory rows against visitor rows, e.g. 40 of 250.
                progressbar_ScanProgress.Value = iCount2;
                label_number_scanned.Content = "( " + progressbar_ScanProgress.Value + " )";                                    
               
            }
            reader2.Close(); 

            SQLiteCommand cmd3 = sqlCon.CreateCommand();
            cmd3.CommandType = CommandType.Text;
            cmd3.CommandText = "SELECT eventName from metaData";
            SQLiteDataReader reader3 = cmd3.ExecuteReader();

            if (reader3.HasRows)
            {

                // Only the first metaData row is shown; ImportData inserts one row per import and
                // clearDB empties the table first.
                reader3.Read();

                label_eventNameValue.Content = reader3.GetString(0); 
            }
            reader3.Close();             
        }


        // Processes pending GUI updates; not used by this application.
        public void DoEvents()
        {
            // Pushes a nested dispatcher frame that ExitFrame ends once the queue reaches
            // Background priority, so higher-priority work runs first.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Dispatcher callback for DoEvents; ending the frame lets PushFrame return.
        /// </summary>
        public Object ExitFrame(Object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }


        /// <summary>
        /// Import-from-file button. The database and in-memory objects are emptied after
        /// confirmation and before the file dialog opens, so cancelling the dialog still leaves an
        /// empty database.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // first clean scan history
                MessageBoxResult result = System.Windows.MessageBox.Show("This resets your current scanhistory. Are you sure?", "message", MessageBoxButton.YesNo);

                if (result.ToString() == "Yes")
                {
                    clearDB();

                    cleanObjectsForImport();

                    OpenFileDialog fileDialog = new OpenFileDialog();

                    // Configure open file dialog box
                    fileDialog.DefaultExt = ".xml";
                    fileDialog.Filter = "Ticket database (.xml)|*.xml";

                    // Show open file dialog box
                    Nullable<bool> dialogResult = fileDialog.ShowDialog();

                    // Process open file dialog box results
                    if (dialogResult == true)
                    {
                        updateStatusLabel("Reading XML file");
                        string importFilename = fileDialog.FileName;

                        updateStatusLabel("importing tickets");
                        ImportData(importFilename);
                    }
                }
            }
            catch (Exception ex)
            {
               textBox4.Text = ex.ToString();
            }
        }

        /// <summary>
        /// Opens the file and hands the stream to the stream overload; the using block closes the
        /// file once the import returns.
        /// </summary>
        private void ImportData(string file)
        {
            using (FileStream streamReader = new FileStream(file, FileMode.Open))
            {
                ImportData(streamReader);
            }
        }

        /// <summary>
        /// Parses the XML, stores the event name in metaData, the ticket types in ticket_types and
        /// the tickets in visitor, then refreshes the grids. It expects /ticketscan/metadata/event,
        /// /ticketscan/metadata/event_ticket_types and /ticketscan/tickets. A missing event element
        /// leaves a null node whose InnerText throws, and the outer catch reports this in a message
        /// box.
        /// </summary>
        private void ImportData(Stream fsReadImport)
        {
            try
            {
                 // Now create XML document object and load xml file
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities referenced by
                // the file.
                doc.XmlResolver = null;
                doc.Load(fsReadImport);

                var ticketEvent = doc.SelectSingleNode("/ticketscan/metadata/event");
                var ticketEventTypes = doc.SelectSingleNode("/ticketscan/metadata/event_ticket_types");
                var node = doc.SelectSingleNode("/ticketscan/tickets");

                label_eventNameValue.Content =  ticketEvent.InnerText;

                // The event name is written on its own, outside the two transactions below, so it
                // stays even if they roll back.
                SQLiteCommand insertCommand = sqlCon.CreateCommand();
                insertCommand.CommandText = "INSERT INTO metaData(eventName) VALUES (@event)";
                insertCommand.Parameters.AddWithValue("@event", ticketEvent.InnerText);
                insertCommand.ExecuteNonQuery(); 

                XmlNodeReader nr = new XmlNodeReader(ticketEventTypes);
                XmlTextReader reader = new XmlTextReader(fsReadImport);

                // Declaring the table and its string columns before ReadXml fixes the schema the
                // reader fills. This Add throws if the table is left over from a previous import,
                // which is why callers Reset the set first.
                dsTicketTypes.Tables.Add("event_ticket_type");                      
                dsTicketTypes.Tables["event_ticket_type"].Columns.Add("event_ticket_key", typeof(string));      //create fields in table for dataset
                dsTicketTypes.Tables["event_ticket_type"].Columns.Add("event_ticket_name", typeof(string));
                dsTicketTypes.Tables["event_ticket_type"].Columns.Add("event_ticket_id", typeof(string));
                dsTicketTypes.Tables["event_ticket_type"].Columns.Add("event_ticket_char", typeof(string));              

                // Only the event_ticket_types subtree is read, through the node reader over that
                // element.
                dsTicketTypes.ReadXml(nr);                                                         //read the ticket type nodes into datatable

                    SQLiteCommand insertCommand2 = sqlCon.CreateCommand();

                    insertCommand2.CommandType = CommandType.Text;

                    insertCommand2.CommandText = "INSERT INTO ticket_types (event_ticket_id,event_ticket_name,event_ticket_key,event_ticket_char) VALUES(@event_ticket_id,@event_ticket_name,@event_ticket_key,@event_ticket_char)";

                    // All ticket-type inserts commit together. On failure they are rolled back and
                    // the error is shown in textBox4, but the import carries on with the tickets.
                    SQLiteTransaction myTransaction = sqlCon.BeginTransaction();
                    try
                    {

                        // now read every row in the datatable and add to the db
                        foreach (System.Data.DataRow r in dsTicketTypes.Tables["event_ticket_type"].Rows)
                        {
                            insertCommand2.Parameters.AddWithValue("@event_ticket_key", r["event_ticket_key"]);
                            insertCommand2.Parameters.AddWithValue("@event_ticket_name", r["event_ticket_name"]);
                            insertCommand2.Parameters.AddWithValue("@event_ticket_id", r["event_ticket_id"]);
                            insertCommand2.Parameters.AddWithValue("@event_ticket_char", r["event_ticket_char"]);

                            // Execute the query
                            insertCommand2.ExecuteNonQuery();
                            // AddWithValue appends, so the parameters are cleared after each row,
                            // letting the same command run for the next one.
                            insertCommand2.Parameters.Clear();
                        }

                        myTransaction.Commit();

                    }
                    catch (Exception e)
                    {
                        myTransaction.Rollback();

                        textBox4.Text = e.ToString();
                    }

                    XmlNodeReader nr2 = new XmlNodeReader(node);

                    // Each child node of the tickets element counts as one ticket; e.g. 250 ticket
                    // elements give a total and progress maximum of 250.
                    iNumberOfTickets = node.ChildNodes.Count;

                    progressbar_ScanProgress.Maximum = iNumberOfTickets;

                    dsImportedData.Tables.Add("ticket");                      //add new datatable named ticket
                    dsImportedData.Tables["ticket"].Columns.Add("ticket_id", typeof(string));      //create fields in table for dataset
                    dsImportedData.Tables["ticket"].Columns.Add("ticket_type", typeof(string));
                    dsImportedData.Tables["ticket"].Columns.Add("visitor_first_name", typeof(string));
                    dsImportedData.Tables["ticket"].Columns.Add("visitor_last_name", typeof(string));
                    dsImportedData.Tables["ticket"].Columns.Add("gender", typeof(string));
                    dsImportedData.Tables["ticket"].Columns.Add("visitor_birth_year", typeof(string));
                    dsImportedData.Tables["ticket"].Columns.Add("scanned", typeof(bool));

                    dsImportedData.ReadXml(nr2);                                                         //read the ticket nodes into datatable

                    //Close them when done with them
                    reader.Close();
                    nr.Close();

                    updateStatusLabel("Filling database");

                    // The same command object is reused for visitor rows with new SQL; its
                    // parameter list is already empty after the loop above.
                    insertCommand2.CommandType = CommandType.Text;

                    insertCommand2.CommandText = "INSERT INTO visitor (firstName,lastName,gender,age,ticket_id, ticket_type) VALUES(@firstName,@lastName,@gender,@age,@ticket_id,@ticket_type)";

                    // Unlike the ticket types, a failing visitor insert rolls back every visitor
                    // row and is rethrown, so the outer catch shows a message box and FillDataGrid
                    // is skipped.
                    SQLiteTransaction myTransaction2 = sqlCon.BeginTransaction();
                    try
                    {

                        // now read every row in the datatable and add to the db
                        foreach (System.Data.DataRow r in dsImportedData.Tables["ticket"].Rows)
                        {
                            insertCommand2.Parameters.AddWithValue("@firstName", r["visitor_first_name"]);
                            insertCommand2.Parameters.AddWithValue("@lastName", r["visitor_last_name"]);
                            insertCommand2.Parameters.AddWithValue("@gender", r["gender"]);
                            // The XML birth year is stored unchanged in the age column.
                            insertCommand2.Parameters.AddWithValue("@age", r["visitor_birth_year"]);
                            insertCommand2.Parameters.AddWithValue("@ticket_id", r["ticket_id"]);
                            insertCommand2.Parameters.AddWithValue("@ticket_type", r["ticket_type"]);

                            // Execute the query
                            insertCommand2.ExecuteNonQuery();
                            insertCommand2.Parameters.Clear();
                        }

                        myTransaction2.Commit();

                    }
                    catch (Exception e)
                    {
                        myTransaction2.Rollback();

                        textBox4.Text = e.ToString();

                        throw new Exception(e.ToString());
                    }

                    FillDataGrid();
            }
            catch (Exception ex)
            {
                
                MessageBox.Show("Error importing data: " + ex.ToString());
            }
        }

        /// <summary>
        /// Rebinds dataGridView1 to TicketDao's ticket list in the current sort, reloads
        /// ticket_types into dtTicketTypesGridView for dataGridView2, and updates the total label.
        /// The scan handler looks up HMAC keys in dtTicketTypesGridView, so changes to ticket_types
        /// only affect scanning after this runs. Errors go to textBox4 and to a message box.
        /// </summary>
        private void FillDataGrid()
        {
            try
            {
                updateStatusLabel("Updating view");

                List<Ticket> locatedTickets = TicketDao.AvailableTickets(State.CurrentSortColumn, State.SortAscending);

                dataGridView1.ItemsSource = null;
                dataGridView1.ItemsSource = locatedTickets;                

                // Restores the sort arrow on the remembered column from State.SortAscending.
                if (State.SortingColumn != null)
                {
                    State.SortingColumn.SortDirection = State.SortAscending ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending;
                }

                // Fill adds rows to the table, so it is cleared first to keep the previous load
                // from staying alongside the new one.
                dtTicketTypesGridView.Clear();

                string Query = "SELECT * FROM ticket_types";

               dataAdapter = new SQLiteDataAdapter(Query, sqlCon);   //create adapter object        
                
                //Populate DataTable from your Database, create dataset               
                dataAdapter.Fill(dtTicketTypesGridView);

                // The DataTable exposes its default view through IListSource, and that list is
                // what dataGridView2 binds to.
                IList datalist = ((IListSource)this.dtTicketTypesGridView).GetList();
                dataGridView2.ItemsSource = null;
                dataGridView2.ItemsSource = datalist;

                label_ticketTotalValue.Content = iNumberOfTickets.ToString();
                updateStatusLabel("Import succesfull");
            }
            catch (Exception ex)
            {
                textBox4.Text = ex.ToString();
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// CodeBase is a file URI. GetDirectoryName drops the assembly's file name, and
        /// Uri.LocalPath turns the remaining URI back into a local directory path.
        /// </summary>
        private static string GetExeDir()
        {
            Assembly a = Assembly.GetExecutingAssembly();

            string exeDir = Path.GetDirectoryName(a.CodeBase);
            Uri localPath = new Uri(exeDir);

            return localPath.LocalPath;
        }

        /// <summary>
        /// Runs on every change to the scan box but acts only when the text is exactly 10
        /// characters. It checks the signature, looks the code up in visitor and scanHistory, shows
        /// red or green with a sound, records a first scan, and starts the display delay.
        /// </summary>
        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (textBox1.Text.Length == 10)
                {
                    // set ticket to upper case
                    string ticketCode = textBox1.Text.ToUpper();

                    // check crypto
                    string search = "";
                    DataRow[] result;

                    Boolean bCryptoChecked = false;

                    String visitorType = "";

                    // get first character of scan and search condition

                    String first_char = "";
                    // Only a code starting with a letter can be checked by signature; any other
                    // code relies on the database lookup alone.
                    String pattern = "^[a-zA-Z]$";

                    first_char = ticketCode.Substring(0, 1);

                    // perform regex 
                    if (System.Text.RegularExpressions.Regex.IsMatch(first_char, pattern))
                    {
                        // first verify column existance
                        if (dtTicketTypesGridView.Columns.Contains("event_ticket_char") == true)
                        {
                            //  then create search
                            search = "event_ticket_char = '" + first_char + "'";

                            result = dtTicketTypesGridView.Select(search);

                            if (result.Length > 0)
                            {
                                // Columns are taken by position from SELECT * FROM ticket_types:
                                // index 2 is the HMAC key, and index 1 is the visitor type shown
                                // and stored for a signature-only ticket.
                                mPassword = (string)result[0].ItemArray[2];
                                visitorType = (string)result[0].ItemArray[1];

                                
                                // The first five characters are the signed part; the last five
                                // must equal the signature derived from them.
                                string hashpart = ticketCode.Substring(0, 5);

                                byte[] message = new byte[hashpart.Length];
                                Encoding.ASCII.GetBytes(hashpart.ToCharArray(), 0, hashpart.Length, message, 0);

                                byte[] password = new byte[mPassword.Length];
                                Encoding.ASCII.GetBytes(mPassword.ToCharArray(), 0, mPassword.Length, password, 0);

                                // The key and the message are the ASCII bytes of the key text and
                                // of the signed part.
                                HMACSHA256 myhmacsha256 = new HMACSHA256(password);
                                byte[] hashValue = myhmacsha256.ComputeHash(message);

                                String hash_out = String.Empty;
                                // Hash holds the last computed hash, the same bytes as hashValue,
                                // written out here as lowercase hex.
                                for (int i = 0; i < myhmacsha256.Hash.Length; i++)
                                {
                                    hash_out += myhmacsha256.Hash[i].ToString("x2");
                                }

                                // Only the first five hex digits are kept, which is 20 bits of the
                                // 256-bit HMAC.
                                hash_out = hash_out.Substring(0, 5);

                                // The six hex letters and the digit 0 are swapped for other
                                // letters. None of the replacement letters is replaced again by a
                                // later call, so the order of these calls does not change the
                                // result. For example, hex "0a3f9" becomes "zv3l9".
                                StringBuilder sb = new StringBuilder(hash_out);

                                sb.Replace('a', 'v');
                                sb.Replace('b', 'r');
                                sb.Replace('c', 't');
                                sb.Replace('d', 'j');
                                sb.Replace('e', 's');
                                sb.Replace('f', 'l');
                                sb.Replace('0', 'z');

                                // For example, "ABCDE" + "zv3l9" gives "ABCDEzv3l9". It matches a
                                // scanned "ABCDEZV3L9" because both sides are upper-cased before
                                // comparing.
                                String signedCode = hashpart + sb;

                                if (signedCode.ToUpper() == ticketCode.ToUpper())
                                    {
                                        // label7 shows the outcome of the signature check.
                                        bCryptoChecked = true; label7.Content = "crypto-t";
                                    }
                                    else
                                    {
                                        bCryptoChecked = false; label7.Content = "crypto-f";
                                    }
                                

                            }
                        }
                    }

                    // Perform search, first sql
                    SQLiteCommand cmd = sqlCon.CreateCommand();

                    cmd.CommandType = CommandType.Text;
                    // The visitor lookup runs whatever the signature result was; bRowAvailable
                    // keeps the outcome after the reader closes.
                    cmd.CommandText = "SELECT ticket_type from visitor WHERE ticket_id = @ticket_id";
                    cmd.Parameters.AddWithValue("@ticket_id", ticketCode);
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    Boolean bRowAvailable = reader.HasRows;

                    // A ticket is accepted when it is listed in visitor or, failing that, carries
                    // a valid signature.
                    if (reader.HasRows || bCryptoChecked == true)
                    {
                        // generate scan result
                        if (reader.HasRows)
                        {
                            reader.Read();
                            // A listed ticket shows its stored type; a signature-only ticket shows
                            // the type name from ticket_types.
                            label_scanResult.Content = reader.GetString(0);
                            label8.Content = "Search";
                        }
                        else
                            label_scanResult.Content = visitorType;

                        reader.Close();


                        // continue 

                        cmd.CommandText = "SELECT timestamp from scanHistory WHERE ticket_id=@ticket_id";
                        cmd.Parameters.AddWithValue("@ticket_id", ticketCode);
                        SQLiteDataReader reader2 = cmd.ExecuteReader();

                        // Any row in scanHistory means this ticket was already scanned. Only the
                        // first history row is read, so the error sound plays and the display timer
                        // starts once however often the ticket was scanned.
                        if (reader2.HasRows)
                        {
                            if (reader2.Read())
                            {
                                // set red
                                sndPlayerError.Play();

                                label6.Content = "";
                                // The box stays read-only until the worker's completion handler
                                // clears it, so no new code can be entered while a result is on
                                // screen.
                                textBox1.IsReadOnly = true;

                                border1.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
                                textBox1.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
                                textBox1.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);

                                DateTime timeScanned = reader2.GetDateTime(0);

                                DateTime now = DateTime.Now;
                                
                                TimeSpan elapsed = now.Subtract(timeScanned);

                                // Adding the elapsed span to DateTime.MinValue lets the HH, mm and
                                // ss formats print its parts. For example, 2 h 30 min gives "02"
                                // and "30", and the regex strips the leading zero to give "2".
                                DateTime dateresult = DateTime.MinValue.Add(elapsed);

                                String time = "";
                                // The text depends on whether more than an hour and more than a
                                // minute have passed. For example, 2.5 hours gives hours and
                                // minutes, 10 minutes gives minutes only, and 45 seconds gives
                                // seconds.
                                if ((elapsed.TotalHours > 1) && (elapsed.TotalMinutes > 1))
                                    time = time + Regex.Replace(dateresult.ToString("HH"), "^0", "") + " uur en " + Regex.Replace(dateresult.ToString("mm"), "^0", "") + " minuten geleden";

                                if ((elapsed.TotalHours > 1) && (elapsed.TotalMinutes < 1))
                                    time = time + Regex.Replace(dateresult.ToString("HH"), "^0", "") + "uur geleden";

                                if ((elapsed.TotalHours < 1) && (elapsed.TotalMinutes > 1))
                                    time = time + Regex.Replace(dateresult.ToString("mm"), "^0", "") + " minuten geleden";

                                if ((elapsed.TotalHours < 1) && (elapsed.TotalMinutes < 1))
                                    time = time + Regex.Replace(dateresult.ToString("ss"), "^0", "") + " seconden geleden";

                                label_scanResult.Content = "Ticket al gescand!";
                                label_scanResult_time.Content = "( " + time + " )";

                                
                                // Starts the display delay; when it ends, this result moves to the
                                // previous-scan display.
                                worker.RunWorkerAsync();
                            }
                            reader2.Close();
                        }
                        else
                        {
                            reader2.Close();
                            // set green
                            sndPlayerOk.Play();

                            textBox1.IsReadOnly = true;

                            // A first scan turns the box green and plays the OK sound before the
                            // scan is recorded.
                            border1.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 199, 25));
                            textBox1.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 199, 25));
                            textBox1.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 199, 25));

                            worker.RunWorkerAsync();

                            // A ticket listed in visitor is marked scanned. A signature-only
                            // ticket is created through TicketDao with its type and marked scanned
                            // at once.
                            if (bRowAvailable == true)
                            {
                                // UPDATE EXISTING RECORD

                                if (TicketDao.ScanTicket(textBox1.Text.ToUpper(), true))
                                {
                                    label13.Content = ++iNumberScanned;
                                }
                                else
                                {
                                    MessageBox.Show("Unable to update ticket as scanned, set to scanned manually");
                                }
   
                            }
                            else if (bCryptoChecked == true)
                            {
                                if (TicketDao.CreateTicket(textBox1.Text.ToUpper(), true, visitorType))
                                {
                                    label13.Content = ++iNumberScanned;
                                }
                                else
                                {
                                    MessageBox.Show("Unable to update ticket as scanned, set to scanned manually");
                                }
                            }
                        }
                    }
                    else
                    {
                        // set red
                        sndPlayerError.Play();

                        label6.Content = "";
                        textBox1.IsReadOnly = true;

                        border1.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
                        textBox1.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
                        textBox1.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);

                        // The code is neither listed nor validly signed.
                        label_scanResult.Content = "Ticket niet gevonden!";
                        label_scanResult_time.Content = "(ticketcode goed overgenomen?)";



                        // The same delay runs for a rejected code, so the result clears on the
                        // same timing as any other scan.
                        worker.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors in the scan handling are written to textBox4.
                textBox4.Text = ex.ToString();
            }

        }

        /// <summary>
        /// Resets the in-memory tables and the whole display to a blank state before an import or
        /// reload. Reset removes the import tables, which ImportData then adds again.
        /// </summary>
        private void cleanObjectsForImport()
        {
            try
            {
                if (dtTicketsGridView.Rows.Count > 0)
                {
                    dtTicketsGridView.Clear();
                }

                if (dtTicketTypesGridView.Rows.Count > 0)
                {
                    dtTicketTypesGridView.Clear();
                }

                if (dsImportedData.Tables.Count > 0)
                {
                    dsImportedData.Reset();
                }

                if (dsTicketTypes.Tables.Count > 0)
                {
                    dsTicketTypes.Reset();
                }

                dataGridView1.ItemsSource = null;

                // init values
                progressbar_ScanProgress.Value = 0;

                label_ticketTotalValue.Content = 0;
                label_scanResult.Content = "";
                label1.Content = "";
                label9.Content = "";
                label_number_scanned.Content = "";

                label_eventNameValue.Content = "";

                // White is the idle colour, which the worker's completion handler also restores
                // after every scan.
                border1.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                textBox1.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                textBox1.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.White);

                textBox1.Clear();

                textBox1.IsReadOnly = false;


                // These greys are the idle colours of the previous-scan display.
                border4.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 232, 232));
                border4.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(95, 105, 105));
                textBox2.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 232, 232));
                textBox2.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 232, 232));

                textBox2.Clear();

            }
            catch (Exception ex)
            {
                textBox4.Text = ex.ToString();
            }
        }

        private void updateStatusLabel(string statusText)
        {
            statusLabel.Content = statusText;
        }

        /// <summary>
        /// Empties visitor, metaData, scanHistory, statistics and ticket_types in that order, as
        /// separate statements without a transaction. The first failure stops the remaining deletes
        /// and is written to textBox4; WHERE 1=1 matches every row.
        /// </summary>
        private void clearDB()
        {
            try
            {
                SQLiteCommand cmd = sqlCon.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "DELETE FROM visitor WHERE 1=1";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE FROM metaData WHERE 1=1";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE FROM scanHistory WHERE 1=1";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE FROM statistics WHERE 1=1";
                cmd.ExecuteNonQuery();


                cmd.CommandText = "DELETE FROM ticket_types WHERE 1=1";
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                textBox4.Text = ex.ToString();
            }
        }

        /// <summary>
        /// ticketScan.s3db is resolved against the process's working directory. FailIfMissing makes
        /// Open throw instead of creating an empty database; the constructor does the opening.
        /// </summary>
        private void SetConnection()
        {
            sqlCon = new SQLiteConnection("Data Source=ticketScan.s3db;Version=3;New=False;Compress=True;FailIfMissing=True");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Shows the ticket tab and refreshes both grids from the database.
        /// </summary>
        private void button4_Click(object sender, RoutedEventArgs e)
        {
            ApplicationTabControl.SelectedIndex = 1;

            //// first clean data
            dtTicketsGridView.Clear();

            FillDataGrid();
        }


        private void OnScanButtonClick(object sender, RoutedEventArgs e)
        {
            // switch to tab
            ApplicationTabControl.SelectedIndex = 0;

            // set focus
            textBox1.UpdateLayout();

            // Focus is queued on the dispatcher so it runs after the tab switch has been
            // processed.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                textBox1.Focus();
            }));
        }

        /// <summary>
        /// Runs on a worker thread and only waits; all UI work happens in the completion handler.
        /// With speed at 0 it finishes at once.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(speed);
        }

        /// <summary>
        /// Runs on the UI thread after the delay. It copies the current code, colours and result
        /// texts to the previous-scan display (textBox2, border4, label1, label9), then clears and
        /// unlocks the scan box for the next code.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // recolor some components
            try
            {

                // update changes that were faded out
                textBox2.Text = textBox1.Text.ToUpper();


                // border4 and textBox2 end up with the current red or green backgrounds of the
                // scan display.
                border4.Background = border1.BorderBrush;
                border4.Background = border1.Background;
                textBox2.Background = textBox1.BorderBrush;
                textBox2.Background = textBox1.Background;

                label1.Content = label_scanResult.Content;
                label9.Content = label_scanResult_time.Content;


                border1.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                textBox1.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                textBox1.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.White);

                textBox1.Clear();

                textBox1.IsReadOnly = false;
                textBox1.Focus();


                label_scanResult.Content = "";
                label_scanResult_time.Content = "";
            }
            catch (Exception ex)
            {
                textBox4.Text = ex.ToString();
            }
        }

        /// <summary>
        /// Clears the in-memory state and display, then reloads the grids from the database without
        /// changing stored data.
        /// </summary>
        private void OnReloadButtonClick(object sender, RoutedEventArgs e)
        {
            // first clean data
            cleanObjectsForImport();

            FillDataGrid();
        }


        /// <summary>
        /// Switches to the third tab.
        /// </summary>
        private void button7_Click(object sender, RoutedEventArgs e)
        {
            ApplicationTabControl.SelectedIndex = 2;
        }

        /// <summary>
        /// Switches to the second tab.
        /// </summary>
        private void button10_Click(object sender, RoutedEventArgs e)
        {
            ApplicationTabControl.SelectedIndex = 1;
        }

        /// <summary>
        /// Switches to the third tab.
        /// </summary>
        private void button8_Click(object sender, RoutedEventArgs e)
        {
            ApplicationTabControl.SelectedIndex = 2;
        }

        /// <summary>
        /// Downloads ticket data through DownloadDialog and imports it via a temporary file. The
        /// dialog opens whatever the user answers; only Yes clears the database and in-memory
        /// objects first.
        /// </summary>
        private void OnFetchRemoteData(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = System.Windows.MessageBox.Show("This resets your current scanhistory. Are you sure?", "message", MessageBoxButton.YesNo);
            if (result.ToString() == "Yes")
            {
                clearDB();
                cleanObjectsForImport();
            }

            DownloadDialog dialog = new DownloadDialog();
            dialog.Accepted += (obj, args) =>
            {
                try
                {
                    // GetTempFileName creates an empty file with a unique name, which is then
                    // overwritten with the downloaded text.
                    String tempFile = System.IO.Path.GetTempFileName();

                    // Write the file
                    using (StreamWriter streamWriter = new StreamWriter(tempFile))
                    {
                        streamWriter.WriteLine(dialog.TicketData);
                    }

                    dtTicketsGridView.Clear();
                    dataGridView1.ItemsSource = null;
                    // The datasets are Reset here on every path, so ImportData can add its tables
                    // again even when the user answered No above.
                    dsImportedData.Reset();
                    dsTicketTypes.Reset();

                    // ImportData reports parse and insert errors itself, so the temporary file is
                    // still deleted after such failures.
                    ImportData(tempFile);
                    File.Delete(tempFile);

                } catch (Exception ex)
                {
                    MessageBox.Show("There was an error sorting the data: " + ex.ToString());
                }

            };

            dialog.ShowDialog();
        }

        /// <summary>
        /// Replaces the grid's own sort with a database query. The clicked header text is passed to
        /// TicketDao as the column name, and the query runs in the opposite direction to the
        /// column's current one.
        /// </summary>
        private void OnDataSorted(object sender, DataGridSortingEventArgs e)
        {
            // A click on a different column forgets the remembered one; a click on the same column
            // keeps its arrow in step.
            if (State.SortingColumn != null)
            {
                if (State.SortingColumn == e.Column)
                {
                    State.SortingColumn.SortDirection = e.Column.SortDirection;
                }
                else
                {
                    State.SortingColumn = null;
                }
            }

            String columnName = e.Column.Header as String;

            System.ComponentModel.ListSortDirection? direction = e.Column.SortDirection;
            bool isAscending = true;

            if (dtTicketsGridView.Rows.Count > 0)
            {
                dtTicketsGridView.Clear();
            }

            // The grid turns the column's direction over only after this handler, so a column
            // that reads ascending here is about to be sorted descending.
            if (direction != null)
            {
                if (direction == System.ComponentModel.ListSortDirection.Ascending)
                {
                    isAscending = false;
                }
            }

            State.CurrentSortColumn = columnName;
            State.SortAscending = isAscending;
            State.SortingColumn = e.Column;

            try
            {
                List<Ticket> locatedTickets;
                // While a search is active, the sorted query repeats the search text.
                if (!State.Searching)
                {
                    locatedTickets = TicketDao.AvailableTickets(columnName, isAscending);
                }
                else
                {
                    locatedTickets = TicketDao.SearchTickets(SearchBox.Text, columnName, isAscending);
                }
                dataGridView1.ItemsSource = locatedTickets;
                // Putting back the direction from before the click lets the grid's own flip
                // produce the matching arrow. For example, Ascending here gives a descending query
                // and a Descending arrow after the flip.
                State.SortingColumn.SortDirection = direction;

                label_ticketTotalValue.Content = iNumberOfTickets.ToString();
            }
            catch (Exception exception)
            {
                MessageBox.Show("There was an error sorting the data: " + exception.ToString());
            }
        }

        /// <summary>
        /// The check box's CommandParameter carries the ticket id, and its new checked state is
        /// written through TicketDao.ScanTicket. On success both grids reload and the session
        /// counter moves up or down by one.
        /// </summary>
        private void OnTicketClicked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null) {
                return;
            }
            String ticketId = (String) checkBox.CommandParameter;
            bool isChecked = checkBox.IsChecked.GetValueOrDefault();
            if (TicketDao.ScanTicket(ticketId, isChecked))
            {
                dtTicketsGridView.Clear();
                FillDataGrid();

                if (isChecked) {
                    label13.Content = ++iNumberScanned;
                } else {
                    label13.Content = --iNumberScanned;
                }
            }
            else
            {
                MessageBox.Show("Unable to update ticket entry, ticket not found");
            }
        }


        /// <summary>
        /// Runs TicketDao.SearchTickets with the current sort and turns on search mode, so later
        /// sorts reuse the query. A blank or whitespace query returns without changing the grid or
        /// the mode.
        /// </summary>
        private void OnSearchClicked(object sender, RoutedEventArgs e)
        {
            if (dtTicketsGridView.Rows.Count > 0)
            {
                dtTicketsGridView.Clear();
            }

            try
            {
                String query = SearchBox.Text;

                bool isEmpty = string.IsNullOrWhiteSpace(query);
                if (isEmpty) {
                    return;
                }

                List<Ticket> locatedTickets = TicketDao.SearchTickets(query, State.CurrentSortColumn, State.SortAscending);
                dataGridView1.ItemsSource = null;
                dataGridView1.ItemsSource = locatedTickets;
                State.Searching = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error searching the data: " + ex.ToString());
            }
        }

        /// <summary>
        /// Leaves search mode and shows the full ticket list again.
        /// </summary>
        private void OnClearSearchClicked(object sender, RoutedEventArgs e)
        {
            SearchBox.Text = String.Empty;
            State.Searching = false;
            if (dtTicketsGridView.Rows.Count > 0)
            {
                dtTicketsGridView.Clear();
            }
            FillDataGrid();
        }


        private void OnGridUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }


        /// <summary>
        /// Pressing Enter in the search box runs the search; the search handler does not use its
        /// event args, so null is passed.
        /// </summary>
        private void OnSeachKeyChanged(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
            {

                OnSearchClicked(sender, null);
            }
        }

        /// <summary>
        /// The slider value, cut to whole milliseconds, becomes how long each result stays on
        /// screen. Focus goes back to the scan box so the next code lands there.
        /// </summary>
        private void slider1_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            speed = (int)slider1.Value;
            textBox1.Focus();
        }

        /// <summary>
        /// Clears the database and display after confirmation, without importing anything.
        /// </summary>
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            // first clean scan history
            MessageBoxResult result = System.Windows.MessageBox.Show("This resets your current scanhistory. Are you sure?", "message", MessageBoxButton.YesNo);

            if (result.ToString() == "Yes")
            {
                clearDB();
                cleanObjectsForImport();

            }
        }
    }
}
