#!/bin/sh
# Starts the web site on 127.0.0.1: fastcgi-mono-server4 runs this folder as an ASP.NET application
# over FastCGI on 127.0.0.1:9000, and nginx answers HTTP on 127.0.0.1:8080 in front of it.
#
#   start.sh          start both (a pair this script started before is stopped first)
#   start.sh stop     stop both
#
# Needs a build (dotnet build CI.sln), MariaDB with the CISystem database and the CI service
# (see README). CI_WEB_PORT and CI_WEB_FASTCGI_PORT change the ports; CI_WEB_RUN is the folder
# for the pid files, logs and nginx's temporary files (default /var/tmp/ci-web).
set -e
cd "$(dirname "$0")"
SITE="$(pwd)"
RUN="${CI_WEB_RUN:-/var/tmp/ci-web}"
PORT="${CI_WEB_PORT:-8080}"
FASTCGI_PORT="${CI_WEB_FASTCGI_PORT:-9000}"

stop() {
	for pidfile in "$RUN/nginx.pid" "$RUN/fastcgi.pid"; do
		if [ -f "$pidfile" ]; then
			kill "$(cat "$pidfile")" 2>/dev/null || true
			rm -f "$pidfile"
		fi
	done
}

stop
[ "$1" = "stop" ] && exit 0

mkdir -p "$RUN/temp"
chmod 1777 "$RUN/temp"
cat >"$RUN/nginx.conf" <<EOF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
	access_log $RUN/nginx-access.log;
	client_body_temp_path $RUN/temp/body;
	fastcgi_temp_path $RUN/temp/fastcgi;
	proxy_temp_path $RUN/temp/proxy;
	uwsgi_temp_path $RUN/temp/uwsgi;
	scgi_temp_path $RUN/temp/scgi;
	client_max_body_size 20m;
	server {
		listen 127.0.0.1:$PORT;
		root $SITE;
		location = / { return 302 /ProjectList.aspx; }
		# The assemblies and the build's files are not for download (IIS hides bin itself).
		location ~ ^/(bin|obj)/ { return 404; }
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param PATH_INFO "";
			fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
		}
	}
}
EOF

setsid fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" \
	</dev/null >"$RUN/fastcgi.log" 2>&1 &
echo $! >"$RUN/fastcgi.pid"
nginx -p "$RUN" -e "$RUN/nginx-error.log" -c "$RUN/nginx.conf"
echo "Web site on http://127.0.0.1:$PORT/ (logs in $RUN)"
