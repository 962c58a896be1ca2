#!/usr/bin/env bash
# Starts the server stand-in (stubs/Server) and the game (this start) together; the game reads its
# commands from standard input, typed or piped. The save folder (default ./save, from the project's
# root) also gets the server's log, server.log.
#   example/play.sh [saveFolder] [< commands.txt]
# Settings: GAME_SERVER_PORT (default 8080); SERVER_NOTICE (the notice file of stubs/Server/data
# that the server serves, default notice.json; notice-event.json offers the event stage).
set -e
cd "$(dirname "$0")/.."
port="${GAME_SERVER_PORT:-8080}"
save="${1:-save}"
mkdir -p "$save"
dotnet build stubs/Server/Server.csproj -nologo -v q
dotnet build example/Example.csproj -nologo -v q
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$port" > "$save/server.log" 2>&1 &
server=$!
trap 'kill $server' EXIT
until (exec 3<> "/dev/tcp/127.0.0.1/$port") 2> /dev/null; do
    kill -0 $server 2> /dev/null || { cat "$save/server.log"; exit 1; }
    sleep 0.2
done
GAME_SERVER_PORT="$port" dotnet example/bin/Debug/net10.0/Example.dll "$save"
