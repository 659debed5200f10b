#!/usr/bin/env python3
"""Stand-in for the maker's update servers; not part of the product.

The programs check fixed http:// addresses for new program versions and module firmware, and
download new programs from https:// ones. Runs send them here as to an HTTP proxy (Mono's WebRequest
honours http_proxy), so the request line carries the code's absolute URL; only its path and query are
used, the host is ignored. With --tls, an https request's tunnel (CONNECT) is answered here in TLS
with the PEM certificate and key given; start.sh makes them and adds the certificate to Mono's
trusted roots.
  python3 stubs/update_server/update_server.py [--port 8080] [--tls CERT KEY] FOLDER
  http_proxy=http://127.0.0.1:8080 mono Program.exe       (inside the private network namespace)

Answers from FOLDER:
  GET .../product-check/firmware-search?field_part_number_value=P
      -> the firmware page SearchForModuleUpdates parses: one record per part number folder
         FOLDER/firmware/P or FOLDER/firmware/P-*, for the newest firmware file in it, named
         FWNUMBER_FWVERSION_FPGANUMBER_FPGAVERSION.ext (e.g. QTL2101-01_4.20_QTL2102_1.4.zip);
         its LINK points back here. No such folder -> a page without records.
  GET any other path -> the file FOLDER/path as it stands (e.g. software_update/terminal/
      current_version.txt, software_update/terminal/Torridon Terminal.exe), else 404.
"""
import os, ssl, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs, unquote, quote

ROOT = "."
TLS = None


def version_key(text):
    return [int(x) if x.isdigit() else -1 for x in text.split(".")]


def firmware_page(product, host):
    folder = os.path.join(ROOT, "firmware")
    parts = sorted(p for p in (os.listdir(folder) if os.path.isdir(folder) else [])
                   if p == product or p.startswith(product + "-"))
    records = []
    for part in parts:
        files = [f for f in os.listdir(os.path.join(folder, part))
                 if len(os.path.splitext(f)[0].split("_")) >= 4]
        if not files:
            continue
        name = max(files, key=lambda f: version_key(f.split("_")[1]))
        fw, fwver, fpga, fpgaver = os.path.splitext(name)[0].split("_")[:4]
        records.append("<p>VER:%s<br>\nFW:%s,%s<br>\nFPGA:%s,%s<br>\nDESC:Firmware %s, CPLD %s<br>\n"
                       "LINK:http://%s/firmware/%s/%s</p>" % (part, fw, fwver, fpga, fpgaver, fwver, fpgaver,
                                                             host, quote(part), quote(name)))
    body = "\n".join(records) or "<p>No firmware is listed for %s.</p>" % product
    return "<html><body>\n<section>\n%s\n</section>\n</body></html>\n" % body


class Handler(BaseHTTPRequestHandler):
    def do_CONNECT(self):
        if TLS is None:
            self.send_error(501)
            return
        self.send_response(200)
        self.end_headers()
        self.connection = TLS.wrap_socket(self.connection, server_side=True)
        self.rfile, self.wfile = self.connection.makefile("rb"), self.connection.makefile("wb")
        self.close_connection = False

    def do_GET(self):
        url = urlsplit(self.path)
        path = unquote(url.path)
        if path.endswith("/product-check/firmware-search"):
            product = parse_qs(url.query).get("field_part_number_value", [""])[0]
            data = firmware_page(product, url.netloc or self.headers.get("Host", "")).encode()
        else:
            file = os.path.realpath(os.path.join(ROOT, path.lstrip("/")))
            if not file.startswith(os.path.realpath(ROOT) + os.sep) or not os.path.isfile(file):
                self.send_error(404)
                return
            with open(file, "rb") as f:
                data = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "text/html" if url.query else "application/octet-stream")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    args = sys.argv[1:]
    port = 8080
    if args[:1] == ["--port"]:
        port, args = int(args[1]), args[2:]
    if args[:1] == ["--tls"]:
        TLS = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        TLS.load_cert_chain(args[1], args[2])
        args = args[3:]
    ROOT = args[0] if args else "."
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("update stand-in on 127.0.0.1:%d serving %s" % (port, os.path.abspath(ROOT)), flush=True)
    server.serve_forever()
