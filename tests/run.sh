#!/usr/bin/env bash
# Builds everything and runs the tests under Mono, with the Mono registry (MONO_REGISTRY_PATH, HOME)
# in a fresh temporary folder and, where no display is set, under Xvfb for the Windows Forms parts.
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/caltevia.sln" -nologo -v q
out="$root/tests/bin/Debug/net48"
packages=$(dotnet nuget locals global-packages -l | sed "s/^global-packages: //")
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
export MONO_REGISTRY_PATH="$work/registry" HOME="$work/home"
mkdir -p "$MONO_REGISTRY_PATH" "$HOME"
runner=(mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" "$out/Tests.dll" -noshadow "$@")
if [ -z "${DISPLAY:-}" ]; then xvfb-run -a "${runner[@]}"; else "${runner[@]}"; fi
