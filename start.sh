#!/usr/bin/env bash
# Starts the receiver and NTRIP caster stand-ins, then the app in the phone stand-in, which reads
# its commands from standard input (typed, or piped in). The stand-ins stop when the phone does.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ZalvaLix.sln -v q -nologo
dotnet stubs/Receiver/bin/Debug/net10.0/Receiver.dll &
receiver=$!
dotnet stubs/Caster/bin/Debug/net10.0/Caster.dll &
caster=$!
trap 'kill $receiver $caster 2>/dev/null' EXIT
sleep 1
dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
