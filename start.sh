#!/usr/bin/env bash
# Starts the game: builds the host and the game-server stand-in, starts the stand-in on a free
# loopback port, runs the host against it (GAME_SERVER_URL) with the data folder given
# (GAME_DATA_DIR, default ./data), passes standard input through for the typed commands, and
# stops the stand-in when the host ends.   Usage: ./start.sh [DATA_DIR] < commands
# Settings passed on: GAME_SERVER_MAINTENANCE (the stand-in answers maintenance with that text);
# GAME_SERVER_LOG keeps the stand-in's log in that file.
set -u
root=$(cd "$(dirname "$0")" && pwd)
data=$(realpath -m "${1:-./data}")
mkdir -p "$data"

host_dll="$root/host/bin/Release/net10.0/Host.dll"
server_dll="$root/stubs/GameServer/bin/Release/net10.0/GameServer.dll"
# built once: again only when a source is newer than the programs
stale() {
  [ -f "$1" ] || return 0
  [ -n "$(find "${@:2}" -path '*/bin' -prune -o -path '*/obj' -prune -o -type f -newer "$1" -print -quit 2>/dev/null)" ]
}
for proj in host/Host.csproj stubs/GameServer/GameServer.csproj; do
  case $proj in
    host/*) stale "$host_dll" "$root/host" "$root/src" "$root/stubs/Unity" || continue ;;
    *) stale "$server_dll" "$root/stubs/GameServer" || continue ;;
  esac
  if ! out=$(dotnet build "$root/$proj" -c Release -nologo -v q -clp:ErrorsOnly 2>&1); then
    echo "$out" | grep -E "error" | sort -u >&2
    echo "start: build of $proj failed" >&2
    exit 1
  fi
done

work=$(mktemp -d)
log="${GAME_SERVER_LOG:-$work/server.log}"
mkfifo "$work/in"
exec 3<>"$work/in"   # keeps the stand-in's standard input open (it stops when its input ends)
server=""
stop() {
  if [ -n "$server" ]; then kill "$server" 2>/dev/null; wait "$server" 2>/dev/null; fi
  exec 3>&-
  rm -rf "$work"
}
trap stop EXIT
trap 'exit 130' INT TERM

url=""
for try in 1 2 3 4 5 6 7 8 9 10; do
  port=$((20000 + RANDOM % 40000))
  (exec 4<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && continue   # taken
  dotnet "$server_dll" "$port" <&3 >"$log" 2>&1 &
  server=$!
  for i in $(seq 100); do
    url=$(grep -o "ws://127.0.0.1:[0-9]*/" "$log" | head -1)
    [ -n "$url" ] && break
    kill -0 "$server" 2>/dev/null || break
    sleep 0.1
  done
  [ -n "$url" ] && break
  kill "$server" 2>/dev/null; wait "$server" 2>/dev/null; server=""
done
if [ -z "$url" ]; then
  echo "start: the game-server stand-in did not start:" >&2
  cat "$log" >&2
  exit 1
fi
echo "start: game-server stand-in listening on $url, data in $data" >&2

GAME_SERVER_URL="$url" GAME_DATA_DIR="$data" dotnet "$host_dll"
