#!/usr/bin/env bash
# README's start command: the stand-in Telretor service on https://localhost:8443 (data in
# telretor-data/) and the stand-in Outlook with the add-in, on the user's DISPLAY. Arguments go to the
# example host: .eml files or folders, --version V, --account NAME=ADDRESS, --directory FILE,
# --outbox DIR. The service stops when the host exits.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
host="$root/example/OutlookHost/bin/Debug/net48/OutlookHost.exe"
[ -f "$host" ] || bash "$root/build.sh"

data="$root/telretor-data"
python3 "$root/stubs/telretor/server.py" --port 8443 --data "$data" \
  --account 'Acme\ann@acme.example:secret' --project 'P-100:Harbour Bridge' --project 'P-200:City Library' &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/8443) 2>/dev/null; do kill -0 $server; sleep 0.2; done
# Twice: Mono's BTLS store names a certificate by its subject, so when the service made a new one (a
# fresh telretor-data/), the first run only drops the old one of that name and the second adds it.
cert-sync --quiet --user "$data/cert.pem"
cert-sync --quiet --user "$data/cert.pem"

mono "$host" "$@"
