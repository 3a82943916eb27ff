"""Stand-in for the mirror's content server, which is not part of this project.
Serves FOLDER for real: GET /item/Info, /image/Info and /video/Info list the files of FOLDER/item, FOLDER/image
and FOLDER/video as a JSON array of {"name": NAME}; GET and HEAD /item/NAME, /image/NAME, /video/NAME give that file;
GET /version gives the text of FOLDER/version.
Usage: python3 stubs/server.py PORT FOLDER (bound to 127.0.0.1)"""
import functools
import http.server
import json
import os
import sys


class Handler(http.server.SimpleHTTPRequestHandler):
    def do_GET(self):
        part, _, name = self.path.strip('/').partition('/')
        if name != 'Info':
            return super().do_GET()
        folder = os.path.join(self.directory, part)
        body = json.dumps([{'name': n} for n in sorted(os.listdir(folder)) if os.path.isfile(os.path.join(folder, n))]).encode()
        self.send_response(200)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


port, folder = int(sys.argv[1]), sys.argv[2]
http.server.ThreadingHTTPServer(('127.0.0.1', port), functools.partial(Handler, directory=folder)).serve_forever()
