# Plain stand-in for the remote key-injection service that device_startRKI posts to: it always refuses.
# Usage: python3 stubs/rki/rki_server.py [port]   (port 0 or none = a free port; prints the base URL)
import json, re, sys
from http.server import BaseHTTPRequestHandler, HTTPServer

FAIL_AUTHENTICATE_RKI_WITH_SERVER = "1C03"  # RETURN_CODE_RKI_FAIL_AUTHENTICATE_RKI_WITH_SERVER, read as hex

class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if not re.search(r"/rki/(authorize|step1|step2|step3)/", self.path):
            return self.send_error(404)
        body = json.dumps({"Result": "FAIL", "Error Code": FAIL_AUTHENTICATE_RKI_WITH_SERVER}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

server = HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
print("http://127.0.0.1:%d" % server.server_port, flush=True)
server.serve_forever()
