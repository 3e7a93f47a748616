#!/usr/bin/env bash
# Starts the game: builds the host and the server stand-in, starts the server on a free loopback port
# (or uses the running one named by --port N), runs the host against it, and stops the server it started
# when the host quits. The game's data folder (PlayerPrefs, caches) is host/.data unless --data DIR.
# usage: host/start.sh [--port N] [--data DIR]
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
export BuildRoot=${BuildRoot:-/tmp/build-host}
port=
data=$root/host/.data
while [ $# -gt 0 ]; do
  case $1 in
    --port) port=$2; shift 2 ;;
    --data) data=$2; shift 2 ;;
    *) echo "usage: host/start.sh [--port N] [--data DIR]" >&2; exit 2 ;;
  esac
done
free() { ! (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
build() {
  mkdir -p "$BuildRoot"
  dotnet build "$1" -nologo > "$BuildRoot/build.log" 2>&1 || { grep -E ': error ' "$BuildRoot/build.log" | sort -u; exit 1; }
}
build "$root/host/Host.csproj"
if [ -z "$port" ]; then
  build "$root/stubs/GameServer/GameServer.csproj"
  port=$((20000 + RANDOM % 40000))
  while ! free $port; do port=$((20000 + RANDOM % 40000)); done
  dotnet "$BuildRoot/GameServer/bin/Debug/net10.0/GameServer.dll" --port "$port" > "$BuildRoot/server.log" 2>&1 &
  server=$!
  trap 'kill $server 2>/dev/null' EXIT
  for _ in $(seq 100); do free $port || break; kill -0 $server || { cat "$BuildRoot/server.log"; exit 1; }; sleep 0.1; done
  echo "[start] server stand-in on 127.0.0.1:$port (log $BuildRoot/server.log)"
fi
dotnet "$BuildRoot/Host/bin/Debug/net10.0/Host.dll" --port "$port" --data "$data"
