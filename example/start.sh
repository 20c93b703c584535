#!/usr/bin/env bash
# The start: builds, starts the TSO service stand-in on a free loopback port, and runs the example editor
# host with the Unity stand-in's host map pointed at it. Arguments go to the example (a Unity project folder).
set -euo pipefail
cd "$(dirname "$0")/.."
[ -d node_modules ] || npm ci --no-audit --no-fund >&2
for project in example/Example.csproj stubs/TsoServer/TsoServer.csproj; do
    dotnet build "$project" -nologo -v q > /tmp/cyrimex-build.log || { cat /tmp/cyrimex-build.log >&2; exit 1; }
done
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
# The server runs while its standard input stays open: fd 3 of this script, closed when the script ends.
exec 3> >(exec dotnet stubs/TsoServer/bin/Debug/net10.0/TsoServer.dll --port "$port")
until (exec 4<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
export UNITY_HOST_MAP="api.service.example=http://127.0.0.1:$port"
dotnet example/bin/Debug/net10.0/Example.dll "$@" 3>&-
