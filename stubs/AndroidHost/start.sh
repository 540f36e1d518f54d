#!/usr/bin/env bash
# Stands in for the Android device and its renderer: starts the MLog server stand-in, runs the phone (actions from
# this terminal or a piped script; its flags are passed on), then stops the server.
# Usage: stubs/AndroidHost/start.sh [--clean] [--device DIR] [--quiet] [--finger ok|fail|cancel] [< actions.txt]
set -euo pipefail
cd "$(dirname "$0")/../.."
log="${TMPDIR:-/tmp}/mlog-phone-build.log"
for project in stubs/MLogApi/MLogApi.csproj stubs/AndroidHost/AndroidHost.csproj; do
  dotnet build "$project" -nologo -v q > "$log" 2>&1 || { cat "$log" >&2; exit 1; }
done
port() { (exec 3<>/dev/tcp/127.0.0.1/5180) 2>/dev/null; }
# Another run (or a test) may hold the server's fixed port for a while: wait for it to free.
for _ in $(seq 1 60); do port || break; sleep 1; done
dotnet stubs/MLogApi/bin/Debug/net10.0/MLogApi.dll > "${TMPDIR:-/tmp}/mlog-server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for _ in $(seq 1 60); do port && break; kill -0 $server 2>/dev/null || { cat "${TMPDIR:-/tmp}/mlog-server.log" >&2; exit 1; }; sleep 0.5; done
dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll "$@"
