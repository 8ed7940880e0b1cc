DLL = src/bin/SqlAspNetToRENDAZA.dll

$(DLL): src/WebForm1.aspx.cs
	mkdir -p src/bin
	mcs -t:library -r:System.Web -r:System.Data -r:System.Configuration -out:$@ $<

test: $(DLL)
	/usr/bin/python3 -m pytest -q tests

run: $(DLL)
	trap 'kill 0' INT TERM EXIT; python3 stubs/sqlserver.py src/Student.sql & $(MAKE) -s page

page:
	trap 'kill 0' INT TERM EXIT; fastcgi-mono-server4 /applications=/:src /socket=tcp:127.0.0.1:9000 & nginx -p $(CURDIR) -c nginx.conf

.PHONY: test run page
