#!/usr/bin/env bash
# Starts the stand-in chat server (stubs/ChatServer) on port 5080, the main site that App.config
# names, and the Windows Forms console under Mono, in Xvfb when there is no display. The console
# signs in as App.config says (site 100200, alice), or as: start.sh <site id> <agent> <password>.
# The server stops when the console exits.
set -eu
cd "$(dirname "$0")/.."
dotnet build stubs/ChatServer/ChatServer.csproj -v q -nologo >/dev/null
dotnet build 001_RalmeMex/RalmeMex.csproj -v q -nologo >/dev/null
dotnet stubs/ChatServer/bin/Debug/net10.0/ChatServer.dll 5080 &
server=$!
trap 'kill "$server"' EXIT
for _ in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null && break; sleep 0.1; done
export MONO_IOMAP=all
app=001_RalmeMex/bin/Debug/net48/RalmeMex.exe
if [ -n "${DISPLAY:-}" ]; then mono "$app" "$@"; else xvfb-run -a -s "-screen 0 1400x900x24" mono "$app" "$@"; fi
