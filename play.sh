#!/bin/sh
# Starts the server stand-in and the console player together (build first, see README.md).
# The player's arguments pass through; SERVER_ADDRESS sets the address both use (127.0.0.1 by
# default) and SERVER_ARGS passes settings to the server stand-in (--version, --shop-status, ...).
cd "$(dirname "$0")"
ADDRESS=${SERVER_ADDRESS:-127.0.0.1}
mono stubs/Server/bin/Debug/net48/Server.exe --address "$ADDRESS" $SERVER_ARGS > server.log 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
sleep 1
mono player/bin/Debug/net48/Player.exe --server "$ADDRESS" "$@"
