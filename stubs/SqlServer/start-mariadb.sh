#!/bin/bash
# Starts the database that stands in for SQL Server: Debian's MariaDB as a background daemon on
# 127.0.0.1:3306, with its data outside the work tree, and a login that the stand-in provider
# (stubs/SqlServer) uses. Safe to run again: a running server is left as it is.
#
#   start-mariadb.sh [user [password]]     (defaults: $CI_DB_USER / $CI_DB_PASSWORD, else ci / ci)
#   MARIADB_DATA=/var/tmp/ci-mariadb       (data folder; the socket and log are kept there too)
set -e

DB_USER="${1:-${CI_DB_USER:-ci}}"
DB_PASSWORD="${2:-${CI_DB_PASSWORD:-ci}}"
DATA="${MARIADB_DATA:-/var/tmp/ci-mariadb}"
SOCKET="$DATA/mysqld.sock"
RUN_AS=mysql
id "$RUN_AS" >/dev/null 2>&1 || RUN_AS=root

# As root through the socket (root@localhost signs in by unix_socket).
sql() { mariadb --no-defaults --protocol=socket --socket="$SOCKET" -uroot "$@"; }

if ! mariadb-admin --no-defaults --protocol=socket --socket="$SOCKET" -uroot ping >/dev/null 2>&1; then
	mkdir -p "$DATA"
	chown "$RUN_AS" "$DATA"
	if [ ! -d "$DATA/mysql" ]; then
		mariadb-install-db --no-defaults --user="$RUN_AS" --datadir="$DATA" \
			--auth-root-authentication-method=socket --skip-test-db >"$DATA/install.log" 2>&1 \
			|| { cat "$DATA/install.log" >&2; exit 1; }
	fi
	# SQL Server's default collation is case-insensitive and Unicode.
	setsid mariadbd --no-defaults --user="$RUN_AS" --datadir="$DATA" --socket="$SOCKET" \
		--pid-file="$DATA/mysqld.pid" --log-error="$DATA/error.log" \
		--bind-address=127.0.0.1 --port=3306 --skip-name-resolve \
		--character-set-server=utf8mb4 --collation-server=utf8mb4_unicode_ci \
		</dev/null >/dev/null 2>&1 &
	for i in $(seq 1 60); do
		mariadb-admin --no-defaults --protocol=socket --socket="$SOCKET" -uroot ping >/dev/null 2>&1 && break
		sleep 1
	done
	mariadb-admin --no-defaults --protocol=socket --socket="$SOCKET" -uroot ping >/dev/null 2>&1 \
		|| { echo "MariaDB did not start; see $DATA/error.log" >&2; tail -20 "$DATA/error.log" >&2; exit 1; }
fi

# The login, for every host form a client on this machine can arrive as; anonymous accounts
# would otherwise shadow 'user'@'%' from localhost.
q_user="${DB_USER//\\/\\\\}"; q_user="${q_user//\'/\'\'}"
q_password="${DB_PASSWORD//\\/\\\\}"; q_password="${q_password//\'/\'\'}"
for host in localhost 127.0.0.1 %; do
	sql -e "CREATE USER IF NOT EXISTS '$q_user'@'$host' IDENTIFIED BY '$q_password';
		ALTER USER '$q_user'@'$host' IDENTIFIED BY '$q_password';
		GRANT ALL PRIVILEGES ON *.* TO '$q_user'@'$host' WITH GRANT OPTION;"
done
echo "MariaDB is up on 127.0.0.1:3306 (data $DATA), login $DB_USER"
