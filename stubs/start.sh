#!/usr/bin/env bash
# Starts the replacement of the app's web service (stubs/Server) on 127.0.0.1:8141, then the phone's
# stand-in (stubs/Host) against it; type the phone's commands, and quit to end both.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build ME.sln >/dev/null
dotnet run --no-build --project stubs/Server -- --urls http://127.0.0.1:8141 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/8141) 2>/dev/null; do sleep 0.5; done
ME_SERVICE_URL=http://127.0.0.1:8141/ dotnet run --no-build --project stubs/Host
