#!/usr/bin/env python3
"""Stand-in for the report REST service that CmDownload talks to (rest.asup.example).

A small working server for tests and tries on this machine, not the real service. It serves the
systems and the report records of asup_data.json beside it, dating the records relative to today,
and answers the three kinds of request that CmDownload makes:
  .../<field>/<value>/system_state/active                       system lookup
  .../<field>/<value>[/all]/section_view/<sections>/start_date/<d>/end_date/<d>[/weekly]   search
  .../biz_key/<key>/<file>                                        download of one file
Answers are XML shaped so that DataSet.ReadXml infers the tables CmDownload reads. A search that
matches more records than page_limit answers status_code TRUNCATED with the first page.

Start: python3 stubs/asup_rest.py [--host 127.0.0.1] [--port 80]
"""
import argparse
import datetime
import json
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

PREFIX = '/asup-rest-interface/ASUP_DATA/client_id/'
FIELDS = ('system_id', 'hostname', 'sys_serial_no')

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'asup_data.json')) as f:
    DATA = json.load(f)


def records(system, now):
    """Every record of the system up to now, newest first: (asup_id, biz_key, sections)."""
    found = {}
    first = now.date() - datetime.timedelta(days=DATA['history_days'])
    for day in range(DATA['history_days'] + 1):
        date = first + datetime.timedelta(days=day)
        for hour in range(24):
            moment = datetime.datetime.combine(date, datetime.time(hour))
            if moment > now:
                break
            for schedule in DATA['schedules']:
                if (date.toordinal() * 24 + hour - schedule['first_hour']) % schedule['every_hours'] == 0:
                    asup_id = moment.strftime('%Y%m%d%H')
                    found.setdefault(asup_id, []).extend(schedule['sections'])
    return [(asup_id, '%s-%s' % (system['sys_serial_no'], asup_id), found[asup_id])
            for asup_id in sorted(found, reverse=True)]


def element(name, value):
    return '<%s>%s</%s>' % (name, escape(str(value)), name)


def answer(status, body=''):
    return '<response><status>%s</status>%s</response>' % (element('status_code', status), body)


def error(message):
    return answer('error', '<error>%s</error>' % element('message_text', message))


def system_xml(system):
    return '<system>%s%s</system>' % (element('hostname', system['hostname']),
                                      element('sys_serial_no', system['sys_serial_no']))


def parse_date(text):
    return datetime.datetime.strptime(text, '%Y-%m-%d').date()


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, format, *args):
        pass

    def do_GET(self):
        if not self.path.startswith(PREFIX):
            return self.send(404, 'text/plain', b'not found')
        parts = self.path[len(PREFIX):].split('/')[1:]
        if parts[:1] == ['biz_key'] and len(parts) == 3:
            return self.download(parts[1], parts[2])
        self.send(200, 'application/xml', self.search(parts).encode())

    def search(self, parts):
        if len(parts) < 2 or parts[0] not in FIELDS:
            return error('Unknown search field in %s' % '/'.join(parts))
        systems = [s for s in DATA['systems'] if s[parts[0]].lower() == parts[1].lower()]
        rest = parts[2:]
        if rest == ['system_state', 'active']:
            if not systems:
                return answer('success')
            return answer('success', '<Results>%s%s</Results>' % (
                element('results_count', len(systems)), ''.join(system_xml(s) for s in systems)))
        if rest[:1] == ['all']:
            rest = rest[1:]
        if rest[-1:] == ['weekly']:
            rest = rest[:-1]
        if len(rest) != 6 or rest[0::2] != ['section_view', 'start_date', 'end_date']:
            return error('Malformed search request %s' % '/'.join(parts))
        try:
            start, end = parse_date(rest[3]), parse_date(rest[5])
        except ValueError as e:
            return error('Invalid date: %s' % e)
        sections = rest[1].split(',')
        now = datetime.datetime.now()
        matched = []
        for system in systems:
            for asup_id, biz_key, held in records(system, now):
                files = [s for s in held if s in sections]
                if files and start <= parse_date('%s-%s-%s' % (asup_id[:4], asup_id[4:6], asup_id[6:8])) <= end:
                    matched.append((asup_id, biz_key, files))
        if not systems or not matched:
            return answer('success', ''.join(system_xml(s) for s in systems))
        status = 'success'
        if len(matched) > DATA['page_limit']:
            status, matched = 'TRUNCATED', matched[:DATA['page_limit']]
        base = 'http://%s%s%s' % (self.headers.get('Host', 'rest.asup.example'), PREFIX, self.path[len(PREFIX):].split('/')[0])
        body = system_xml(systems[0])
        for asup_id, biz_key, files in matched:
            contents = ''.join('<content>%s%s</content>' % (
                element('name', name), element('datalink', '%s/biz_key/%s/%s' % (base, biz_key, name))) for name in files)
            body += '<asup>%s%s<list>%s%s</list></asup>' % (
                element('asup_id', asup_id), element('biz_key', biz_key), contents, element('count', len(files)))
        return answer(status, body)

    def download(self, biz_key, name):
        serial, _, asup_id = biz_key.rpartition('-')
        now = datetime.datetime.now()
        for system in DATA['systems']:
            if system['sys_serial_no'] == serial:
                for record_id, key, held in records(system, now):
                    if key == biz_key and name in held:
                        line = '%s %s %s %s\n' % (system['hostname'], serial, record_id, name)
                        return self.send(200, 'application/octet-stream', (line * 64).encode())
        self.send(404, 'text/plain', b'no such file')

    def send(self, code, kind, payload):
        self.send_response(code)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(payload)))
        self.send_header('Connection', 'close')
        self.end_headers()
        self.wfile.write(payload)


if __name__ == '__main__':
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--host', default='127.0.0.1')
    parser.add_argument('--port', type=int, default=80)
    arguments = parser.parse_args()
    ThreadingHTTPServer((arguments.host, arguments.port), Handler).serve_forever()
