#!/bin/sh
# Starts the CI service under mono-service on 127.0.0.1 (net.tcp 25600, streamed 25610).
# The first start runs the install step: the configuration helper (030) writes the connection
# strings into CICISystem.exe.config and, with -p5:True, CISystem.hash beside it, which starts
# the 60-day trial. Later starts keep that file.
#
#   start.sh [--debug]      (--debug: stay in the foreground, log to the console too)
#   stop:  kill $(cat <bin folder>/CISystem.lock)
#
# Needs a build (dotnet build CI.sln) and MariaDB (stubs/SqlServer/start-mariadb.sh) with the
# CISystem database (schema tool 031). CI_DB_USER / CI_DB_PASSWORD as for start-mariadb.sh.
set -e
cd "$(dirname "$0")"
BIN="$(pwd)/bin/Debug/net48"
HELPER="$(pwd)/../030_CIConfigurationHelper/bin/Debug/net48/CIConfigurationHelper.exe"

if [ ! -f "$BIN/CISystem.hash" ]; then
	mono "$HELPER" -cisystem -f:"$BIN/CICISystem.exe.config" -p1:127.0.0.1 \
		-p2:"${CI_DB_USER:-ci}" -p3:"${CI_DB_PASSWORD:-ci}" -p5:True </dev/null
fi

exec mono-service -d:"$BIN" -l:"$BIN/CISystem.lock" "$@" CICISystem.exe
