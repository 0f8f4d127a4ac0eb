#!/usr/bin/env python3
"""Stand-in for a Microsoft SQL Server 2005 Express host, which can't be had on these machines.

It speaks TDS as Mono's SqlClient does (PRELOGIN without encryption, LOGIN7 with a SQL login or
SPNEGO/NTLM sign-in, SQL batches, sp_executesql, transactions, attention) and does the real work of
the statements evvoNo sends on real files: --root is the server's disk (C:\\X\\y.mdf is ROOT/C/X/y.mdf,
each one-letter folder under ROOT is a fixed drive), a data file (.mdf) is an SQLite database whose
user_version is its log sequence number, a log file (.ldf) holds the statements run since the last
log backup, and ROOT/catalog.json keeps the databases across restarts. Windows sign-in is not
checked: the NTLM answer is accepted as it comes. It listens on 127.0.0.1 only, and answers as the
SQL Server Browser (SSRP) on UDP 127.0.0.1:1434 when that port is free.

    python3 sqlserver.py --root DIR [--port 1433] [--instance MSSQLSERVER] [--sa-password PW]
"""
import argparse
import datetime
import json
import os
import re
import socket
import socketserver
import sqlite3
import struct
import threading

VERSION = (9, 0, 1399)
VERSION_TEXT = ('Microsoft SQL Server 2005 - 9.00.1399.06 (Intel X86) \n\tOct 14 2005 00:33:37 \n'
                '\tCopyright (c) 1988-2005 Microsoft Corporation\n'
                '\tExpress Edition on Windows NT 5.1 (Build 2600: Service Pack 2)\n')
TDS_VERSION = 0x72090002
COLLATION = b'\x09\x04\xd0\x00\x34'
SYSTEM_DATA = r'C:\Program Files\Microsoft SQL Server\MSSQL.1\MSSQL\Data'
SYSTEM_DATABASES = [('master', 'master.mdf', 'mastlog.ldf', 'SIMPLE'), ('tempdb', 'tempdb.mdf', 'templog.ldf', 'SIMPLE'),
                    ('model', 'model.mdf', 'modellog.ldf', 'FULL'), ('msdb', 'MSDBData.mdf', 'MSDBLog.ldf', 'SIMPLE')]
RECOVERY_IDS = {'FULL': 1, 'BULK_LOGGED': 2, 'SIMPLE': 3}
BACKUP_MAGIC = b'EVVONO-BACKUP 1\n'


class SqlError(Exception):
    """An error sent back as an ERROR token, with SQL Server's own number."""

    def __init__(self, number, message, severity=16, more=()):
        Exception.__init__(self, message)
        self.errors = [(number, message, severity)] + list(more)


def terminating(statement):
    return [(3013, '%s is terminating abnormally.' % statement, 16)]


# ---------------------------------------------------------------- TDS encoding

def b_varchar(text):
    return struct.pack('<B', len(text)) + text.encode('utf-16-le')


def us_varchar(text):
    return struct.pack('<H', len(text)) + text.encode('utf-16-le')


def b_varbyte(data):
    return struct.pack('<B', len(data)) + data


def token(kind, body):
    return struct.pack('<BH', kind, len(body)) + body


def envchange(kind, new, old):
    return token(0xE3, struct.pack('<B', kind) + new + old)


def message_token(kind, number, text, severity, server_name):
    return token(kind, struct.pack('<iBB', number, 1, severity) + us_varchar(text) + b_varchar(server_name)
                 + b_varchar('') + struct.pack('<i', 1))


def done(status=0, count=0, kind=0xFD, command=0xC1):
    return struct.pack('<BHHQ', kind, status | (0x10 if count else 0), command, count)


def colmetadata(columns):
    out = b'\x81' + struct.pack('<H', len(columns))
    for name, kind in columns:
        out += struct.pack('<IH', 0, 1)
        if kind == 'int':
            out += b'\x26\x04'
        elif kind == 'bigint':
            out += b'\x26\x08'
        elif kind == 'float':
            out += b'\x6d\x08'
        elif kind == 'binary':
            out += b'\xa5' + struct.pack('<H', 8000)
        else:
            out += b'\xe7' + struct.pack('<H', 8000) + COLLATION
        out += b_varchar(name)
    return out


def row(columns, values):
    out = b'\xd1'
    for (_, kind), value in zip(columns, values):
        if kind in ('int', 'bigint', 'float'):
            size = 4 if kind == 'int' else 8
            fmt = {'int': '<i', 'bigint': '<q', 'float': '<d'}[kind]
            out += b'\x00' if value is None else struct.pack('<B', size) + struct.pack(fmt, value)
        elif value is None:
            out += b'\xff\xff'
        else:
            data = value if kind == 'binary' else str(value).encode('utf-16-le')[:8000]
            out += struct.pack('<H', len(data)) + data
    return out


def result_set(columns, rows):
    out = colmetadata(columns)
    for values in rows:
        out += row(columns, values)
    return out + done(0x01, len(rows))


# ---------------------------------------------------------------- TDS decoding

class Reader(object):
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, count):
        chunk = self.data[self.pos:self.pos + count]
        self.pos += count
        return chunk

    def unpack(self, fmt):
        values = struct.unpack_from(fmt, self.data, self.pos)
        self.pos += struct.calcsize(fmt)
        return values if len(values) > 1 else values[0]

    def b_varchar(self):
        return self.take(2 * self.unpack('<B')).decode('utf-16-le')

    def skip_all_headers(self):
        if len(self.data) - self.pos >= 4:
            total = struct.unpack_from('<I', self.data, self.pos)[0]
            if 4 <= total <= len(self.data) - self.pos:
                self.pos += total

    def param_value(self):
        """Reads one RPC parameter's TYPE_INFO and value: nvarchar, the type SqlClient sends for evvoNo's text."""
        kind = self.unpack('<B')
        if kind == 0xE7:
            self.take(7)  # maximum length and collation
            length = self.unpack('<H')
            return None if length == 0xFFFF else self.take(length).decode('utf-16-le')
        raise SqlError(8016, 'The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. '
                             'Parameter type 0x%02X is not supported here.' % kind)


# ---------------------------------------------------------------- NTLM sign-in (not checked)

SPNEGO_NTLM_OID = b'\x06\x0a\x2b\x06\x01\x04\x01\x82\x37\x02\x02\x0a'


def der(tag, content):
    size = len(content)
    if size < 0x80:
        length = struct.pack('B', size)
    elif size < 0x100:
        length = b'\x81' + struct.pack('B', size)
    else:
        length = b'\x82' + struct.pack('>H', size)
    return struct.pack('B', tag) + length + content


def ntlm_challenge(negotiate, host):
    """An NTLM CHALLENGE for the client's NEGOTIATE: its flags, with target info and a timestamp."""
    flags = struct.unpack_from('<I', negotiate, 12)[0] if len(negotiate) >= 16 else 0x00088207
    if flags & 0x1:
        flags &= ~0x2
    flags |= 0x00800000 | 0x00020000
    target = host.upper().encode('utf-16-le')
    stamp = (int((datetime.datetime.utcnow() - datetime.datetime(1601, 1, 1)).total_seconds()) * 10000000)
    info = b''
    for av_id, value in ((2, target), (1, target), (4, host.lower().encode('utf-16-le')), (3, host.lower().encode('utf-16-le'))):
        info += struct.pack('<HH', av_id, len(value)) + value
    info += struct.pack('<HHQ', 7, 8, stamp) + struct.pack('<HH', 0, 0)
    header_size = 56
    message = b'NTLMSSP\x00' + struct.pack('<I', 2)
    message += struct.pack('<HHI', len(target), len(target), header_size)
    message += struct.pack('<I', flags) + os.urandom(8) + b'\x00' * 8
    message += struct.pack('<HHI', len(info), len(info), header_size + len(target))
    message += struct.pack('<BBHxxxB', 5, 1, 2600, 15)
    return message + target + info


def sspi_answer(blob, host):
    start = blob.find(b'NTLMSSP\x00')
    challenge = ntlm_challenge(blob[start:] if start >= 0 else b'', host)
    if blob.startswith(b'NTLMSSP\x00'):
        return challenge
    return der(0xA1, der(0x30, der(0xA0, b'\x0a\x01\x01') + der(0xA1, SPNEGO_NTLM_OID) + der(0xA2, der(0x04, challenge))))


# ---------------------------------------------------------------- the disk and the catalog

class Disk(object):
    def __init__(self, root):
        self.root = os.path.abspath(root)

    def local(self, path):
        path = (path or '').strip().replace('/', '\\')
        match = re.match(r'^([A-Za-z]):(.*)$', path)
        drive, rest = (match.group(1).upper(), match.group(2)) if match else ('C', path)
        parts = [p for p in rest.split('\\') if p and p != '.']
        return os.path.join(self.root, drive, *parts)

    def drives(self):
        return sorted(d for d in os.listdir(self.root) if len(d) == 1 and d.isalpha() and os.path.isdir(os.path.join(self.root, d)))


def sqlite_file(path):
    with open(path, 'rb') as f:
        head = f.read(16)
    return head in (b'', b'SQLite format 3\x00')


def read_log(path):
    base, records = 0, []
    if os.path.exists(path):
        with open(path) as f:
            for line in f:
                if line.strip():
                    item = json.loads(line)
                    if 'base_lsn' in item:
                        base = item['base_lsn']
                    else:
                        records.append(item)
    return base, records


def write_log(path, base, records=()):
    with open(path, 'w') as f:
        f.write(json.dumps({'base_lsn': base}) + '\n')
        for record in records:
            f.write(json.dumps(record) + '\n')


def file_lsn(path):
    conn = sqlite3.connect(path)
    try:
        return conn.execute('PRAGMA user_version').fetchone()[0]
    finally:
        conn.close()


def set_file_header(conn, lsn=None, recovery=None):
    if lsn is not None:
        conn.execute('PRAGMA user_version = %d' % lsn)
    if recovery is not None:
        conn.execute('PRAGMA application_id = %d' % RECOVERY_IDS[recovery])


def unquote(text):
    return None if text is None else text.replace("''", "'")


# ---------------------------------------------------------------- the server

class Server(object):
    def __init__(self, root, instance, sa_password, port):
        self.disk = Disk(root)
        self.instance = instance.upper()
        self.sa_password = sa_password
        self.port = port
        self.host = socket.gethostname().upper()
        self.name = self.host if self.instance == 'MSSQLSERVER' else '%s\\%s' % (self.host, self.instance)
        self.lock = threading.RLock()
        self.sessions = {}
        self.next_spid = 51
        self.next_tran = 1
        default = self.instance == 'MSSQLSERVER'
        self.catalog_path = os.path.join(self.disk.root, 'catalog.json' if default else 'catalog.%s.json' % self.instance)
        system_data = SYSTEM_DATA if default else SYSTEM_DATA.replace('MSSQL.1', 'MSSQL.' + self.instance)
        os.makedirs(self.disk.local('C:\\'), exist_ok=True)
        if os.path.exists(self.catalog_path):
            with open(self.catalog_path) as f:
                self.catalog = json.load(f)
        else:
            self.catalog = {'next_dbid': 5, 'databases': {}}
            for dbid, (name, data, log, recovery) in enumerate(SYSTEM_DATABASES, 1):
                self.create_files(system_data + '\\' + data, system_data + '\\' + log, recovery)
                self.catalog['databases'][name] = {'dbid': dbid, 'data': system_data + '\\' + data,
                                                   'log': system_data + '\\' + log, 'recovery': recovery, 'state': 'ONLINE'}
            self.save()

    def save(self):
        with open(self.catalog_path, 'w') as f:
            json.dump(self.catalog, f, indent=1)

    def create_files(self, data, log, recovery):
        path = self.disk.local(data)
        os.makedirs(os.path.dirname(path), exist_ok=True)
        conn = sqlite3.connect(path)
        set_file_header(conn, 0, recovery)
        conn.commit()
        conn.close()
        write_log(self.disk.local(log), 0)

    def database(self, name, number=911):
        for key, value in self.catalog['databases'].items():
            if key.lower() == (name or '').lower():
                return key, value
        if number == 911:
            raise SqlError(911, "Could not locate entry in sysdatabases for database '%s'. No entry found with that name. "
                                "Make sure that the name is entered correctly." % name)
        if number == 15010:
            raise SqlError(15010, "The database '%s' does not exist. Supply a valid database name. "
                                  "To see available databases, use sys.databases." % name)
        return None, None

    def user_of(self, path, other_than=None):
        """The database, other than the one named, whose data or log file is that path (compared as Windows does)."""
        for name, info in self.catalog['databases'].items():
            if name != other_than and path and self.disk.local(path).lower() in (self.disk.local(info['data']).lower(),
                                                                                 self.disk.local(info['log']).lower()):
                return name
        return None

    def users(self, name):
        return [s for s in self.sessions.values() if s.db.lower() == name.lower()]

    def release(self, name):
        """Closes the SQLite connections that sessions keep to a database's file."""
        for session in self.users(name):
            session.close_db()


class Session(socketserver.BaseRequestHandler):
    """One client connection: a SQL Server session with its spid, database and transaction."""

    def setup(self):
        self.server_ = self.server.stand_in
        self.spid = 0
        self.db = 'master'
        self.login_db = 'master'
        self.conn = None
        self.tran = None
        self.tran_batches = []
        self.packet_size = 4096
        self.closed = False

    # -- framing

    def recv_exact(self, count):
        data = b''
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                raise EOFError()
            data += chunk
        return data

    def read_message(self):
        payload, first_status, kind = b'', None, None
        while True:
            header = self.recv_exact(8)
            kind, status, length = header[0], header[1], struct.unpack('>H', header[2:4])[0]
            if first_status is None:
                first_status = status
            payload += self.recv_exact(length - 8)
            if status & 0x01:
                return kind, first_status, payload

    def send(self, payload, kind=4):
        size = self.packet_size - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
        for number, chunk in enumerate(chunks):
            status = 1 if number == len(chunks) - 1 else 0
            self.request.sendall(struct.pack('>BBHHBB', kind, status, len(chunk) + 8, self.spid, (number + 1) % 256, 0) + chunk)

    # -- the session's life

    def handle(self):
        try:
            kind, _, payload = self.read_message()
            if kind == 0x12:
                self.send(self.prelogin())
                kind, _, payload = self.read_message()
            if kind != 0x10 or not self.login(payload):
                return
            while True:
                kind, status, payload = self.read_message()
                with self.server_.lock:
                    if self.closed:
                        return
                    if status & 0x18:
                        self.reset()
                    self.send(self.answer(kind, payload))
        except (EOFError, OSError):
            pass
        finally:
            with self.server_.lock:
                self.end()

    def end(self):
        self.closed = True
        self.rollback()
        self.close_db()
        self.server_.sessions.pop(self.spid, None)

    def prelogin(self):
        options = [(0, struct.pack('>BBHH', VERSION[0], VERSION[1], VERSION[2], 0)), (1, b'\x02'), (2, b'\x00'),
                   (3, b''), (4, b'\x00')]
        offset = 5 * len(options) + 1
        head, body = b'', b''
        for option, value in options:
            head += struct.pack('>BHH', option, offset + len(body), len(value))
            body += value
        return head + b'\xff' + body

    def login(self, payload):
        r = Reader(payload)
        packet_size = r.unpack('<8xI')
        r.pos = 25
        integrated = r.unpack('<B') & 0x80
        fields = {}
        r.pos = 36
        for name in ('host', 'user', 'password', 'app', 'server', 'extension', 'library', 'language', 'database'):
            fields[name] = r.unpack('<HH')
        r.take(6)
        sspi_offset, sspi_length = r.unpack('<HH')
        if 4096 <= packet_size <= 32767:
            self.packet_size = packet_size

        def text(name):
            offset, length = fields[name]
            return payload[offset:offset + 2 * length]
        user = text('user').decode('utf-16-le')
        password = bytes(((b ^ 0xA5) >> 4 | ((b ^ 0xA5) & 0x0F) << 4) for b in text('password')).decode('utf-16-le')
        database = text('database').decode('utf-16-le') or 'master'
        server = self.server_
        if integrated:
            self.send(token(0xED, sspi_answer(payload[sspi_offset:sspi_offset + sspi_length], server.host)))
            kind, _, _ = self.read_message()
            if kind != 0x11:
                return False
        elif user.lower() != 'sa' or password != server.sa_password:
            self.send(message_token(0xAA, 18456, "Login failed for user '%s'." % user, 14, server.name) + done(0x02))
            return False
        with server.lock:
            name, info = server.database(database, number=0)
            if name is None or info['state'] != 'ONLINE':
                self.send(message_token(0xAA, 4060, 'Cannot open database "%s" requested by the login. The login failed.' % database,
                                        11, server.name) + done(0x02))
                return False
            self.spid = server.next_spid
            server.next_spid += 1
            server.sessions[self.spid] = self
            self.db = self.login_db = name
        out = envchange(1, b_varchar(self.db), b_varchar('master'))
        out += message_token(0xAB, 5701, "Changed database context to '%s'." % self.db, 0, server.name)
        out += envchange(7, b_varbyte(COLLATION), b_varbyte(b''))
        out += envchange(2, b_varchar('us_english'), b_varchar(''))
        out += envchange(4, b_varchar(str(self.packet_size)), b_varchar('4096'))
        out += token(0xAD, struct.pack('>BI', 1, TDS_VERSION) + b_varchar('Microsoft SQL Server')
                     + struct.pack('>BBH', VERSION[0], VERSION[1], VERSION[2]))
        self.send(out + done())
        return True

    def reset(self):
        self.rollback()
        if self.db != self.login_db:
            self.close_db()
            self.db = self.login_db

    # -- requests

    def answer(self, kind, payload):
        r = Reader(payload)
        if kind == 0x06:
            return done(0x20)
        r.skip_all_headers()
        try:
            if kind == 0x01:
                return self.batch(r.take(len(payload)).decode('utf-16-le'), {})
            if kind == 0x03:
                return self.rpc(r)
            if kind == 0x0E:
                return self.transaction(r)
        except SqlError as e:
            return self.errors(e) + done(0x02)
        except (OSError, ValueError, KeyError, sqlite3.Error) as e:
            return self.errors(SqlError(50000, str(e))) + done(0x02)
        return done()

    def errors(self, error):
        return b''.join(message_token(0xAA, n, text, severity, self.server_.name) for n, text, severity in error.errors)

    def rpc(self, r):
        length = r.unpack('<H')
        if length == 0xFFFF:
            procedure = r.unpack('<H')
            name = 'sp_executesql' if procedure == 10 else 'procedure %d' % procedure
        else:
            name = r.take(2 * length).decode('utf-16-le')
        r.take(2)
        values, named = [], {}
        while r.pos < len(r.data):
            pname = r.b_varchar()
            r.take(1)
            value = r.param_value()
            values.append(value)
            if pname:
                named[pname.lower()] = value
        if name.lower().split('.')[-1] != 'sp_executesql':
            raise SqlError(2812, "Could not find stored procedure '%s'." % name)
        out = self.batch(values[0] or '', named, procedure=True)
        return out + struct.pack('<Bi', 0x79, 0) + done(kind=0xFE, command=0xE0)

    def transaction(self, r):
        request = r.unpack('<H')
        if request == 5:
            self.rollback()
            self.database_conn().execute('BEGIN')
            self.tran = struct.pack('<Q', self.server_.next_tran)
            self.server_.next_tran += 1
            return envchange(8, b_varbyte(self.tran), b_varbyte(b'')) + done()
        if request in (7, 8):
            old = self.tran or b'\x00' * 8
            if request == 7:
                self.commit()
            else:
                self.rollback()
            return envchange(9 if request == 7 else 10, b_varbyte(b''), b_varbyte(old)) + done()
        return done()

    def batch(self, text, params, procedure=False):
        """Runs one batch; a statement of evvoNo's own kind is done here, any other in SQLite."""
        statement = re.sub(r'\s+', ' ', text).strip().rstrip(';').strip()
        for pattern, handler in STATEMENTS:
            match = re.match(pattern, statement, re.IGNORECASE)
            if match:
                results = handler(self, params, *match.groups())
                break
        else:
            results = self.run_sql(text)
        out = b''
        for item in results or []:
            out += item if isinstance(item, bytes) else result_set(*item)
        return out + (done(kind=0xFF) if procedure else done())

    # -- user SQL in SQLite

    def database_conn(self):
        if self.conn is None:
            name, info = self.server_.database(self.db)
            self.conn = sqlite3.connect(self.server_.disk.local(info['data']), isolation_level=None, check_same_thread=False)
        return self.conn

    def close_db(self):
        if self.conn is not None:
            self.conn.close()
            self.conn = None

    def run_sql(self, text):
        conn = self.database_conn()
        own = self.tran is None
        if own:
            conn.execute('BEGIN')
        results, writes = [], False
        try:
            for cursor in statements(conn, text):
                if cursor.description:
                    results.append(self.rows_of(cursor))
                else:
                    writes = True
        except sqlite3.Error as e:
            if own:
                conn.execute('ROLLBACK')
            raise SqlError(*sqlite_error(str(e)))
        if writes:
            self.tran_batches.append(text)
        if own:
            self.commit()
        return results

    @staticmethod
    def rows_of(cursor):
        rows = cursor.fetchall()
        columns = []
        for i, column in enumerate(cursor.description):
            kinds = set(type(r[i]) for r in rows if r[i] is not None)
            kind = 'bigint' if kinds == {int} else 'float' if kinds <= {int, float} and kinds else 'binary' if kinds == {bytes} else 'str'
            columns.append((column[0], kind))
        return columns, rows

    def commit(self):
        if self.conn is None or not self.conn.in_transaction:
            self.tran, self.tran_batches = None, []
            return
        name, info = self.server_.database(self.db)
        lsn = self.conn.execute('PRAGMA user_version').fetchone()[0]
        log = self.server_.disk.local(info['log'])
        base, records = read_log(log)
        for text in self.tran_batches:
            lsn += 1
            records.append({'lsn': lsn, 'sql': text})
        set_file_header(self.conn, lsn)
        self.conn.execute('COMMIT')
        write_log(log, lsn, []) if info['recovery'] == 'SIMPLE' else write_log(log, base, records)
        self.tran, self.tran_batches = None, []

    def rollback(self):
        if self.conn is not None and self.conn.in_transaction:
            self.conn.execute('ROLLBACK')
        self.tran, self.tran_batches = None, []


def sqlite_error(text):
    for pattern, number, message in ((r'no such table: (\S+)', 208, "Invalid object name '%s'."),
                                     (r'table (\S+) already exists', 2714, "There is already an object named '%s' in the database."),
                                     (r'UNIQUE constraint failed: (\S+)', 2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint on '%s'."),
                                     (r'NOT NULL constraint failed: (\S+)', 515, "Cannot insert the value NULL into column '%s'."),
                                     (r'near "([^"]*)": syntax error', 102, "Incorrect syntax near '%s'.")):
        match = re.search(pattern, text)
        if match:
            return number, message % match.group(1)
    return 50000, text


# ---------------------------------------------------------------- evvoNo's statements

def s_version(session, params):
    return [([('', 'str')], [(VERSION_TEXT,)])]


def s_serverproperty(session, params, name):
    values = {'productlevel': 'RTM', 'edition': 'Express Edition'}
    return [([('', 'str')], [(values.get(name.lower()),)])]


def s_databases(session, params):
    return [([('name', 'str')], [(n,) for n in sorted(session.server_.catalog['databases'], key=str.lower)])]


def s_helpdb(session, params, name):
    server = session.server_
    name, info = server.database(unquote(name), 15010)
    data, log = server.disk.local(info['data']), server.disk.local(info['log'])
    sizes = [os.path.getsize(p) // 1024 if os.path.exists(p) else 0 for p in (data, log)]
    status = 'Status=%s, Updateability=READ_WRITE, UserAccess=MULTI_USER, Recovery=%s, Version=611' % (info['state'], info['recovery'])
    first = ([('name', 'str'), ('db_size', 'str'), ('owner', 'str'), ('dbid', 'int'), ('created', 'str'), ('status', 'str'),
              ('compatibility_level', 'int')],
             [(name, '%13.2f MB' % (sum(sizes) / 1024.0), 'sa', info['dbid'], datetime.date.today().strftime('%b %d %Y'), status, 90)])
    second = ([('name', 'str'), ('fileid', 'int'), ('filename', 'str'), ('filegroup', 'str'), ('size', 'str'), ('maxsize', 'str'),
               ('growth', 'str'), ('usage', 'str')],
              [(name, 1, info['data'], 'PRIMARY', '%d KB' % sizes[0], 'Unlimited', '1024 KB', 'data only'),
               (name + '_log', 2, info['log'], None, '%d KB' % sizes[1], '2147483648 KB', '10%', 'log only')])
    return [first, second]


def s_connections(session, params, name):
    name, info = session.server_.database(unquote(name), 0)
    rows = [(info['dbid'], len(session.server_.users(name)))] if name else []
    return [([('dbid', 'int'), ('Connections', 'int')], rows)]


def s_spids(session, params, name):
    name, info = session.server_.database(unquote(name), 0)
    rows = [(s.spid,) for s in session.server_.users(name)] if name else []
    return [([('spid', 'int')], sorted(rows))]


def s_kill(session, params, spid):
    spid = int(spid)
    target = session.server_.sessions.get(spid)
    if spid == session.spid:
        raise SqlError(6104, 'Cannot use KILL to kill your own process.')
    if target is None:
        raise SqlError(6106, "Process ID %d is not an active process ID." % spid)
    target.end()
    try:
        target.request.shutdown(socket.SHUT_RDWR)
    except OSError:
        pass
    return []


def s_dbid(session, params, name):
    name, info = session.server_.database(unquote(name), 0)
    return [([('dbid', 'int')], [(info['dbid'],)] if name else [])]


def s_fileexist(session, params, path):
    local = session.server_.disk.local(unquote(path))
    return [([('File Exists', 'int'), ('File is a Directory', 'int'), ('Parent Directory Exists', 'int')],
             [(int(os.path.isfile(local)), int(os.path.isdir(local)), int(os.path.isdir(os.path.dirname(local))))])]


def missing_file(path):
    return SqlError(5120, 'Unable to open the physical file "%s". Operating system error 2: '
                          '"2(The system cannot find the file specified.)".' % path)


def s_attach(session, params, name, data, log=None):
    server = session.server_
    name, data, log = unquote(name), unquote(data), unquote(log)
    if server.database(name, 0)[0]:
        raise SqlError(1801, "Database '%s' already exists. Choose a different database name." % name)
    for path in (data, log):
        if path and not os.path.isfile(server.disk.local(path)):
            raise missing_file(path)
    if not sqlite_file(server.disk.local(data)):
        raise SqlError(5172, "The header for file '%s' is not a valid database file header." % data)
    for path in (data, log):
        if server.user_of(path):
            raise SqlError(5120, 'Unable to open the physical file "%s". Operating system error 32: "32(The process cannot access '
                                 'the file because it is being used by another process.)".' % path)
    messages = b''
    conn = sqlite3.connect(server.disk.local(data))
    lsn, recovery = conn.execute('PRAGMA user_version').fetchone()[0], conn.execute('PRAGMA application_id').fetchone()[0]
    conn.close()
    if not log:
        log = re.sub(r'\.[^.\\]*$', '', data) + '_log.ldf'
        write_log(server.disk.local(log), lsn)
        messages = message_token(0xAB, 5105, "New log file '%s' was created." % log, 0, server.name)
    recovery = {v: k for k, v in RECOVERY_IDS.items()}.get(recovery, 'FULL')
    server.catalog['databases'][name] = {'dbid': server.catalog['next_dbid'], 'data': data, 'log': log,
                                         'recovery': recovery, 'state': 'ONLINE'}
    server.catalog['next_dbid'] += 1
    server.save()
    return [messages]


def s_detach(session, params, name, skipchecks=None):
    server = session.server_
    name, info = server.database(unquote(name), 15010)
    if info['dbid'] <= 4:
        raise SqlError(7940, 'System databases master, model, msdb, and tempdb cannot be detached.')
    if server.users(name):
        raise SqlError(3703, "Cannot detach the database '%s' because it is currently in use." % name)
    del server.catalog['databases'][name]
    server.save()
    return []


def backup_target(server, path, statement):
    local = server.disk.local(path)
    if not os.path.isdir(os.path.dirname(local)):
        raise SqlError(3201, "Cannot open backup device '%s'. Operating system error 3(The system cannot find the path specified.)." % path,
                       more=terminating(statement))
    return local


def write_backup(path, header, body):
    with open(path, 'wb') as f:
        f.write(BACKUP_MAGIC + json.dumps(header).encode() + b'\n' + body)


def read_backup(server, path, statement):
    local = server.disk.local(path)
    if not os.path.isfile(local):
        raise SqlError(3201, "Cannot open backup device '%s'. Operating system error 2(The system cannot find the file specified.)." % path,
                       more=terminating(statement))
    with open(local, 'rb') as f:
        content = f.read()
    if not content.startswith(BACKUP_MAGIC):
        raise SqlError(3241, "The media family on device '%s' is incorrectly formed. SQL Server cannot process this media family." % path,
                       more=terminating(statement))
    header, body = content[len(BACKUP_MAGIC):].split(b'\n', 1)
    return json.loads(header), body


def online(server, name, statement):
    name, info = server.database(name)
    if info['state'] != 'ONLINE':
        raise SqlError(927, "Database '%s' cannot be opened. It is in the middle of a restore." % name, more=terminating(statement))
    return name, info


def s_backup_db(session, params, name, path):
    server = session.server_
    name, info = online(server, unquote(name), 'BACKUP DATABASE')
    local = backup_target(server, unquote(path), 'BACKUP DATABASE')
    source = sqlite3.connect(server.disk.local(info['data']))
    copy = sqlite3.connect(':memory:')
    source.backup(copy)
    lsn = source.execute('PRAGMA user_version').fetchone()[0]
    source.close()
    body = copy.serialize()
    copy.close()
    write_backup(local, {'kind': 'database', 'database': name, 'lsn': lsn, 'recovery': info['recovery'],
                         'data': info['data'], 'log': info['log']}, body)
    return []


def s_backup_log(session, params, name, path):
    server = session.server_
    name, info = online(server, unquote(name), 'BACKUP LOG')
    if info['recovery'] == 'SIMPLE':
        raise SqlError(4208, 'The statement BACKUP LOG is not allowed while the recovery model is SIMPLE. '
                             'Use BACKUP DATABASE or change the recovery model using ALTER DATABASE.', more=terminating('BACKUP LOG'))
    local = backup_target(server, unquote(path), 'BACKUP LOG')
    log = server.disk.local(info['log'])
    base, records = read_log(log)
    lsn = file_lsn(server.disk.local(info['data']))
    write_backup(local, {'kind': 'log', 'database': name, 'first_lsn': base + 1, 'last_lsn': lsn},
                 ''.join(json.dumps(r) + '\n' for r in records).encode())
    write_log(log, lsn)
    return []


def s_restore_db(session, params, name, path, options):
    server = session.server_
    name, path, options = unquote(name), unquote(path), (options or '').upper()
    header, body = read_backup(server, path, 'RESTORE DATABASE')
    if header['kind'] != 'database':
        raise SqlError(3241, "The media family on device '%s' is incorrectly formed. SQL Server cannot process this media family." % path,
                       more=terminating('RESTORE DATABASE'))
    existing, info = server.database(name, 0)
    for logical, file in ((header['database'], (info or header)['data']), (header['database'] + '_log', (info or header)['log'])):
        user = server.user_of(file, other_than=existing)
        if user:
            raise SqlError(1834, "The file '%s' cannot be overwritten.  It is being used by database '%s'." % (file, user),
                           more=[(3156, "File '%s' cannot be restored to '%s'. Use WITH MOVE to identify a valid location for the file."
                                  % (logical, file), 16)] + terminating('RESTORE DATABASE'))
    if existing:
        if server.users(existing):
            raise SqlError(3101, 'Exclusive access could not be obtained because the database is in use.', more=terminating('RESTORE DATABASE'))
        if header['database'].lower() != existing.lower() and 'REPLACE' not in options:
            raise SqlError(3154, "The backup set holds a backup of a database other than the existing '%s' database." % existing,
                           more=terminating('RESTORE DATABASE'))
        name = existing
    else:
        info = {'dbid': server.catalog['next_dbid'], 'data': header['data'], 'log': header['log']}
        server.catalog['next_dbid'] += 1
    data = server.disk.local(info['data'])
    os.makedirs(os.path.dirname(data), exist_ok=True)
    restored = sqlite3.connect(':memory:')
    restored.deserialize(body)
    target = sqlite3.connect(data)
    restored.backup(target)
    target.close()
    restored.close()
    write_log(server.disk.local(info['log']), header['lsn'])
    info.update(recovery=header['recovery'], state='RESTORING' if 'NORECOVERY' in options else 'ONLINE')
    server.catalog['databases'][name] = info
    server.save()
    return []


def s_restore_log(session, params, name, path, options):
    server = session.server_
    name, info = server.database(unquote(name))
    path = unquote(path)
    header, body = read_backup(server, path, 'RESTORE LOG')
    if header['kind'] != 'log':
        raise SqlError(3241, "The media family on device '%s' is incorrectly formed. SQL Server cannot process this media family." % path,
                       more=terminating('RESTORE LOG'))
    if info['state'] != 'RESTORING':
        raise SqlError(3117, 'The log or differential backup cannot be restored because no files are ready to rollforward.',
                       more=terminating('RESTORE LOG'))
    data = server.disk.local(info['data'])
    lsn = file_lsn(data)
    if header['first_lsn'] > lsn + 1:
        raise SqlError(4305, 'The log in this backup set begins at LSN %d, which is too recent to apply to the database. '
                             'An earlier log backup that includes LSN %d can be restored.' % (header['first_lsn'], lsn + 1),
                       more=terminating('RESTORE LOG'))
    if header['last_lsn'] < lsn:
        raise SqlError(4326, 'The log in this backup set terminates at LSN %d, which is too early to apply to the database. '
                             'A more recent log backup that includes LSN %d can be restored.' % (header['last_lsn'], lsn + 1),
                       more=terminating('RESTORE LOG'))
    conn = sqlite3.connect(data, isolation_level=None)
    conn.execute('BEGIN')
    for line in body.decode().splitlines():
        record = json.loads(line)
        if record['lsn'] > lsn:
            for _ in statements(conn, record['sql']):
                pass
    set_file_header(conn, header['last_lsn'])
    conn.execute('COMMIT')
    conn.close()
    write_log(server.disk.local(info['log']), header['last_lsn'])
    info['state'] = 'RESTORING' if 'NORECOVERY' in (options or '').upper() else 'ONLINE'
    server.save()
    return []


STATEMENT_START = re.compile(r"(?<=;)|\b(?=(?:select|insert|update|delete|create|drop|alter|with)\b)", re.IGNORECASE)


def statements(conn, text):
    """Runs a T-SQL batch in SQLite one statement at a time and yields each cursor. A statement ends
    at a semicolon or where another begins: the first place before which SQLite compiles the text.
    N'...' literals lose their N, and (max) sizes go; the text inside literals stays as it is."""
    sql = re.sub(r"('(?:[^']|'')*')|(?<!\w)N(?=')|\(\s*max\s*\)", r'\1', text, flags=re.IGNORECASE)
    start = 0
    for match in list(STATEMENT_START.finditer(sql)) + [None]:
        end = match.start() if match else len(sql)
        piece = sql[start:end]
        if piece.strip(' \t\r\n;') and (match is None or compiles(conn, piece)):
            yield conn.execute(piece)
            start = end


def compiles(conn, piece):
    try:
        conn.execute('EXPLAIN ' + piece)
    except sqlite3.Error as e:
        return not re.search(r'syntax error|incomplete input|unrecognized token', str(e))
    return True


def s_propertyex(session, params, name, prop):
    name, info = session.server_.database(unquote(name), 0)
    values = {'recovery': info['recovery'], 'status': info['state']} if name else {}
    return [([('', 'str')], [(values.get(prop.lower()),)])]


def s_set_recovery(session, params, name, model):
    server = session.server_
    found, info = server.database(name, 0)
    if not found:
        raise SqlError(5011, "User does not have permission to alter database '%s', the database does not exist, "
                             "or the database is not in a state that allows access checks." % name)
    info['recovery'] = model.upper()
    server.release(found)
    conn = sqlite3.connect(server.disk.local(info['data']))
    set_file_header(conn, recovery=info['recovery'])
    conn.commit()
    conn.close()
    server.save()
    return []


def s_shrink(session, params, name):
    server = session.server_
    found, info = server.database(unquote(name), 0)
    if not found:
        raise SqlError(2520, "Could not find database '%s'. The database either does not exist, or was dropped." % unquote(name))
    conn = sqlite3.connect(server.disk.local(info['data']))
    conn.execute('VACUUM')
    conn.close()
    return []


def s_fixeddrives(session, params):
    disk = session.server_.disk
    rows = []
    for drive in disk.drives():
        stat = os.statvfs(os.path.join(disk.root, drive))
        rows.append((drive, stat.f_bavail * stat.f_frsize // (1024 * 1024)))
    return [([('drive', 'str'), ('MB free', 'int')], rows)]


def s_dirtree(session, params, path):
    path = params.get(path.lower())
    local = session.server_.disk.local(path)
    rows = []
    if path and os.path.isdir(local):
        for entry in sorted(os.listdir(local), key=str.lower):
            rows.append((entry, 1, int(os.path.isfile(os.path.join(local, entry)))))
    return [([('subdirectory', 'str'), ('depth', 'int'), ('file', 'int')], rows)]


def s_use(session, params, name):
    server = session.server_
    name, info = server.database(name)
    if info['state'] != 'ONLINE':
        raise SqlError(927, "Database '%s' cannot be opened. It is in the middle of a restore." % name)
    old = session.db
    session.rollback()
    session.close_db()
    session.db = name
    return [envchange(1, b_varchar(name), b_varchar(old)) + message_token(0xAB, 5701, "Changed database context to '%s'." % name, 0, server.name)]


STR = r"N?'((?:[^']|'')*)'"
NAME = r"\[?([^\]\s]+)\]?"
SYSDB = r"(?:master\.\.|master\.dbo\.)?"
EXEC = r"exec(?:ute)?\s+" + SYSDB
WITH = r"(\s+with\s+[\w\s,]+)?"
STATEMENTS = [
    (r"select @@version$", s_version),
    (r"select serverproperty\s?\(\s?'(\w+)'\s?\)$", s_serverproperty),
    (r"select name from master\.\.sysdatabases order by name$", s_databases),
    (EXEC + r"sp_helpdb " + STR + "$", s_helpdb),
    (r"select sd\.dbid\s?, \(select count\(\*\) from " + SYSDB + r"sysprocesses sp where sd\.dbid\s?=\s?sp\.dbid\) as connections from "
     + SYSDB + r"sysdatabases sd where sd\.\[name\]\s?=\s?" + STR + "$", s_connections),
    (r"select sp\.spid from " + SYSDB + r"sysprocesses sp where sp\.dbid in \(select sd\.dbid from " + SYSDB
     + r"sysdatabases sd where sd\.\[name\]\s?=\s?" + STR + r"\)$", s_spids),
    (r"kill (\d+)$", s_kill),
    (r"select sd\.dbid from " + SYSDB + r"sysdatabases sd where sd\.\[name\]\s?=\s?" + STR + "$", s_dbid),
    (EXEC + r"xp_fileexist " + STR + "$", s_fileexist),
    (EXEC + r"sp_attach_db " + STR + r"\s?,\s?" + STR + r"(?:\s?,\s?" + STR + ")?$", s_attach),
    (EXEC + r"sp_detach_db " + STR + r"(?:\s?,\s?" + STR + ")?$", s_detach),
    (r"backup database " + NAME + r" to disk\s?=\s?" + STR + "$", s_backup_db),
    (r"backup log " + NAME + r" to disk\s?=\s?" + STR + "$", s_backup_log),
    (r"restore database " + NAME + r" from disk\s?=\s?" + STR + WITH + "$", s_restore_db),
    (r"restore log " + NAME + r" from disk\s?=\s?" + STR + WITH + "$", s_restore_log),
    (r"select databasepropertyex\s?\(\s?" + STR + r"\s?,\s?'(\w+)'\s?\)$", s_propertyex),
    (r"alter database " + NAME + r" set recovery (full|bulk_logged|simple)$", s_set_recovery),
    (r"dbcc shrinkdatabase\s?\(\s?" + STR + r"\s?\)$", s_shrink),
    (EXEC + r"xp_fixeddrives$", s_fixeddrives),
    (EXEC + r"xp_dirtree (@\w+)\s?,\s?1\s?,\s?1$", s_dirtree),
    (r"use \[?([^\]]+)\]?$", s_use),
]


def browser(stand_in, udp):
    """SQL Server Browser (SSRP) on UDP 127.0.0.1:1434: CLNT_UCAST_EX and CLNT_UCAST_INST.

    The server names itself 127.0.0.1, the only address it listens on: Mono's SqlClient takes the
    host's own name to its network address, where nothing of the stand-in answers."""
    answer = ('ServerName;127.0.0.1;InstanceName;%s;IsClustered;No;Version;9.00.1399.06;tcp;%d;;'
              % (stand_in.instance, stand_in.port)).encode('latin-1')
    while True:
        request, client = udp.recvfrom(4096)
        asked = request[1:].split(b'\x00')[0].decode('latin-1').upper()
        if request[:1] == b'\x03' or (request[:1] == b'\x04' and asked == stand_in.instance):
            udp.sendto(struct.pack('<BH', 0x05, len(answer)) + answer, client)


class TcpServer(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    parser = argparse.ArgumentParser(description='SQL Server 2005 Express stand-in')
    parser.add_argument('--root', required=True, help="the server's disk")
    parser.add_argument('--port', type=int, default=1433, help='TCP port on 127.0.0.1 (0: any free one)')
    parser.add_argument('--instance', default='MSSQLSERVER', help='instance name (MSSQLSERVER: the default instance)')
    parser.add_argument('--sa-password', default='', help="password of the sa login")
    args = parser.parse_args()
    tcp = TcpServer(('127.0.0.1', args.port), Session)
    stand_in = Server(args.root, args.instance, args.sa_password, tcp.server_address[1])
    tcp.stand_in = stand_in
    udp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    try:
        udp.bind(('127.0.0.1', 1434))
        threading.Thread(target=browser, args=(stand_in, udp), daemon=True).start()
    except OSError as e:
        print('SQL Server Browser not started (UDP 1434: %s)' % e, flush=True)
    print('listening on 127.0.0.1,%d as %s' % (stand_in.port, stand_in.name), flush=True)
    tcp.serve_forever()


if __name__ == '__main__':
    main()
