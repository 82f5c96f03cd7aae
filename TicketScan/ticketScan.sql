-- Schema of ticketScan.s3db, the local ticket store: sqlite3 ticketScan.s3db < ticketScan.sql
CREATE TABLE visitor (ticket_id TEXT, ticket_type TEXT, scanned INT, firstName TEXT, lastName TEXT, gender TEXT, age TEXT);
CREATE TABLE scanHistory (timestamp DATETIME, ticket_id TEXT, actionId INT);
CREATE TABLE metaData (eventName TEXT);
CREATE TABLE statistics (id INTEGER);
CREATE TABLE ticket_types (event_ticket_id TEXT, event_ticket_name TEXT, event_ticket_key TEXT, event_ticket_char TEXT);
