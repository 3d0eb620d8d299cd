# Stand-in for SQL Server on 127.0.0.1:1433: speaks the part of TDS 7.4 that SqlClient uses, without
# TLS, lets any login in unchecked and hands each statement to SQLite.
import socket, sqlite3, struct, time

db = sqlite3.connect(':memory:')
db.execute("attach ':memory:' as person")
db.execute('create table person.ContactType (ContactTypeID int, Name nvarchar(50), ModifiedDate datetime)')
db.executemany('insert into person.ContactType values (?, ?, ?)', [(1, 'Accounting Manager', '2008-04-30'),
    (2, 'Assistant Sales Agent', '2008-04-30'), (3, 'Assistant Sales Representative', '2008-04-30')])

def utf16(value):
    return str(value).encode('utf-16-le')

def done(status, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0xC1, count)

def messages(f):
    data = b''
    while head := f.read(8):
        data += f.read(struct.unpack('>H', head[2:4])[0] - 8)
        if head[1] & 1:
            yield head[0], data
            data = b''

def batch(data):
    reply = b''
    for statement in data[struct.unpack('<I', data[:4])[0]:].decode('utf-16-le').split(';'):
        if statement.strip().lower().startswith('waitfor delay'):
            h, m, s = statement.split("'")[1].split(':')
            time.sleep(int(h) * 3600 + int(m) * 60 + float(s))
            continue
        cursor = db.execute(statement)
        reply += struct.pack('<BH', 0x81, len(cursor.description))
        for column in cursor.description:
            reply += struct.pack('<IHBH5BB', 0, 1, 0xE7, 8000, 9, 4, 0xD0, 0, 0x34, len(column[0])) + utf16(column[0])
        rows = cursor.fetchall()
        for row in rows:
            reply += b'\xd1' + b''.join(struct.pack('<H', len(v)) + v for v in map(utf16, row))
        reply += done(0x11, len(rows))
    return reply + done(0)

server = socket.create_server(('127.0.0.1', 1433))
while True:
    c = server.accept()[0]
    for kind, data in messages(c.makefile('rb')):
        if kind == 0x12:
            reply = struct.pack('>BHHBHHB6BB', 0, 11, 6, 1, 17, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2)
        elif kind == 0x10:
            ack = b'\x01\x74\x00\x00\x04\x0a' + utf16('SQL Server') + bytes(4)
            reply = b'\xad' + struct.pack('<H', len(ack)) + ack + done(0)
        else:
            reply = batch(data)
        for i in range(0, len(reply), 4088):
            part = reply[i:i + 4088]
            c.sendall(struct.pack('>BBHHBB', 4, i + 4088 >= len(reply), len(part) + 8, 0, 1, 0) + part)
    c.close()
