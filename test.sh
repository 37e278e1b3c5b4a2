#!/usr/bin/env bash
# README's test command: builds (build.sh installs what is missing), starts the stand-in Telretor
# service and runs the tests under Xvfb; arguments go to dotnet test (e.g. --filter ConnectTests). Exits non-zero when anything fails.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
cd "$root"

bash build.sh

work=$(mktemp -d)
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 stubs/telretor/server.py --port "$port" --data "$work/data" --max-files 3 \
  --account 'Acme\ann@acme.example:secret' --project 'P-100:Harbour Bridge' --project 'P-200:City Library' \
  > "$work/server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -rf "$work"' EXIT
for _ in $(seq 100); do grep -q listening "$work/server.log" && break; sleep 0.2; done
grep -q listening "$work/server.log" || { cat "$work/server.log"; exit 1; }
# Mono keeps HKEY_CURRENT_USER and the user's trusted certificates under HOME: a fresh one keeps
# the tests away from the user's own.
export DOTNET_CLI_HOME="$HOME" HOME="$work/home"
cert-sync --quiet --user "$work/data/cert.pem"

export TELRETOR_URL="localhost:$port" TELRETOR_DATA="$work/data"
xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test NorteNor.sln --no-build -nologo "$@"
