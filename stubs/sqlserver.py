# Stand-in for SQL Server: a TDS 7.4 server on 127.0.0.1 that hands each statement to SQLite in memory.
# Usage: sqlserver.py [schema.sql [port]]
import socketserver, sqlite3, struct, sys, threading

db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
lock = threading.Lock()
COLLATION = bytes.fromhex('0904d00034')


def b_varchar(text):
	return bytes([len(text)]) + text.encode('utf-16-le')


def token(kind, body):
	return struct.pack('<BH', kind, len(body)) + body


def done(status, count=0):
	return struct.pack('<BHHQ', 0xFD, status, 0, count)


def parse(kind, data):
	"""Returns the statement and its parameters from a SQL batch (1) or an RPC to sp_executesql (3)."""
	if kind == 1:
		return data.decode('utf-16-le'), {}
	pos, values = 6, []  # after 0xFFFF, ProcID and OptionFlags
	while pos < len(data):
		name_end = pos + 1 + data[pos] * 2
		name, pos = data[pos + 1:name_end].decode('utf-16-le'), name_end + 1  # then status flags
		size, = struct.unpack('<H', data[pos + 8:pos + 10])  # after type, maximum length and collation
		null = size == 0xFFFF
		value = None if null else data[pos + 10:pos + 10 + size].decode('utf-16-le' if data[pos] in (0xE7, 0xEF) else 'cp1252')
		pos += 10 + (0 if null else size)
		values.append((name, value))
	(_, statement), _, *params = values
	return statement, {name.lstrip('@'): value for name, value in params}


def execute(statement, params):
	try:
		with lock:
			cursor = db.execute(statement, params)
			rows = cursor.fetchall()
	except sqlite3.Error as e:
		text = str(e)
		body = struct.pack('<IBBH', 50000, 1, 16, len(text)) + text.encode('utf-16-le')
		return token(0xAA, body + b_varchar('') + b_varchar('') + struct.pack('<I', 1)) + done(2)
	if cursor.description is None:
		return done(0x10, cursor.rowcount)
	out = struct.pack('<BH', 0x81, len(cursor.description))
	for column in cursor.description:
		out += struct.pack('<IHBH', 0, 1, 0xE7, 8000) + COLLATION + b_varchar(column[0])
	for row in rows:
		out += b'\xd1'
		for value in row:
			if value is None:
				out += b'\xff\xff'
			else:
				value = str(value).encode('utf-16-le')
				out += struct.pack('<H', len(value)) + value
	return out + done(0x10, len(rows))


class Connection(socketserver.BaseRequestHandler):
	def receive(self, size):
		data = b''
		while len(data) < size:
			part = self.request.recv(size - len(data))
			if not part:
				raise EOFError
			data += part
		return data

	def read(self):
		"""Returns the type and payload of the next message, joined from its packets."""
		data, status = b'', 0
		while not status & 1:
			kind, status, length = struct.unpack('>BBH', self.receive(8)[:4])
			data += self.receive(length - 8)
		return kind, data

	def send(self, data):
		for start in range(0, len(data), 4088):
			part = data[start:start + 4088]
			last = start + 4088 >= len(data)
			self.request.sendall(struct.pack('>BBHHBB', 4, last, len(part) + 8, 0, 1, 0) + part)

	def handle(self):
		try:
			while True:
				kind, data = self.read()
				if kind == 0x12:  # PRELOGIN: VERSION, then ENCRYPTION 2 (not supported)
					self.send(bytes.fromhex('00000b0006' '0100110001' 'ff' '000000000000' '02'))
				elif kind == 0x10:  # LOGIN7: LOGINACK, then the collation that VarChar parameters need
					ack = token(0xAD, bytes.fromhex('0174000004') + b_varchar('sqlserver.py') + bytes(4))
					self.send(ack + token(0xE3, b'\x07\x05' + COLLATION + b'\x00') + done(0))
				elif kind in (1, 3):  # after ALL_HEADERS
					self.send(execute(*parse(kind, data[struct.unpack('<I', data[:4])[0]:])))
		except EOFError:
			pass


if __name__ == '__main__':
	for path in sys.argv[1:2]:
		db.executescript(open(path).read())
	socketserver.ThreadingTCPServer.allow_reuse_address = True
	port = int(sys.argv[2]) if sys.argv[2:] else 1445
	socketserver.ThreadingTCPServer(('127.0.0.1', port), Connection).serve_forever()
