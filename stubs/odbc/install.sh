#!/bin/bash
# Builds the stand-in ODBC setup routine (setup.c) and registers it with unixODBC under both
# driver names that TimberlineTempDSN uses.
set -euo pipefail
lib=/usr/local/lib/libtimberline-odbc-setup.so
gcc -shared -fPIC -Wall -o "$lib" "$(dirname "$0")/setup.c" -l:libodbcinst.so.2
for driver in "Timberline Data" "SQL Server Native Client 11.0"; do
	printf '[%s]\nDescription=Stand-in setup routine\nDriver=%s\nSetup=%s\n' "$driver" "$lib" "$lib" | odbcinst -i -d -r
done
