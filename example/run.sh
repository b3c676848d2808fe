#!/usr/bin/env bash
# Starts the stand-in server with the demo's data file, then the example; stops the server after.
# Arguments go to the example ("portal" starts it as the portal client).
cd "$(dirname "$0")/.."
dotnet run --project stubs/Server -- "$PWD/example/space.json" 9999 </dev/null &
server=$!
trap 'pkill -P $server; kill $server 2>/dev/null' EXIT
until curl -s -o /dev/null http://127.0.0.1:9999/channel; do kill -0 $server 2>/dev/null || exit 1; sleep 0.5; done
dotnet run --project example -- "$@"
