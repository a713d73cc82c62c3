#!/usr/bin/env python3
# Stand-in for the Apigee Edge management API (proxy import, revisions, deployment), state in memory.
import io, json, re, sys, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

revisions = {}  # (org, proxy) -> number of revisions imported


class Apigee(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        m = re.fullmatch(r'/v1/organizations/([^/]+)/apis/([^/?]+)', self.path)
        if m and m.groups() in revisions:
            return self.answer(200, {'revision': [str(r) for r in range(1, revisions[m.groups()] + 1)]})
        self.answer(404, {'message': 'no such proxy'})

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        m = re.fullmatch(r'/v1/organizations/([^/]+)/apis\?action=import&name=([^/&]+)', self.path)
        if m:
            try:
                names = zipfile.ZipFile(io.BytesIO(body)).namelist()
            except zipfile.BadZipFile:
                names = []
            if not any(n.startswith('apiproxy/') for n in names):
                return self.answer(400, {'message': 'not a proxy bundle'})
            revisions[m.groups()] = revisions.get(m.groups(), 0) + 1
            return self.answer(201, {'revision': str(revisions[m.groups()])})
        m = re.fullmatch(r'/v1/organizations/([^/]+)/environments/([^/]+)/apis/([^/]+)/revisions/(\d+)/deployments', self.path)
        if m and 0 < int(m[4]) <= revisions.get((m[1], m[3]), 0):
            return self.answer(200, {'environment': m[2], 'revision': m[4]})
        self.answer(404, {'message': 'no such revision'})


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Apigee).serve_forever()
