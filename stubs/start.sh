#!/usr/bin/env bash
# Starts a program with the stand-ins from stubs/:
#   bash stubs/start.sh [InstallSMail [args]]        the installer a user starts (under Xvfb
#                                                    when DISPLAY is unset); /? shows its help
#   bash stubs/start.sh InstallSilent [log folder]   the silent worker alone
# All it writes lies in a fresh temporary folder: the Mono registry (MONO_REGISTRY_PATH, HOME),
# seeded from stubs/seed/registry, and TMPDIR, whose name ends in a backslash, since the programs
# cut the temp path after its last backslash. stubs/msiexec comes first on PATH, the native
# stand-ins are preloaded, and the stand-in package is placed beside InstallSilent.exe.
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
program=${1:-InstallSMail}
shift || true
dotnet build "$root/caltevia.sln" -nologo -v q >/dev/null
work=$(mktemp -d)
export MONO_REGISTRY_PATH="$work/registry" HOME="$work/home" TMPDIR="$work/temp\\"
mkdir -p "$HOME" "$TMPDIR"
cp -r "$root/stubs/seed/registry" "$MONO_REGISTRY_PATH"
export PATH="$root/stubs/msiexec:$PATH"
native="$root/InstallSMail/bin/Debug/net48"
preload="$native/libuname.so $native/libkernel32.so"
if [ "$program" = InstallSilent ]; then
  out="$root/InstallSilent/bin/Debug/net48"
  logs=${1:-$work/logs}
  mkdir -p "$logs"
  cp "$root/stubs/msiexec/AddIn.msi" "$out/"
  set +e; LD_PRELOAD="$preload" mono "$out/InstallSilent.exe" "$logs"; code=$?; set -e
  echo "InstallSilent exit code: $code; logs in $logs:"; ls "$logs"
else
  out="$root/InstallSMail/bin/Debug/net48"
  cp "$root/stubs/msiexec/AddIn.msi" "$out/"
  run=(env LD_PRELOAD="$preload" mono "$out/InstallSMail.exe" "$@")
  set +e; if [ -z "${DISPLAY:-}" ]; then xvfb-run -a "${run[@]}"; else "${run[@]}"; fi; code=$?; set -e
  echo "InstallSMail exit code: $code; logs in $TMPDIR"
fi
echo "work folder (registry, home, temp): $work"
