#!/bin/sh
# Starts the example host with the server stand-in (stubs/Server) on localhost:8765.
set -e
cd "$(dirname "$0")/.."
dotnet build example/ExampleHost.csproj -nologo -v q
dotnet build stubs/Server/VendorServer.csproj -nologo -v q
export MONO_IOMAP=all
mono stubs/Server/bin/Debug/net48/VendorServer.exe 8765 example/version.json "$HOME/.caption-ref-assist-standin-trials.txt" &
SERVER=$!
trap 'kill $SERVER' EXIT
sleep 1
mono example/bin/Debug/net48/ExampleHost.exe
