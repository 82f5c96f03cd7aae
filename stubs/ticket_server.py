#!/usr/bin/env python3
"""Stand-in for the ticket server, which can't be had here: python3 stubs/ticket_server.py [PORT]

Listens on 127.0.0.1 (port 8080 by default) and serves the events and tickets of stubs/tickets.xml to
RemoteDataDao. Only POSTs whose form fields username and password match that file are answered; others get 401.
  POST /events          <events> with one <event> per event: event_id, name, date, sold (its tickets, counted), printed
  POST /tickets?event=ID  that event's tickets in the format the program imports; an unknown id gets 404
"""
import os
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

DATA = ET.parse(os.path.join(os.path.dirname(os.path.abspath(__file__)), "tickets.xml")).getroot()


def child(parent, tag, text):
    element = ET.SubElement(parent, tag)
    element.text = text
    return element


def events():
    root = ET.Element("events")
    for event in DATA.iter("event"):
        item = ET.SubElement(root, "event")
        for tag in ("event_id", "name", "date"):
            child(item, tag, event.findtext(tag))
        child(item, "sold", str(len(event.findall("tickets/ticket"))))
        child(item, "printed", event.findtext("printed"))
    return root


def tickets(event_id):
    for event in DATA.iter("event"):
        if event.findtext("event_id") == event_id:
            root = ET.Element("ticketscan")
            metadata = ET.SubElement(root, "metadata")
            child(metadata, "event", event.findtext("name"))
            metadata.append(event.find("event_ticket_types"))
            root.append(event.find("tickets"))
            return root
    return None


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.send_error(401)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        form = parse_qs(body)
        if form.get("username") != [DATA.findtext("username")] or form.get("password") != [DATA.findtext("password")]:
            self.send_error(401)
            return
        url = urlsplit(self.path)
        if url.path == "/events":
            answer = events()
        elif url.path == "/tickets":
            answer = tickets(parse_qs(url.query).get("event", [""])[0])
        else:
            answer = None
        if answer is None:
            self.send_error(404)
            return
        data = ET.tostring(answer, encoding="utf-8", xml_declaration=True)
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8080
    HTTPServer(("127.0.0.1", port), Handler).serve_forever()
