#!/usr/bin/env python3
"""Stand-in for the vendor's telemetry server (posted to by TELTANOR.Components.Telemetry's
TelemetryService), on 127.0.0.1.

  POST <any path> with a JSON telemetry report
      -> saves the body as OUTDIR/report-<n>.json and each attachment's base64 "data", decoded,
         as OUTDIR/report-<n>/<fileName>; answers 200 {"received": <n>}.
         A body that is not a JSON object -> 400.

Point the program at it with its configuration file:
  <section name="telemetry" type="TELTANOR.Components.Telemetry.Configuration.TelemetrySection, TELTANOR.Components.Telemetry"/>
  <telemetry url="http://127.0.0.1:<port>/api/v2/Telemetry/" />

Start: python3 stubs/telemetry_sink.py OUTDIR [PORT]   (PORT 0 or absent: any free port)
Prints "listening on http://127.0.0.1:<port>" once it accepts requests.
"""
import base64
import json
import os
import sys
from http.server import HTTPServer, BaseHTTPRequestHandler

OUTDIR = os.path.abspath(sys.argv[1])
os.makedirs(OUTDIR, exist_ok=True)


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            report = json.loads(body)
            if not isinstance(report, dict):
                raise ValueError("not an object")
        except ValueError as e:
            self.reply(400, {"message": "The report is not a JSON object: %s" % e})
            return
        n = len([f for f in os.listdir(OUTDIR) if f.endswith(".json")]) + 1
        with open(os.path.join(OUTDIR, "report-%d.json" % n), "wb") as f:
            f.write(body)
        for attachment in report.get("attachments") or []:
            folder = os.path.join(OUTDIR, "report-%d" % n)
            os.makedirs(folder, exist_ok=True)
            name = os.path.basename(attachment.get("fileName") or "attachment")
            with open(os.path.join(folder, name), "wb") as f:
                f.write(base64.b64decode(attachment.get("data") or ""))
        self.reply(200, {"received": n})

    def log_message(self, format, *args):
        sys.stderr.write("telemetry sink: " + (format % args) + "\n")


server = HTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 0), Handler)
print("listening on http://127.0.0.1:%d" % server.server_port, flush=True)
server.serve_forever()
