#!/usr/bin/env python3
"""Stand-in for the management server the scanner talks to (a server that commands other machines,
so it is not rebuilt). A small HTTP SOAP 1.1 responder for the web methods of
Scanner/src/WebService/ScannerService.cs, on 127.0.0.1.

    server.py <port> <folder>

The folder holds what a user hands it and what it records:
  queue/        commands to send, one <ScannerCommand xsi:type="..."> element a file, served in name order
  sent/         commands served and not yet finally acknowledged (ResendCommands offers them again)
  acks.log      one line an acknowledgement: "<command id> <status>"
  reports.log   every report received: "<method> <xsi:type>" and then the report's XML on one line
  requests.log  one line a call: "<time> <method>" and its scalar arguments
  reset.xml     the DataSet that ResetScannerFromServer returns (an empty scanner_port table if absent)
  refuse        while this file exists, the calls that answer with a number answer -1 (refused)
It accepts any scanner id and activation key. The replies that say whether the server has data for
the scanner give the number of queued commands.
"""
import datetime
import os
import re
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

NS = "http://localhost/ScannerWebService"
ENVELOPE = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/" '
            'xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">'
            '<soap:Body>{}</soap:Body></soap:Envelope>')
EMPTY_RESET = (
    '<xs:schema id="NewDataSet" xmlns="" xmlns:xs="http://www.w3.org/2001/XMLSchema" xmlns:msdata="urn:schemas-microsoft-com:xml-msdata">'
    '<xs:element name="NewDataSet" msdata:IsDataSet="true"><xs:complexType><xs:choice minOccurs="0" maxOccurs="unbounded">'
    '<xs:element name="scanner_port"><xs:complexType><xs:sequence>'
    + ''.join('<xs:element name="{}" type="xs:{}" minOccurs="0"/>'.format(n, t) for n, t in [
        ("type", "string"), ("scanner_port_num", "unsignedByte"), ("panel_id", "int"), ("is_enabled", "string"),
        ("is_attached", "string"), ("is_connected", "string"), ("connect_type", "unsignedByte"), ("hardware", "int"),
        ("firmware", "int"), ("hw_type", "unsignedByte"), ("box_type", "unsignedByte"), ("panel_num_of_ports", "unsignedByte")])
    + '</xs:sequence></xs:complexType></xs:element></xs:choice></xs:complexType></xs:element></xs:schema>'
    '<diffgr:diffgram xmlns:msdata="urn:schemas-microsoft-com:xml-msdata" xmlns:diffgr="urn:schemas-microsoft-com:xml-diffgram-v1"/>')
COUNTED = {"UpdateScannerState", "SendScannerMac", "ResendCommands", "CommandAck", "ScannerReport", "MultiScannerReport"}
lock = threading.Lock()


def path(*parts):
    return os.path.join(FOLDER, *parts)


def append(name, line):
    with open(path(name), "a", encoding="utf-8") as f:
        f.write(line + "\n")


def field(body, name):
    m = re.search(r"<{0}>(.*?)</{0}>".format(name), body, re.S)
    return m.group(1) if m else None


def queued():
    return sorted(f for f in os.listdir(path("queue")) if f.endswith(".xml"))


def answer(method, body):
    if method in COUNTED:
        if method == "CommandAck":
            cid, status = field(body, "commandID"), field(body, "status")
            append("acks.log", "{} {}".format(cid, status))
            if status != "Received" and os.path.exists(path("sent", cid + ".xml")):
                os.remove(path("sent", cid + ".xml"))
        elif method == "ResendCommands":
            for f in sorted(os.listdir(path("sent"))):
                os.replace(path("sent", f), path("queue", "0-" + f))
        elif method in ("ScannerReport", "MultiScannerReport"):
            for m in re.finditer(r'<(report|ScannerReport) xsi:type="(\w+)".*?</\1>', body, re.S):
                append("reports.log", "{} {}\n{}".format(method, m.group(2), m.group(0).replace("\n", " ")))
        return "-1" if os.path.exists(path("refuse")) else str(len(queued()))
    if method == "GetWaitingCommands":
        commands = []
        for f in queued():
            with open(path("queue", f), encoding="utf-8") as c:
                xml = c.read().strip()
            cid = field(xml, "m_commandID") or f[:-4]
            os.replace(path("queue", f), path("sent", cid + ".xml"))
            commands.append(xml)
        return "".join(commands)
    if method == "GetServerTime":
        return datetime.datetime.now().replace(microsecond=0).isoformat()
    if method == "GetServerZone":
        date = "".join("<{0}>0</{0}>".format(n) for n in ("wYear", "wMonth", "wDayOfWeek", "wDay", "wHour", "wMinute", "wSecond", "wMilliseconds"))
        return ("<Bias>0</Bias><StandardName>UTC</StandardName><StandardDate>{0}</StandardDate><StandardBias>0</StandardBias>"
                "<DaylightName>UTC</DaylightName><DaylightDate>{0}</DaylightDate><DaylightBias>0</DaylightBias>").format(date)
    if method == "ResetScannerFromServer":
        if os.path.exists(path("reset.xml")):
            with open(path("reset.xml"), encoding="utf-8") as f:
                return f.read()
        return EMPTY_RESET
    return None


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        method = self.headers.get("SOAPAction", "").strip('"').rsplit("/", 1)[-1]
        with lock:
            scalars = " ".join("{}={}".format(n, v) for n, v in re.findall(r"<(\w+)>([^<]*)</\1>", body)
                               if n not in ("activationKey",) and len(v) < 64)
            append("requests.log", "{} {} {}".format(datetime.datetime.now().strftime("%H:%M:%S"), method, scalars))
            result = answer(method, body)
        if result is None:
            reply = ENVELOPE.format('<soap:Fault><faultcode>soap:Client</faultcode><faultstring>Unknown method {}</faultstring></soap:Fault>'.format(method))
            self.send_response(500)
        else:
            reply = ENVELOPE.format('<{0}Response xmlns="{1}"><{0}Result>{2}</{0}Result></{0}Response>'.format(method, NS, result))
            self.send_response(200)
        data = reply.encode("utf-8")
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    port, FOLDER = int(sys.argv[1]), sys.argv[2]
    for sub in ("queue", "sent"):
        os.makedirs(path(sub), exist_ok=True)
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
