#!/usr/bin/env bash
# Starts the server stand-in on 127.0.0.1:5000, then the app through host/ pointed at it, with the
# device stand-ins' settings; the server stops when the host ends (standard input closed).
set -e
cd "$(dirname "$0")"
dotnet build TelraLia.sln -v q -nologo
export DEVICE_FOLDER="${DEVICE_FOLDER:-$PWD/.device}" DEVICE_GPS="${DEVICE_GPS:-3.8667,11.5167}"
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls http://127.0.0.1:5000 &
server=$!
trap 'kill $server' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5000) 2>/dev/null; do sleep 0.2; done
dotnet host/bin/Debug/net10.0/TelraLia.Host.dll http://127.0.0.1:5000
