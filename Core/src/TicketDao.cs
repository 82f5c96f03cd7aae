/*
 * Reads and updates the local SQLite ticket store. The visitor table holds one row per ticket, and
 * scanHistory holds scan timestamps linked to it by ticket_id. Every public method opens its own
 * connection from ConnectionString, so calls share no open state and need no particular order.
 * Writes that touch both tables run in one transaction, so a failure in the second step rolls back
 * the first. The three list methods take their SQL from Resources, fill Ticket objects through
 * ReadValue and ReadDateAsString, and order rows by a column chosen through BuildSortColumn.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;

namespace Core
{
    public class TicketDao
    {
        string ConnectionString { get; set; }
        public TicketDao()
        {
            // FailIfMissing=True makes Open fail when ticketScan.s3db does not exist, so this
            // method never creates the file. The relative path is resolved against the process
            // working directory.
            ConnectionString = "Data Source=ticketScan.s3db;Version=3;New=False;Compress=True;FailIfMissing=True";   
        }

        /// <summary>
        /// Inserts a visitor row and, when scanned is true, a matching scanHistory row, both inside
        /// one transaction. It rolls back and returns false when the visitor insert affects no
        /// rows. Otherwise the result comes from the last statement run.
        /// </summary>
        public bool CreateTicket(String ticketId, bool scanned, String ticketType)
        {
            int rows;
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                using (SQLiteTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                using (SQLiteCommand cmd = new SQLiteCommand("insert into visitor(scanned, ticket_id, ticket_type) values(@Scanned, @TicketID, @TicketType)",conn))
                {
                    cmd.Parameters.AddWithValue("TicketID", ticketId);
                    // Scanned is stored as 1 or 0, and the readers below treat any stored value
                    // above 0 as scanned.
                    cmd.Parameters.AddWithValue("Scanned", (scanned == true ? 1 : 0));
                    cmd.Parameters.AddWithValue("TicketType", ticketType);

                    rows = cmd.ExecuteNonQuery();
                }
                // This is checked before the history insert, so a visitor insert that affects no
                // rows never leaves a lone history row behind.
                if(rows <=0)
                {
                    transaction.Rollback();
                    return false;
                }
                
                if (scanned == true)
                {
                    // actionId is left null because the ticket queries join only history rows
                    // whose actionid is null. A row with an action id would not appear as the scan
                    // time.
                    using (SQLiteCommand cmdHist = new SQLiteCommand("INSERT INTO scanHistory (timestamp, ticket_id, actionId) VALUES (@TimeScanned, @TicketID, null)", conn))
                    {
                        cmdHist.Parameters.AddWithValue("TicketID", ticketId);
                        cmdHist.Parameters.AddWithValue("TimeScanned", DateTime.Now);
                        rows = cmdHist.ExecuteNonQuery();
                    }
                }

                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        // Any exception undoes every insert made so far before rethrowing, so a
                        // visitor row is never kept without the history row written with it.
                        transaction.Rollback();
                        throw;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
                conn.Close();
            }
            // rows holds the history insert count when scanned is true, and the visitor insert
            // count otherwise.
            return rows > 0;
        }

        /// <summary>
        /// Scans the ticket.
        /// </summary>
        /// <param name="ticketId">The ticket Id.</param>
        /// <param name="scanned">if set to <c>true</c> [scanned].</param>
        /// <returns></returns>
        public bool ScanTicket(String ticketId, bool scanned)
        {
            // Holds the count from the last statement executed, which becomes the return value.
            int rows;
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                using (SQLiteTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand("update visitor set scanned = @Scanned where ticket_id = @TicketID", conn))
                        {
                            cmd.Parameters.AddWithValue("TicketID", ticketId);
                            cmd.Parameters.AddWithValue("Scanned", (scanned == true ? 1 : 0));
                            rows = cmd.ExecuteNonQuery();
                        }

                        // No visitor row has this ticket_id, so nothing changes and false is
                        // returned without touching scanHistory.
                        if (rows <= 0)
                        {
                            transaction.Rollback();
                            return false;
                        }

                        // Each scan adds another history row. A ticket scanned twice therefore has
                        // two rows and appears twice in the joined list queries.
                        if (scanned == true)
                        {
                            using (SQLiteCommand cmdHist = new SQLiteCommand("INSERT INTO scanHistory (timestamp, ticket_id, actionId) VALUES (@TimeScanned, @TicketID, null)", conn))
                            {
                                cmdHist.Parameters.AddWithValue("TicketID", ticketId);
                                cmdHist.Parameters.AddWithValue("TimeScanned", DateTime.Now);
                                rows = cmdHist.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // Unscanning removes every history row for the ticket. If there were
                            // none, rows is 0 and the method returns false even though the visitor
                            // update was committed.
                            using (SQLiteCommand removeCmdHist = new SQLiteCommand("delete from scanHistory where ticket_id = @TicketID", conn))
                            {
                                removeCmdHist.Parameters.AddWithValue("TicketID", ticketId);
                                rows = removeCmdHist.ExecuteNonQuery();
                            }
                        }

                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        transaction.Rollback();
                        throw;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
                conn.Close();
            }
            return rows > 0;
        }

        /// <summary>
        /// Empties scanHistory without a transaction and leaves visitor.scanned unchanged. The
        /// result is true whenever the delete runs, because ExecuteNonQuery reports 0 for a table
        /// that is already empty. A failure throws rather than returning false.
        /// </summary>
        public bool ClearScanHistory()
        {
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                using (SQLiteCommand removeCmdHist = new SQLiteCommand("delete from scanHistory", conn))
                {
                    int rows = removeCmdHist.ExecuteNonQuery();

                    return rows >= 0;
                }
            }
        }

        /// <summary>
        /// Availables the tickets.
        /// </summary>
        /// <returns></returns>
        public List<Ticket> AvailableTickets()
        {
            var tickets = new List<Ticket>();

            // Runs the query without ordering. The LEFT JOIN keeps tickets that have no history
            // row; their timestamp is NULL and becomes an empty DateScanned.
            var sql = Resources.SelectTickets;

            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();

                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // BirthYear is read from the age column, and Scanned is true for
                                // any stored value above 0.
                                tickets.Add(new Ticket
                                {
                                    FirstName = ReadValue(reader, "firstName", string.Empty),
                                    Surname = ReadValue(reader, "lastName", string.Empty),
                                    Gender = ReadValue(reader, "gender", string.Empty),
                                    Id = ReadValue(reader, "ticket_id", string.Empty),
                                    TicketType = ReadValue(reader, "ticket_type", string.Empty),
                                    Scanned = ReadValue(reader, "scanned", 0) > 0,
                                    DateScanned = ReadDateAsString(reader, "timestamp", string.Empty),
                                    BirthYear = ReadValue(reader, "age", string.Empty),
                                });
                            }
                        }
                    }
                }
                conn.Close();
            }

            return tickets;
        }

        /// <summary>
        /// Availables the tickets.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="ascending">if set to <c>true</c> [ascending].</param>
        /// <returns></returns>
        public List<Ticket> AvailableTickets(String column, bool ascending)
        {
            var tickets = new List<Ticket>();

            // The format's {0} receives the ORDER BY text from BuildSortColumn. For example,
            // column "Age" with ascending false gives "v.age desc".
            string sql = string.Format(Resources.SelectTicketsWithOrder, BuildSortColumn(column, ascending));

            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();

                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                tickets.Add(new Ticket
                                {
                                    FirstName = ReadValue(reader, "firstName", string.Empty),
                                    Surname = ReadValue(reader, "lastName", string.Empty),
                                    Gender = ReadValue(reader, "gender", string.Empty),
                                    Id = ReadValue(reader, "ticket_id", string.Empty),
                                    TicketType = ReadValue(reader, "ticket_type", string.Empty),
                                    Scanned = ReadValue(reader, "scanned", 0) > 0,
                                    DateScanned = ReadDateAsString(reader, "timestamp", string.Empty),
                                    BirthYear = ReadValue(reader, "age", string.Empty),
                                });
                            }
                        }
                    }
                }
                conn.Close();
            }

            return tickets;
        }

        /// <summary>
        /// Builds the sort column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="ascending">if set to <c>true</c> [ascending].</param>
        /// <returns></returns>
        private static String BuildSortColumn(String column, bool ascending)
        {
            // The direction word is appended after a space, so the result always reads "column
            // asc" or "column desc".
            String ascdesc = " asc";
            if (ascending == false)
            {
                ascdesc = " desc";
            }

            // Maps the grid's column header text to a fixed SQL column, so only these identifiers
            // reach the ORDER BY clause. Matching is exact and case-sensitive, so "first name"
            // does not match "First name".
            switch (column)
            {
                case "First name":
                    return " v.firstName " + ascdesc;
                case "Last name":
                    return " v.lastName " + ascdesc;
                case "Gender":
                    return " v.gender " + ascdesc;
                case "Age":
                    return " v.age " + ascdesc;
                case "Ticket Id":
                    return " v.ticket_id " + ascdesc;
                case "Ticket Type":
                    return " v.ticket_type " + ascdesc;
                case "Scanned":
                    return " v.scanned " + ascdesc;
                case "Date scanned":
                    // Sorting on the joined timestamp places tickets with no history row, whose
                    // value is NULL, together at one end.
                    return " s.timestamp " + ascdesc;
            }

            // Any other header, including null or empty, falls back to ticket id. For example,
            // "Name" with ascending true gives "v.ticket_id asc".
            return " v.ticket_id " + ascdesc;
        }

        /// <summary>
        /// Searches the tickets.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="column">The column.</param>
        /// <param name="ascending">if set to <c>true</c> [ascending].</param>
        /// <returns></returns>
        public List<Ticket> SearchTickets(string search, String column, bool ascending)
        {
            var tickets = new List<Ticket>();

            // {0} replaces the text inside each '%{0}%' pattern with ' || @Search || ', producing
            // '%' || @Search || '%'. The search text therefore enters as a bound parameter joined
            // into the LIKE pattern. {1} receives the ORDER BY text.
            string sql = string.Format(Resources.SearchTickets, "' || @Search || '", BuildSortColumn(column, ascending));

            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();

                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    // A null search becomes empty, and '%' || '' || '%' matches any non-null
                    // value. So an empty search returns every row with at least one searched
                    // column set. The characters % and _ in the search text still act as LIKE
                    // wildcards.
                    cmd.Parameters.AddWithValue("Search", search ?? string.Empty);

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                tickets.Add(new Ticket
                                {
                                    FirstName = ReadValue(reader, "firstName", string.Empty),
                                    Surname = ReadValue(reader, "lastName", string.Empty),
                                    Gender = ReadValue(reader, "gender", string.Empty),
                                    Id = ReadValue(reader, "ticket_id", string.Empty),
                                    TicketType = ReadValue(reader, "ticket_type", string.Empty),
                                    Scanned = ReadValue(reader, "scanned", 0) > 0,
                                    DateScanned = ReadDateAsString(reader, "timestamp", string.Empty),
                                    BirthYear = ReadValue(reader, "age", string.Empty),
                                });
                            }
                        }
                    }
                }
                conn.Close();
            }

            return tickets;
        }

        /// <summary>
        /// Reads the date as string.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="column">The column.</param>
        /// <param name="defaultvalue">The defaultvalue.</param>
        /// <returns></returns>
        public String ReadDateAsString(SQLiteDataReader reader, String column, String defaultvalue)
        {
            // find ordinal
            int ordinal = reader.GetOrdinal(column);

            // found it?
            if (ordinal < 0)
            {
                return defaultvalue;
            }

            // has a db value?
            if (reader.IsDBNull(ordinal) == true)
            {
                // A ticket with no joined history row has a NULL timestamp and gets the default,
                // which the list queries pass as an empty string.
                return defaultvalue;
            }

            string svalue = reader.GetString(ordinal);

            // The stored text is parsed with the current culture's rules, then rewritten as a
            // two-digit day and month, a four-digit year and a 24-hour time. Text that
            // DateTime.Parse cannot read throws FormatException.
            DateTime time = DateTime.Parse(svalue);
            return time.ToString("dd/MM/yyyy HH:mm:ss");
        }

        /// <summary>
        /// Reads the value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reader">The reader.</param>
        /// <param name="column">The column.</param>
        /// <param name="defaultvalue">The defaultvalue.</param>
        /// <returns></returns>
        public T ReadValue<T>(SQLiteDataReader reader, String column, T defaultvalue)
        {
            // find ordinal
            int ordinal = reader.GetOrdinal(column);

            // found it?
            if (ordinal < 0)
            {
                return defaultvalue;
            }

            // has a db value?
            if (reader.IsDBNull(ordinal) == true)
            {
                return defaultvalue;
            }

            // is this a value type?
            Type typeoft = typeof(T);
            if (typeoft.IsValueType)
            {
                // Value types are returned by unboxing the stored object, so T must match the
                // runtime type GetValue returns. Otherwise the cast throws InvalidCastException.
                return (T)reader.GetValue(ordinal);
            }

            // is it null or empty?
            T value = (T)reader.GetValue(ordinal);
            // For reference types, a null from GetValue falls back to the default. A stored value
            // of another type makes the cast above throw InvalidCastException.
            if (value == null)
            {
                return defaultvalue;
            }

            return value;
        }
    }
}
