#!/usr/bin/env bash
# Starts the stand-in server with the demo's data file, then the example; stops the server after.
# Arguments go to the example ("portal" starts it as the portal client).
cd "$(dirname "$0")/.."
dotnet build stubs/Server -v q -nologo >/dev/null && dotnet build example -v q -nologo >/dev/null || exit 1
dotnet stubs/Server/bin/Debug/net10.0/Server.dll example/space.json 9999 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until curl -s -o /dev/null http://127.0.0.1:9999/channel; do sleep 0.2; done
dotnet example/bin/Debug/net10.0/Example.dll "$@"
