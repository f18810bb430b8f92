#!/usr/bin/env bash
# Builds everything and runs the tests under Mono, with the Mono registry (MONO_REGISTRY_PATH, HOME)
# and TMPDIR in a fresh temporary folder and, where no display is set, under Xvfb for the Windows
# Forms parts.
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/caltevia.sln" -nologo -v q
out="$root/tests/bin/Debug/net48"
packages=$(dotnet nuget locals global-packages -l | sed "s/^global-packages: //")
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
# TMPDIR ends in a backslash, as the installer's temp-path handling expects (see stubs/start.sh).
export MONO_REGISTRY_PATH="$work/registry" HOME="$work/home" TMPDIR="$work/temp\\"
mkdir -p "$MONO_REGISTRY_PATH" "$HOME" "$TMPDIR"
# The installer's native stand-ins: Windows 10.0 through uname(), and kernel32.
runner=(env LD_PRELOAD="$out/libuname.so $out/libkernel32.so" mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" "$out/Tests.dll" -noshadow "$@")
if [ -z "${DISPLAY:-}" ]; then xvfb-run -a "${runner[@]}"; else "${runner[@]}"; fi
