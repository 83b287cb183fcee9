#!/bin/sh
# Stand-in for the Windows "net" command, of which the build server uses only
#   net use <\\host\share> /user:<user> <password>
# to open a session on a share before copying from it. There is no Windows network here: the
# session is kept in a list ($NET_USE_SESSIONS, default ~/.net-use), one line "<share> <user>".
#   net use                      lists the sessions
#   net use <share> /delete      ends one
sessions=${NET_USE_SESSIONS:-$HOME/.net-use}
if [ "$(printf '%s' "$1" | tr A-Z a-z)" != use ]; then
	echo "The syntax of this command is:"
	echo "NET USE [devicename | *] [\\\\computername\\sharename] [password] [/USER:username] [/DELETE]"
	exit 1
fi
shift
if [ $# -eq 0 ]; then
	[ -f "$sessions" ] && cat "$sessions"
	exit 0
fi
share=$1; shift
user=; delete=
for a in "$@"; do
	case "$a" in
	/[Uu][Ss][Ee][Rr]:*) user=${a#*:} ;;
	/[Dd][Ee][Ll][Ee][Tt][Ee]) delete=1 ;;
	esac
done
touch "$sessions"
share="$share" awk '$1 != ENVIRON["share"]' "$sessions" > "$sessions.new" && mv "$sessions.new" "$sessions"
[ -n "$delete" ] || printf '%s %s\n' "$share" "$user" >> "$sessions"
echo "The command completed successfully."
exit 0
