#!/usr/bin/env python3
# Stand-in for the forms server the program talks to; not the real server.
#
# Usage: python3 server.py PORT [DATA_DIR]   (binds 127.0.0.1:PORT)
# DATA_DIR (default: this folder) holds:
#   files/               published files offered by query_update / download_update
#   partial/<username>/  a user's partial forms (pre-filled saved forms), offered by
#                        query_partial / download_partial; each one once a user, for this run
#   users.txt            one "username:password" per line
#   version.txt          latest version text, e.g. 1.0.0.0
#   inbox/               received forms (created on demand)
import datetime
import hashlib
import io
import os
import sys
import threading
import urllib.parse
import xml.etree.ElementTree as ET
import zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

# The client only reports these types from its PAD folder, so only these are offered.
EXTENSIONS = (".xml", ".pad", ".png", ".autocomplete")
DATA_DIR = "."
inbox_lock = threading.Lock()
inbox_count = 0
delivered = {}  # username -> names of the partials that user downloaded in this run


def md5_of(path):
    with open(path, "rb") as f:
        return hashlib.md5(f.read()).hexdigest()


def client_files(payload):
    """Map lower-cased filename -> md5 from <files><file><filename/><md5/></file>...</files>."""
    root = ET.fromstring(payload.encode("utf-8"))
    held = {}
    for f in root.iter("file"):
        name, md5 = f.findtext("filename"), f.findtext("md5")
        if name:
            held[name.strip().lower()] = (md5 or "").strip().lower()
    return held


def needed_files(folder, payload, skip=()):
    """Files in folder (None = empty) that the client lacks or holds with a different MD5,
    less the names in skip."""
    held = client_files(payload)
    if not folder or not os.path.isdir(folder):
        return []
    out = []
    for name in sorted(os.listdir(folder)):
        path = os.path.join(folder, name)
        if os.path.isfile(path) and name.lower().endswith(EXTENSIONS) and name not in skip:
            if held.get(name.lower()) != md5_of(path):
                out.append((name, path))
    return out


def check_user(username, password=None):
    """True for a known user with this password; with no password, for a known user."""
    try:
        with open(os.path.join(DATA_DIR, "users.txt"), encoding="utf-8") as f:
            for line in f:
                user, sep, pw = line.strip().partition(":")
                if sep and user == username and password in (None, pw):
                    return True
    except OSError:
        pass
    return False


def folder_for(kind, username):
    if kind == "update":
        return os.path.join(DATA_DIR, "files")
    if not username or "/" in username or "\\" in username or username.startswith("."):
        return None  # no partial folder for an unusable name: treated as empty
    return os.path.join(DATA_DIR, "partial", username)


class Handler(BaseHTTPRequestHandler):
    def send(self, code, body=b"", ctype="text/plain; charset=utf-8"):
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(body)

    def route(self):
        # Collapse repeated slashes: "//users/x" and "/users//x" mean "/users/x".
        path = self.path.split("?", 1)[0]
        return "/" + "/".join(p for p in path.split("/") if p)

    def do_GET(self):
        if self.route() != "/matrix/tablet/windows/Matrix-Version.txt":
            return self.send(404, "Not found")
        try:
            with open(os.path.join(DATA_DIR, "version.txt"), encoding="utf-8") as f:
                version = f.read().strip()  # the client fails on a trailing newline
        except OSError:
            return self.send(404, "No version")
        self.send(200, version)

    def do_POST(self):
        path = self.route()
        length = int(self.headers.get("Content-Length") or 0)
        fields = urllib.parse.parse_qs(self.rfile.read(length).decode("utf-8", "replace"),
                                       keep_blank_values=True)
        get = lambda k: fields.get(k, [""])[0]
        user, payload = get("username"), get("payload")

        if path in ("/users/query_update", "/users/query_partial",
                    "/users/download_update", "/users/download_partial"):
            action, kind = path[len("/users/"):].split("_")
            if action == "download" and not check_user(user, get("password")):
                return self.send(401, "Unauthorized")
            if kind == "partial" and not check_user(user):
                return self.send(401, "Unauthorized")  # the client signs in and asks again
            folder = folder_for(kind, user)
            skip = delivered.get(user, ()) if kind == "partial" else ()
            try:
                files = needed_files(folder, payload, skip)
            except ET.ParseError:
                return self.send(400, "Bad payload")
            if action == "query":
                return self.send(200, str(len(files)))
            if kind == "partial":
                delivered.setdefault(user, set()).update(name for name, _ in files)
            buf = io.BytesIO()
            with zipfile.ZipFile(buf, "w", zipfile.ZIP_DEFLATED) as z:
                for name, fpath in files:
                    z.write(fpath, arcname=name)
            return self.send(200, buf.getvalue(), "application/zip")

        if path == "/form_inputs":
            if not check_user(user, get("password")):
                return self.send(401, "Unauthorized")
            try:
                if ET.fromstring(payload.encode("utf-8")).tag != "form":
                    return self.send(400, "Payload root is not <form>")
            except ET.ParseError:
                return self.send(400, "Payload is not XML")
            global inbox_count
            with inbox_lock:
                inbox_count += 1
                stamp = datetime.datetime.now().strftime("%Y%m%d-%H%M%S")
                inbox = os.path.join(DATA_DIR, "inbox")
                os.makedirs(inbox, exist_ok=True)
                name = os.path.join(inbox, "%s-%d.xml" % (stamp, inbox_count))
                with open(name, "w", encoding="utf-8") as f:
                    f.write(payload)
            return self.send(200, "Form received")

        self.send(404, "Not found")

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (self.log_date_time_string(), fmt % args))


def main():
    global DATA_DIR
    if len(sys.argv) < 2:
        sys.exit("usage: server.py PORT [DATA_DIR]")
    port = int(sys.argv[1])
    DATA_DIR = os.path.abspath(sys.argv[2] if len(sys.argv) > 2
                               else os.path.dirname(os.path.abspath(__file__)))
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    sys.stderr.write("Serving %s on 127.0.0.1:%d\n" % (DATA_DIR, port))
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
