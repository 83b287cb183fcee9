#!/bin/sh
# Stand-in for nunit-console.exe under the NUnit installation's bin folder: runs Debian's
# nunit-console (NUnit 2.6). On Windows its switches start with '/', which NUnit takes as a file
# name on Unix, so each /switch that is not an existing path is passed as -switch.
for a in "$@"; do
	shift
	case "$a" in
	/*) if [ -e "$a" ]; then set -- "$@" "$a"; else set -- "$@" "-${a#/}"; fi ;;
	*) set -- "$@" "$a" ;;
	esac
done
exec nunit-console "$@"
