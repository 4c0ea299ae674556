#!/usr/bin/env python3
"""Stand-in for the management web service, which is not part of this project.

A SOAP 1.1 server on 127.0.0.1 with three endpoints: /WebService.asmx (GetMyIP answers the
caller's own address), /ReportBootstrapperVersionWebService.asmx and
/ReportNewEngineFilesVersionWebService.asmx. Each report is appended as one JSON line to the
reports file, so a run can read what arrived.

    python3 server.py PORT REPORTS_FILE
"""
import json
import sys
import xml.etree.ElementTree as ElementTree
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

NAMESPACE = "http://tempuri.org/"
SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
OPERATIONS = {
    "/WebService.asmx": {"GetMyIP"},
    "/ReportBootstrapperVersionWebService.asmx": {"ReportBootstrapperVersion"},
    "/ReportNewEngineFilesVersionWebService.asmx": {"ReportNewEngineFilesVersion"},
}


def local_name(element):
    return element.tag.rsplit("}", 1)[-1]


def to_value(element):
    """An element with children becomes a dict; a child name seen twice becomes a list."""
    children = list(element)
    if not children:
        return element.text or ""
    value = {}
    for child in children:
        name = local_name(child)
        if name in value:
            if not isinstance(value[name], list):
                value[name] = [value[name]]
            value[name].append(to_value(child))
        else:
            value[name] = to_value(child)
    return value


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            operation = next(iter(ElementTree.fromstring(body).find("{%s}Body" % SOAP)))
        except (ElementTree.ParseError, StopIteration, TypeError):
            return self.reply(400, self.fault("Not a SOAP request"))
        name = local_name(operation)
        if name not in OPERATIONS.get(self.path, ()):
            return self.reply(500, self.fault("No operation %s at %s" % (name, self.path)))
        result = ""
        if name == "GetMyIP":
            result = "<GetMyIPResult>%s</GetMyIPResult>" % self.client_address[0]
        else:
            with open(self.server.reports, "a") as reports:
                reports.write(json.dumps({"operation": name, "request": to_value(operation)}) + "\n")
        self.reply(200, '<%sResponse xmlns="%s">%s</%sResponse>' % (name, NAMESPACE, result, name))

    @staticmethod
    def fault(text):
        return "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>%s</faultstring></soap:Fault>" % text

    def reply(self, status, content):
        data = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>%s'
                "</soap:Body></soap:Envelope>" % (SOAP, content)).encode()
        self.send_response(status)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    server.reports = sys.argv[2]
    print("web service stand-in on 127.0.0.1:%s" % sys.argv[1], flush=True)
    server.serve_forever()
