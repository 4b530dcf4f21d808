#!/usr/bin/env bash
# Starts the game: builds, starts the game server stand-in on 127.0.0.1 (a free port), runs the host
# example against it (arguments passed on, commands on stdin) and stops the server at exit.
# Usage: ./play.sh            (then type commands: show, tap <path>, ..., quit)
set -eu
root="$(cd "$(dirname "$0")" && pwd)"
log="$(dotnet build "$root/Game.slnx" -nologo -v q 2>&1)" || { echo "$log" >&2; exit 1; }
url="$(mktemp)"
dotnet "$root/stubs/server/bin/Debug/net10.0/Server.dll" >"$url" </dev/null &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$url"' EXIT
until [ -s "$url" ]; do kill -0 $server; sleep 0.1; done
# No receipt checker runs here: saved receipts go to a closed local port and stay saved.
export RECEIPT_CHECKER_URL="${RECEIPT_CHECKER_URL:-http://127.0.0.1:9/checkreceipt/checkReceipt}"
GAME_SERVER_URL="$(head -n 1 "$url")" dotnet run --project "$root/play" --no-build -- "$@"
