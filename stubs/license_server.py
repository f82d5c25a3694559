#!/usr/bin/env python3
"""Stand-in for the licence activation server, for running the program where the real one can't be
reached. It is not the real server: it holds no private key and refuses every key.

Usage: python3 stubs/license_server.py [PORT]   (listens on 127.0.0.1, default port 8765)
Start the program with LICENSE_API_URL=http://127.0.0.1:PORT/api/activate.php to use it.
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def read_body(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            body = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0], 16)
                if size == 0:
                    while self.rfile.readline() not in (b"\r\n", b"\n", b""):
                        pass
                    return body
                body += self.rfile.read(size)
                self.rfile.readline()
        return self.rfile.read(int(self.headers.get("Content-Length", 0)))

    def send_json(self, status, payload):
        data = json.dumps(payload, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        if self.path != "/api/activate.php":
            self.send_json(404, {"success": False, "message": "not found"})
            return
        try:
            key = json.loads(self.read_body())["licenseKey"]
        except (ValueError, KeyError, TypeError):
            self.send_json(400, {"success": False, "message": "bad request"})
            return
        self.send_json(200, {
            "success": False,
            "message": f"ライセンスキー「{key}」は認証できませんでした。",
            "registeredCount": 0,
            "maxDevices": 0,
            "signature": "",
        })


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
    HTTPServer(("127.0.0.1", port), Handler).serve_forever()
