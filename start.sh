#!/usr/bin/env bash
# Starts DrariNix against the SQL Server stand-in: builds when needed, starts the stand-in on port 1433
# with its data in drarinix.db, waits for the port, runs the program (under xvfb-run when there is no
# display) and stops the stand-in when the program ends.
set -eu
cd "$(dirname "$0")"
dotnet build -nologo -v q
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 1433 drarinix.db &
server=$!
trap 'kill $server' EXIT
for i in $(seq 100); do (: > /dev/tcp/localhost/1433) 2>/dev/null && break; sleep 0.1; done
if [ -n "${DISPLAY:-}" ]; then run=(); else run=(xvfb-run -a); fi
MONO_IOMAP=all "${run[@]}" mono src/bin/Debug/net48/DrariNix.exe
