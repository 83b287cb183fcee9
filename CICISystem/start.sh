#!/bin/sh
# Starts the CI service under mono-service on 127.0.0.1 (net.tcp 25600, streamed 25610).
# Only starts it: the install step (-cisystem, see README) is run once before. Without the
# CISystem.hash that it writes, the service refuses to start with its trial message.
#
#   start.sh [--debug]      (--debug: stay in the foreground, log to the console too)
#   stop:  kill $(cat <bin folder>/CISystem.lock)
#
# Needs a build (dotnet build CI.sln) and MariaDB (stubs/SqlServer/start-mariadb.sh) with the
# CISystem database (SchemaTool).
set -e
cd "$(dirname "$0")"
BIN="$(pwd)/bin/Debug/net48"

exec mono-service -d:"$BIN" -l:"$BIN/CISystem.lock" "$@" CICISystem.exe
