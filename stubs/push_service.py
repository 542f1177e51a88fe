# Stand-in for the push notification web service that CoreApi calls, for runs and tests on this machine.
# python3 stubs/push_service.py PORT serves it on 127.0.0.1:PORT; the app and its devices come from push_service.json,
# push messages are kept in memory while it runs.
import base64, datetime, itertools, json, os, sys, urllib.parse
from http.server import BaseHTTPRequestHandler, HTTPServer

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'push_service.json')) as f:
    APP = json.load(f)
DEVICES = {d['DeviceId']: d for d in APP['Devices']}
AUTH = 'Basic ' + base64.b64encode((APP['Username'] + ':' + APP['Password']).encode()).decode()
MESSAGES = []
IDS = itertools.count(1)


def passes(device, form):
    if 'ParamM1' in form and 'ParamM2' in form:
        (lat1, lon1), (lat2, lon2) = [map(float, form[k].split('|')) for k in ('ParamM1', 'ParamM2')]
        if not (min(lat1, lat2) <= device['Latitude'] <= max(lat1, lat2) and min(lon1, lon2) <= device['Longitude'] <= max(lon1, lon2)):
            return False
    return 'Tags' not in form or bool(set(json.loads(form['Tags'])) & set(device['Tags']))


def paged(items, form):
    offset = int(form['Offset'])
    return items[offset:offset + int(form['Limit'])]


def send(form, devices, call):
    message = {'PushMessageId': next(IDS), 'Date': datetime.datetime.now(datetime.timezone.utc).isoformat(),
               'Message': form.get('Message', ''), 'Devices': [d['DeviceId'] for d in devices]}
    MESSAGES.insert(0, message)
    return {call: {'PushMessageId': message['PushMessageId'], 'Devices': len(devices)}}


def listed(messages, form):
    return [{k: m[k] for k in ('PushMessageId', 'Date', 'Message')} for m in paged(messages, form)]


def delete(form):
    kept = [m for m in MESSAGES if str(m['PushMessageId']) != form['PushMessageId']]
    deleted = len(MESSAGES) - len(kept)
    MESSAGES[:] = kept
    return {'DeletePushMessagesPost': {'Deleted': deleted}}


CALLS = {
    'GetDevicesPost': lambda form: paged([d for d in APP['Devices'] if passes(d, form)], form),
    'GetAppTagFiltersPost': lambda form: sorted({t for d in APP['Devices'] for t in d['Tags']}),
    'SendPushMessagePost': lambda form: send(form, [d for d in APP['Devices'] if form.get('Send' + d['Platform']) == 'True' and passes(d, form)], 'SendPushMessagePost'),
    'SendPushMessageByDevicePost': lambda form: send(form, [DEVICES[form['DeviceId']]] if form.get('DeviceId') in DEVICES else [], 'SendPushMessageByDevicePost'),
    'GetPushMessagesPost': lambda form: listed([m for m in MESSAGES if any(passes(DEVICES[i], form) for i in m['Devices'])], form),
    'GetPushMessagesByDevicePost': lambda form: listed([m for m in MESSAGES if form.get('DeviceId') in m['Devices']], form),
    'DeletePushMessagesPost': delete,
}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        call = urllib.parse.urlparse(self.path).path.rsplit('/', 1)[-1]
        body = self.rfile.read(int(self.headers.get('Content-Length', 0))).decode()
        form = dict(urllib.parse.parse_qsl(body, keep_blank_values=True))
        if form.get('AppId') != APP['AppId'] or self.headers.get('Authorization') != AUTH:
            return self.reply(401, 'text/plain', 'Unauthorized')
        if call not in CALLS:
            return self.reply(404, 'text/plain', 'Unknown call')
        self.reply(200, 'application/json', json.dumps({'d': CALLS[call](form)}))

    def reply(self, status, kind, text):
        data = text.encode()
        self.send_response(status)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


HTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
