#!/bin/sh
# Stand-in for MSBuild.exe of the .NET Framework 2.0 and 3.5 (under %windir%\Microsoft.NET\
# Framework\v2.0.50727 and \v3.5): hands the build to Mono's xbuild, which takes the same project
# files and switches except two the build server passes: /m (parallel build; xbuild builds one
# project at a time) is dropped, and the file logger given as
# /l:FileLogger,Microsoft.Build.Engine;logfile=<file>;encoding=utf-8 becomes xbuild's
# /flp:LogFile=<file>;Encoding=utf-8 (xbuild reads these names with their capitals only).
for a in "$@"; do
	shift
	case "$a" in
	/m|/m:*|/maxcpucount|/maxcpucount:*) ;;
	/l:FileLogger,Microsoft.Build.Engine\;*|/logger:FileLogger,Microsoft.Build.Engine\;*)
		set -- "$@" "/flp:$(printf '%s' "${a#*Microsoft.Build.Engine;}" | sed 's/[Ll][Oo][Gg][Ff][Ii][Ll][Ee]=/LogFile=/; s/[Ee][Nn][Cc][Oo][Dd][Ii][Nn][Gg]=/Encoding=/')" ;;
	*) set -- "$@" "$a" ;;
	esac
done
exec xbuild "$@"
