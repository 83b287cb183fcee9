#!/bin/sh
# Starts the build server (CIBuild) under mono-service on 127.0.0.1 (net.tcp 25601, streamed 25611).
# Each start first puts the outside programs the build server starts where its code looks for
# them, under <bin>/tools (README, "Build server"):
#   PATH       svn.exe (Debian's subversion), xcopy.exe, net, tfsc.exe
#   windir     Microsoft.NET\Framework\v2.0.50727 and \v3.5: MSBuild.exe (Mono's xbuild),
#              aspnet_compiler.exe
#   NAnt       bin/NAnt.exe             NUnit   bin/nunit-console.exe (Debian's nunit-console)
#   registry   Visual Studio 8.0 and 9.0 InstallDir (devenv.exe; MSTest.exe in 9.0), MONO_REGISTRY_PATH
# and runs the configuration helper -build on CIBuild.exe.config, which sets the working,
# artifact, NUnit and NAnt folders and the CI service's URLs (127.0.0.1).
#
#   start.sh [--debug]      (--debug: stay in the foreground, log to the console too)
#   stop:  kill $(cat <bin folder>/BuildServer.lock)
#
# Needs a build (dotnet build CI.sln), Debian's subversion and nunit-console, and the CI service.
# CI_BUILD_WORKDIR / CI_BUILD_ARTIFACTDIR choose the working and artifact folders
# (default <bin>/WorkingDir and <bin>/ArtifactDir).
set -e
cd "$(dirname "$0")"
BIN="$(pwd)/bin/Debug/net48"
STUBS="$(cd ../stubs/BuildTools && pwd)"
HELPER="$(pwd)/../CIConfigurationHelper/bin/Debug/net48/CIConfigurationHelper.exe"
TOOLS="$BIN/tools"
WORKDIR="${CI_BUILD_WORKDIR:-$BIN/WorkingDir}"
ARTIFACTDIR="${CI_BUILD_ARTIFACTDIR:-$BIN/ArtifactDir}"

rm -rf "$TOOLS"
mkdir -p "$TOOLS/path" "$TOOLS/windows" "$TOOLS/NAnt/bin" "$TOOLS/NUnit/bin" "$TOOLS/VisualStudio8" "$TOOLS/VisualStudio9"

ln -s "$(command -v svn)" "$TOOLS/path/svn.exe"
ln -s "$STUBS/xcopy.sh" "$TOOLS/path/xcopy.exe"
ln -s "$STUBS/net.sh" "$TOOLS/path/net"
cp "$BIN/BuildTools.exe" "$TOOLS/path/tfsc.exe"

# The build server joins these paths with '\'; Mono starts a program at the path with '/' instead.
FRAMEWORK="$TOOLS/windows/Microsoft.NET/Framework"
mkdir -p "$FRAMEWORK/v2.0.50727" "$FRAMEWORK/v3.5"
ln -s "$STUBS/MSBuild.sh" "$FRAMEWORK/v2.0.50727/MSBuild.exe"
ln -s "$STUBS/MSBuild.sh" "$FRAMEWORK/v3.5/MSBuild.exe"
cp "$BIN/BuildTools.exe" "$FRAMEWORK/v2.0.50727/aspnet_compiler.exe"

cp "$BIN/BuildTools.exe" "$TOOLS/NAnt/bin/NAnt.exe"
ln -s "$STUBS/nunit-console.sh" "$TOOLS/NUnit/bin/nunit-console.exe"

cp "$BIN/BuildTools.exe" "$TOOLS/VisualStudio8/devenv.exe"
cp "$BIN/BuildTools.exe" "$TOOLS/VisualStudio9/devenv.exe"
cp "$BIN/BuildTools.exe" "$TOOLS/VisualStudio9/MSTest.exe"
# Mono keeps the registry in folders; a 64-bit process reads 32-bit programs' keys under Wow6432Node.
for node in software/microsoft software/wow6432node/microsoft; do
	for version in 8 9; do
		key="$TOOLS/registry/LocalMachine/$node/visualstudio/$version.0"
		mkdir -p "$key"
		printf '<values>\n<value name="InstallDir"\ntype="string">%s/</value>\n</values>\n' "$TOOLS/VisualStudio$version" > "$key/values.xml"
	done
done
# Found on PATH only when executable.
chmod +x "$TOOLS/path/tfsc.exe" "$FRAMEWORK/v2.0.50727/aspnet_compiler.exe" "$TOOLS/NAnt/bin/NAnt.exe" "$TOOLS"/VisualStudio*/*.exe

mkdir -p "$WORKDIR" "$ARTIFACTDIR"
mono "$HELPER" -build -f:"$BIN/CIBuild.exe.config" -p1:"$WORKDIR" -p2:"$ARTIFACTDIR" \
	-p3:"$TOOLS/NUnit" -p4:127.0.0.1 -p5:"$TOOLS/NAnt" </dev/null

export PATH="$TOOLS/path:$PATH"
export windir="$TOOLS/windows"
export MONO_REGISTRY_PATH="$TOOLS/registry"
export USERPROFILE="${USERPROFILE:-$HOME}"
exec mono-service -d:"$BIN" -l:"$BIN/BuildServer.lock" "$@" CIBuild.exe
