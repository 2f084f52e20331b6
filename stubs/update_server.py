#!/usr/bin/env python3
"""Stand-in for the vendor's update server (asked by TELTANOR.AutoUpdate.Core and
TELTANOR.Components.AutoUpdate), on 127.0.0.1.

Answers from its own data file (JSON, read again on every request):
  {"products": [{"productName": "...", "applicationComponentId": "<guid>", "platform": "x64" (optional),
                 "latestVersion": "9.0.0.0", "forceDowngrade": false, "file": "Setup.msi"}]}
"file" is relative to the data file's folder.

  GET /api/v2/AutoUpdate/LatestVersion?ApplicationComponentId=<guid>   (TELTANOR.Components.AutoUpdate)
  GET /api/v2/AutoUpdate/LatestVersion?ProductName=<name>&Platform=x64 (TELTANOR.AutoUpdate.Core)
      -> 200 {"latestVersion", "forceDowngrade", "downloadUrl", "fileSizeBytes", "sha1Hash"}, the size and
         SHA-1 computed from the file as it is now; 404 when no product matches.
  GET /downloads/<n>/<file name> -> the bytes of product n's file.

Start: python3 stubs/update_server.py DATA.json [PORT]   (PORT 0 or absent: any free port)
Prints "listening on http://127.0.0.1:<port>" once it accepts requests.
"""
import hashlib
import json
import os
import sys
from http.server import HTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs, quote

DATA = os.path.abspath(sys.argv[1])


def products():
    with open(DATA, encoding="utf-8") as f:
        return json.load(f)["products"]


def product_file(product):
    return os.path.join(os.path.dirname(DATA), product["file"])


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body=b"", content_type="application/json"):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def latest_version(self, query):
        component = (query.get("ApplicationComponentId") or [""])[0].lower()
        name = (query.get("ProductName") or [""])[0].lower()
        platform = (query.get("Platform") or [""])[0].lower()
        for n, p in enumerate(products()):
            if component and component != p.get("applicationComponentId", "").lower():
                continue
            if not component and (not name or name != p.get("productName", "").lower()):
                continue
            if platform and p.get("platform") and platform != p["platform"].lower():
                continue
            with open(product_file(p), "rb") as f:
                data = f.read()
            host, port = self.server.server_address[:2]
            answer = {
                "latestVersion": p["latestVersion"],
                "forceDowngrade": bool(p.get("forceDowngrade", False)),
                "downloadUrl": "http://%s:%d/downloads/%d/%s" % (host, port, n, quote(os.path.basename(p["file"]))),
                "fileSizeBytes": len(data),
                "sha1Hash": hashlib.sha1(data).hexdigest(),
            }
            return self.reply(200, json.dumps(answer).encode())
        self.reply(404)

    def do_GET(self):
        url = urlsplit(self.path)
        parts = url.path.strip("/").split("/")
        if url.path == "/api/v2/AutoUpdate/LatestVersion":
            return self.latest_version(parse_qs(url.query))
        if len(parts) == 3 and parts[0] == "downloads" and parts[1].isdigit():
            items = products()
            n = int(parts[1])
            if n < len(items):
                with open(product_file(items[n]), "rb") as f:
                    return self.reply(200, f.read(), "application/octet-stream")
        self.reply(404)


if __name__ == "__main__":
    server = HTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 0), Handler)
    print("listening on http://127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()
