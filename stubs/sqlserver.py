"""Stand-in for Microsoft SQL Server, not the server: the TDS that Mono's SqlClient needs, on
127.0.0.1, answering from a JSON catalogue. Prints its port first."""
import json, re, socket, struct, sys

catalogue = json.load(open(sys.argv[1]))


def text(value):
    return bytes([len(value)]) + value.encode('utf-16-le')


def done(count):
    return struct.pack('<BHHQ', 0xFD, 0x10, 0, count)


def answer(batch):
    sql = batch[struct.unpack('<I', batch[:4])[0]:].decode('utf-16-le')
    if 'sys.master_files' in sql:
        rows = [catalogue['master']] if 'master' in catalogue else []
    else:
        marker = re.search(r"\[name\]=''([^']*)''", sql)
        rows = sorted((name for name, tables in catalogue['databases'].items()
                       if marker and marker.group(1) in tables), key=str.lower)
    reply = b'\x81\x01\x00' + bytes(6) + b'\xe7\x40\x1f\x09\x04\xd0\x00\x34' + text('name')
    for row in rows:
        reply += b'\xd1' + struct.pack('<H', 2 * len(row)) + row.encode('utf-16-le')
    return reply + done(len(rows))


login = b'\x01\x74\x00\x00\x04' + text('stand-in') + bytes(4)
replies = {0x12: b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff' + bytes(6) + b'\x02',
           0x10: struct.pack('<BH', 0xAD, len(login)) + login + done(0)}
server = socket.create_server(('127.0.0.1', 0))
print(server.getsockname()[1], flush=True)
while True:
    connection, _ = server.accept()
    with connection, connection.makefile('rb') as stream:
        header, payload = stream.read(8), b''
        while len(header) == 8:
            payload += stream.read(struct.unpack('>H', header[2:4])[0] - 8)
            if header[1] & 1:
                reply = answer(payload) if header[0] == 1 else replies.get(header[0], b'')
                if reply:
                    connection.sendall(struct.pack('>BBHHBB', 4, 1, len(reply) + 8, 0, 1, 0) + reply)
                payload = b''
            header = stream.read(8)
