#!/usr/bin/env python3
"""Stand-in for the vendor's back office web service (BackOfficeService.asmx), which activates a product
for a customer. It is a licence server, so it refuses every ActivateProduct request.

    python3 backoffice.py [PORT]      serves http://127.0.0.1:PORT/ (default 8086)
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

REFUSAL = (b'<?xml version="1.0" encoding="utf-8"?>'
           b'<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>'
           b'<ActivateProductResponse xmlns="http://vendor.example/">'
           b'<ActivateProductResult>false</ActivateProductResult>'
           b'</ActivateProductResponse></soap:Body></soap:Envelope>')


class BackOffice(BaseHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length", 0)))
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(REFUSAL)))
        self.end_headers()
        self.wfile.write(REFUSAL)


HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8086), BackOffice).serve_forever()
