#!/usr/bin/env bash
# Stands in for the Android device and its renderer: starts the MLog server stand-in, runs the phone (actions from
# this terminal or a piped script; its flags are passed on), then stops the server.
# Usage: stubs/AndroidHost/start.sh [--clean] [--device DIR] [--quiet] [--finger ok|fail|cancel] [< actions.txt]
set -euo pipefail
cd "$(dirname "$0")/../.."
tmp="${TMPDIR:-/tmp}"
for project in stubs/MLogApi/MLogApi.csproj stubs/AndroidHost/AndroidHost.csproj; do
  dotnet build "$project" -nologo -v q > "$tmp/mlog-phone-build.log" 2>&1 || { cat "$tmp/mlog-phone-build.log" >&2; exit 1; }
done
server=
trap '[ -z "$server" ] || kill $server 2>/dev/null || true' EXIT
# The server's port is fixed; while another run or a test holds it, the server can't start: wait and retry (5 min).
for _ in $(seq 1 60); do
  dotnet stubs/MLogApi/bin/Debug/net10.0/MLogApi.dll > "$tmp/mlog-server.log" 2>&1 &
  server=$!
  disown $server
  until grep -q "MLog server stand-in on" "$tmp/mlog-server.log" || ! kill -0 $server 2>/dev/null; do sleep 0.3; done
  kill -0 $server 2>/dev/null && break
  server=
  echo "(the MLog server's port 5180 is in use; retrying in 5 s)" >&2
  sleep 5
done
[ -n "$server" ] || { cat "$tmp/mlog-server.log" >&2; exit 1; }
dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll "$@"
