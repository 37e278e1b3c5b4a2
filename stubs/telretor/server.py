#!/usr/bin/env python3
"""Stand-in for the Telretor web service: the calls of DESIGN.md's wire format over HTTPS on 127.0.0.1.
Records are kept as DATA/emails/{guid}.xml, uploaded files as DATA/files/{guid}/{fileName}."""
import argparse, base64, os, ssl, subprocess, sys, threading, uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit

ap = argparse.ArgumentParser(description=__doc__)
ap.add_argument('--port', type=int, default=8443)
ap.add_argument('--data', default='telretor-data')
ap.add_argument('--account', action='append', default=[], help="'COMPANY\\USER:PASSWORD'")
ap.add_argument('--project', action='append', default=[], help="'NUMBER:NAME'")
ap.add_argument('--max-files', type=int, default=10)
args = ap.parse_args()
for a in args.account + args.project:
    if ':' not in a:
        ap.error('%r needs a colon' % a)
ACCOUNTS = {tuple(a.split(':', 1)) for a in args.account}
PROJECTS = [(str(uuid.uuid5(uuid.NAMESPACE_URL, 'telretor:project:' + n)), n, name)
            for n, _, name in (p.partition(':') for p in args.project)]
EMAILS, FILES = os.path.join(args.data, 'emails'), os.path.join(args.data, 'files')
LOCK = threading.Lock()
SKIP = ('Guid', 'Number', 'FileCount', 'Warnings')


def el(tag, text=None, *children):
    e = ET.Element(tag)
    e.text = text
    e.extend(children)
    return e


def record_path(guid):
    try:
        return os.path.join(EMAILS, str(uuid.UUID(guid)) + '.xml')
    except ValueError:
        return None


def save(root):
    path = record_path(root.findtext('Guid'))
    ET.ElementTree(root).write(path + '.tmp', encoding='utf-8', xml_declaration=True)
    os.replace(path + '.tmp', path)


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'  # so "Expect: 100-continue" is answered; every response closes
    timeout = 120

    def log_message(self, *a):
        pass

    def reply(self, status, root):
        body = ('<?xml version="1.0" encoding="utf-8"?>\n' + ET.tostring(root, encoding='unicode')).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        if status == 401:
            self.send_header('WWW-Authenticate', 'Basic realm="Telretor"')
        self.send_header('Connection', 'close')
        self.end_headers()
        self.wfile.write(body)

    def fail(self, status, code, message):
        self.reply(status, el('Errors', None, el('Error', None, el('Code', str(code)), el('Message', message))))

    def do_GET(self):
        try:
            body = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        except ValueError:
            return self.fail(400, 2, 'The Content-Length header is not a number.')
        auth = self.headers.get('Authorization', '')
        if not auth.startswith('Basic '):
            return self.fail(401, 1, 'No credentials were sent. Enter your company, user name and password.')
        try:
            user = tuple(base64.b64decode(auth[6:].strip(), validate=True).decode('utf-8').split(':', 1))
        except ValueError:
            user = None
        if user not in ACCOUNTS:
            return self.fail(401, 1, 'The company, user name or password is not correct.')
        url = urlsplit(self.path)
        parts = url.path[5:].strip('/').split('/') if url.path.startswith('/web/') else []
        with LOCK:
            if self.command == 'GET' and parts == ['EmailInbound.svc', 'helloworld']:
                return self.reply(200, el('HelloWorld', 'Hello, %s.' % user[0]))
            if self.command == 'GET' and parts == ['Project.svc', 'list']:
                return self.reply(200, el('ArrayOfCWProject', None, *(el('CWProject', None, el('Guid', g),
                                  el('Number', n), el('Name', name)) for g, n, name in PROJECTS)))
            if self.command in ('PUT', 'POST') and parts == ['EmailInbound.svc']:
                return self.put_or_post(body)
            if len(parts) == 2 and parts[0] in ('EmailInbound.svc', 'File.svc'):
                path = record_path(parts[1])
                if not path or not os.path.exists(path):
                    return self.fail(404, 5, 'There is no e-mail with the Guid %s.' % parts[1])
                if self.command == 'GET' and parts[0] == 'EmailInbound.svc':
                    return self.reply(200, ET.parse(path).getroot())
                if self.command == 'POST' and parts[0] == 'File.svc':
                    return self.upload(ET.parse(path).getroot(), url.query, body)
            self.fail(404, 5, 'There is no such call: %s %s.' % (self.command, url.path))

    do_PUT = do_POST = do_GET

    def put_or_post(self, body):
        try:
            sent = ET.fromstring(body)
        except ET.ParseError as e:
            return self.fail(400, 2, 'The request is not valid XML (%s).' % e)
        if sent.tag != 'CWEmailInbound':
            return self.fail(400, 2, 'The request must be a CWEmailInbound, not %s.' % sent.tag)
        guid = (sent.findtext('Guid') or '').strip()
        if self.command == 'PUT' and guid:
            return self.fail(400, 2, 'A new e-mail must not have a Guid; send an update with POST.')
        if self.command == 'POST':
            path = record_path(guid)
            if not path:
                return self.fail(400, 2, 'An update must name the e-mail by a valid Guid, not "%s".' % guid)
            if not os.path.exists(path):
                return self.fail(404, 5, 'There is no e-mail with the Guid %s.' % guid)
            old = ET.parse(path).getroot()
            head = [el('Guid', old.findtext('Guid')), el('Number', old.findtext('Number')),
                    el('FileCount', old.findtext('FileCount'))]
        else:
            count = sum(f.endswith('.xml') for f in os.listdir(EMAILS))
            head = [el('Guid', str(uuid.uuid4())), el('Number', 'E-%04d' % (count + 1)), el('FileCount', '0')]
        project = (sent.findtext('ProjectGuid') or '').strip().lower()
        if project not in (p[0] for p in PROJECTS):
            return self.fail(400, 4, 'The project "%s" is not one of your projects.' % project if project
                             else 'The e-mail names no project (ProjectGuid).')
        try:
            expected = int(sent.findtext('ExpectedFileCount') or 0)
        except ValueError:
            return self.fail(400, 2, 'ExpectedFileCount must be a whole number.')
        record = el('CWEmailInbound', None, *head, *(c for c in sent if c.tag not in SKIP))
        save(record)
        if expected > args.max_files:
            record.append(el('Warnings', None, el('Warning', None, el('Code', '3'), el('Message',
                'The e-mail has %d attachments, but only %d files can be saved per e-mail; the rest will '
                'not be saved.' % (expected, args.max_files)))))
        self.reply(200, record)

    def upload(self, record, query, body):
        name = ''.join(unquote(v) for k, _, v in (q.partition('=') for q in query.split('&')) if k == 'fileName')
        if name in ('', '.', '..') or any(c in name for c in '/\\\0'):
            return self.fail(400, 2, 'The file name "%s" is missing or not allowed.' % name)
        count = int(record.findtext('FileCount') or 0)
        if count >= args.max_files:
            return self.fail(400, 6, 'The e-mail already has %d files; the limit is %d.' % (count, args.max_files))
        folder = os.path.join(FILES, record.findtext('Guid'))
        os.makedirs(folder, exist_ok=True)
        base, ext, n = *os.path.splitext(name), 1
        while os.path.exists(os.path.join(folder, name)):  # two attachments of one name: keep both
            n += 1
            name = '%s (%d)%s' % (base, n, ext)
        try:
            with open(os.path.join(folder, name), 'wb') as f:
                f.write(body)
        except OSError as e:
            return self.fail(400, 2, 'The file "%s" could not be saved (%s).' % (name, e.strerror))
        record.find('FileCount').text = str(count + 1)
        save(record)
        self.reply(200, el('CWFile', None, el('FileName', name), el('Size', str(len(body)))))


for folder in (EMAILS, FILES):
    os.makedirs(folder, exist_ok=True)
cert, key = os.path.join(args.data, 'cert.pem'), os.path.join(args.data, 'key.pem')
if not (os.path.exists(cert) and os.path.exists(key)):
    subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-sha256', '-days', '1095', '-nodes',
                    '-keyout', key, '-out', cert, '-subj', '/CN=localhost',
                    '-addext', 'subjectAltName=DNS:localhost,IP:127.0.0.1'], check=True, capture_output=True)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(cert, key)
httpd = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
httpd.socket = context.wrap_socket(httpd.socket, server_side=True, do_handshake_on_connect=False)
httpd.handle_error = lambda *a: print('error: %r' % (sys.exc_info()[1],), file=sys.stderr)
print('Telretor stand-in listening on https://localhost:%d/web/' % httpd.server_address[1], flush=True)
try:
    httpd.serve_forever()
except KeyboardInterrupt:
    pass
