# Tests through the page as make page serves it, with the SQL Server stand-in from stubs/.
import html, os, re, signal, subprocess, time, urllib.parse, urllib.request
import pytest

URL = 'http://127.0.0.1:8080/WebForm1.aspx'
running = []


def stop():
	while running:
		process = running.pop()
		os.killpg(process.pid, signal.SIGTERM)
		process.wait()


def serve(stand_in):
	"""Starts the page afresh, so that nothing is pooled, and the stand-in with these arguments unless None."""
	stop()
	for command in [['make', '-s', 'page']] + ([['python3', 'stubs/sqlserver.py'] + stand_in] if stand_in is not None else []):
		running.append(subprocess.Popen(command, start_new_session=True))
	for _ in range(60):
		try:
			return urllib.request.urlopen(URL)
		except OSError:
			time.sleep(1)


def click(button, name='', phone='', suid=''):
	"""Returns TextBox1 and TextBox2 after a post back with the button."""
	page = urllib.request.urlopen(URL).read().decode()
	fields = dict(re.findall(r'name="(__\w+)" id="\w+" value="([^"]*)"', page), TextBox3=name, TextBox4=phone, TextBox5=suid)
	fields[button] = button
	page = urllib.request.urlopen(URL, urllib.parse.urlencode(fields).encode()).read().decode()
	status = re.search(r'value="([^"]*)" name="TextBox1"', page)
	listing = re.search(r'<textarea[^>]*>\r\n(.*?)</textarea>', page, re.S).group(1)
	return html.unescape(status.group(1) if status else ''), html.unescape(listing)


@pytest.fixture(scope='module', autouse=True)
def stop_all():
	yield
	stop()


def test_connect_unreachable_shows_the_message_and_no_listing():
	serve(None)
	status, listing = click('Button1')
	assert 'error' in status and listing == ''


def test_failing_read_shows_the_reading_block():
	serve([])
	status, listing = click('Button1')
	assert status == 'Connection Established'
	assert 'READING:\r\n  ERROR:no such table: Student' in listing and '\r\n  SQL  :SELECT * FROM Student\r\n' in listing


def test_insert_lists_each_student_on_its_own_line():
	serve(['src/Student.sql'])
	click('Button2', 'Ann', '5551234', '42')
	listing = 'Ann /  5551234 /  42\r\nBob /  5550000 /  43\r\n'
	assert click('Button2', 'Bob', '5550000', '43') == ('Insertion has been made', listing)


def test_connect_lists_the_rows_and_gives_its_connection_back():
	for _ in range(2):
		assert click('Button1') == ('Connection Established', 'Ann /  5551234 /  42\r\nBob /  5550000 /  43\r\n')
	assert len(re.findall(':05A5 01 ', open('/proc/net/tcp').read())) == 1  # one pooled connection to the stand-in


def test_delete_removes_every_row_with_the_name():
	click('Button2', 'Ann', '5559999', '44')
	assert click('Button3', 'Ann') == ('Deletion has been made', 'Bob /  5550000 /  43\r\n')
