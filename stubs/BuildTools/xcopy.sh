#!/bin/sh
# Stand-in for xcopy.exe, which the build server's Windows-share checkout starts for large files:
#   xcopy "<source file>" "<destination folder>/" /Q /K /Y
# Copies the file into the folder, keeping its write time (and, with /K, its mode); /Q prints
# nothing, /Y overwrites without asking (there is no prompt here). Exit code 4 when the source is
# missing or the copy fails, as xcopy's.
quiet=; keep=; files=
for a in "$@"; do
	case "$a" in
	/[Qq]) quiet=1 ;;
	/[Kk]) keep=1 ;;
	/[A-Za-z]|/-[A-Za-z]) ;;
	*) files="$files
$a" ;;
	esac
done
src=$(printf '%s\n' "$files" | sed -n 2p)
dest=$(printf '%s\n' "$files" | sed -n 3p)
if [ ! -f "$src" ]; then
	echo "File not found - $src"
	exit 4
fi
case "$dest" in */) mkdir -p "$dest" ;; esac
if [ -n "$keep" ]; then preserve=mode,timestamps; else preserve=timestamps; fi
cp --preserve=$preserve -- "$src" "$dest" || exit 4
[ -n "$quiet" ] || echo "1 File(s) copied"
exit 0
