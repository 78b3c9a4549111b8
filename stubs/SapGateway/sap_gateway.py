#!/usr/bin/env python3
"""Stand-in for the SAP gateway (POST /api/SAP/postDeliveryDetail), which can't be reached from here.

A small HTTP server on 127.0.0.1. A post needs a Basic Authorization header (401 without one); each
posted delivery line is appended, its JSON fields as sent, as one line of the record file. The answer
is {"StatusCode":"MSPLS00"} when MaterialCode, SONo, ItemNo and DeliverQty are present, else
{"StatusCode":"MSPLE01"}.

Usage: sap_gateway.py PORT RECORDFILE
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

port, record = int(sys.argv[1]), sys.argv[2]
REQUIRED = ("MaterialCode", "SONo", "ItemNo", "DeliverQty")


class Gateway(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path != "/api/SAP/postDeliveryDetail":
            return self.answer(404, {"Message": "not found"})
        if not self.headers.get("Authorization", "").startswith("Basic "):
            return self.answer(401, {"Message": "Authorization has been denied for this request."})
        try:
            line = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        except ValueError:
            return self.answer(400, {"StatusCode": "MSPLE01"})
        with open(record, "a") as f:
            f.write(json.dumps(line) + "\n")
        self.answer(200, {"StatusCode": "MSPLS00" if all(line.get(k) for k in REQUIRED) else "MSPLE01"})

    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


print(f"SAP gateway stand-in on 127.0.0.1:{port}, record {record}", flush=True)
ThreadingHTTPServer(("127.0.0.1", port), Gateway).serve_forever()
