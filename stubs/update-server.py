#!/usr/bin/env python3
# Stand-in for the program's update server (downloads.example, AppEntry.processFrame), which cannot be
# had here. It serves the files of one folder (update.txt, viewer.zip) over HTTP on 127.0.0.1 only,
# by the last part of the requested path, and answers proxied requests too (absolute-URI request
# lines), so the program reaches it unchanged with http_proxy=http://127.0.0.1:PORT.
# GET and HEAD, with Content-Length and "Range: bytes=N-" (the download resumes that way).
# --make BUILD_DIR VERSION first writes viewer.zip (BUILD_DIR's files at the zip's root) and
# update.txt (version, today's date, zip size, a TEXT entry) into the folder.
# Prints "port N" once it listens (port 0 = any free port).
import argparse, datetime, http.server, os, sys, urllib.parse, zipfile

def make(folder, build, version):
    os.makedirs(folder, exist_ok=True)
    zip_path = os.path.join(folder, "viewer.zip")
    with zipfile.ZipFile(zip_path, "w", zipfile.ZIP_DEFLATED) as z:
        for root, dirs, files in os.walk(build):
            for name in files:
                full = os.path.join(root, name)
                z.write(full, os.path.relpath(full, build).replace(os.sep, "/"))
    v = (version.split(".") + ["0"] * 4)[:4]
    d = datetime.date.today()
    with open(os.path.join(folder, "update.txt"), "w", encoding="utf-8") as f:
        f.write("v1%s v2%s v3%s v4%s\n" % tuple(v))
        f.write("yy%d mm%d dd%d\nfs%d\n" % (d.year, d.month, d.day, os.path.getsize(zip_path)))
        f.write('[eTEXT [len US"Version %s is ready to download." ] ]\n' % version)

class Handler(http.server.BaseHTTPRequestHandler):
    def send_file(self, body):
        name = os.path.basename(urllib.parse.urlsplit(self.path).path)
        path = os.path.join(self.server.folder, name)
        if not name or not os.path.isfile(path):
            self.send_error(404)
            return
        size = os.path.getsize(path)
        start = 0
        rng = self.headers.get("Range", "")
        if rng.startswith("bytes=") and rng[6:].split("-")[0].isdigit():
            start = min(int(rng[6:].split("-")[0]), size)
        self.send_response(206 if start else 200)
        if start:
            self.send_header("Content-Range", "bytes %d-%d/%d" % (start, size - 1, size))
        self.send_header("Content-Length", str(size - start))
        self.end_headers()
        if body:
            with open(path, "rb") as f:
                f.seek(start)
                self.wfile.write(f.read())

    def do_GET(self):
        self.send_file(True)

    def do_HEAD(self):
        self.send_file(False)

if __name__ == "__main__":
    a = argparse.ArgumentParser()
    a.add_argument("folder")
    a.add_argument("--port", type=int, default=0)
    a.add_argument("--make", nargs=2, metavar=("BUILD_DIR", "VERSION"))
    args = a.parse_args()
    if args.make:
        make(args.folder, *args.make)
    server = http.server.ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.folder = os.path.abspath(args.folder)
    print("port %d" % server.server_address[1], flush=True)
    server.serve_forever()
