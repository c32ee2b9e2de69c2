#!/usr/bin/env bash
# Builds, prepares run/ as the service's working directory, starts the stand-in server and runs
# the CydeRel service under mono-service in the foreground; `kill $(cat run/CydeRel.lock)` stops it.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/CydeRel.csproj
dotnet build stubs/StandInServer
mkdir -p 'run/C:\dist'
cp src/dist/* 'run/C:\dist/'
cp src/tpv.config.json 'run/C:\dist\tpv.config.json'
cp src/QuaneNix_LocalData.json 'run/C:\QuaneNix\Data\QuaneNix_LocalData.json'
rm -f run/CydeRel.lock
dotnet stubs/StandInServer/bin/Debug/net10.0/StandInServer.dll > run/StandInServer.log 2>&1 &
trap "kill $!" EXIT
# Mono's Web API self host keeps a pool thread waiting for each of its 200 pending requests, as
# many as Mono's default pool maximum for two processors: a larger maximum leaves room for the rest.
MONO_THREADS_PER_CPU=1000 mono-service --no-daemon -d:"$PWD/run" -l:"$PWD/run/CydeRel.lock" "$PWD/src/bin/Debug/net48/CydeRel.exe"
