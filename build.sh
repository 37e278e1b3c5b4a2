#!/usr/bin/env bash
# Builds the solution and the stand-in mapi32 (libmapi32.so) next to every MAPIRaw.dll that runs.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/NorteNor.sln" -nologo -v q
for dir in "$root/tests/NorteNor.Tests/bin/Debug/net48" "$root/example/OutlookHost/bin/Debug/net48"; do
  gcc -shared -fPIC -o "$dir/libmapi32.so" "$root/stubs/mapi32/mapi32.c"
done
