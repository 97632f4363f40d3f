#!/bin/sh
# The start: the game server stand-in on a free port, then the example with GAME_SERVER pointing at it; the server
# stops when the example does.   Usage: example/start.sh [seconds]   (no seconds: runs until stopped with Ctrl+C)
cd "$(dirname "$0")/.." || exit 1
log=$(mktemp)
dotnet run --project stubs/GameServer -- --port 0 >"$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$log"' EXIT INT TERM
until grep -q "listening on" "$log"; do
	kill -0 $server 2>/dev/null || { cat "$log"; exit 1; }
	sleep 0.2
done
cat "$log"
GAME_SERVER=$(sed -n 's/.*listening on \([^ ]*\).*/\1/p' "$log") dotnet run --project example -- "$@"
