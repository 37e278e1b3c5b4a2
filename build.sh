#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb, gcc), builds the solution, and builds the stand-in mapi32
# (libmapi32.so) next to every MAPIRaw.dll that runs.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb)
command -v gcc >/dev/null || need+=(gcc)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}"
fi

dotnet build "$root/NorteNor.sln" -nologo -v q
for dir in "$root/tests/NorteNor.Tests/bin/Debug/net48" "$root/example/OutlookHost/bin/Debug/net48"; do
  gcc -shared -fPIC -o "$dir/libmapi32.so" "$root/stubs/mapi32/mapi32.c"
done
