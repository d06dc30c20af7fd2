#!/usr/bin/env bash
# Runs the example on the sample database of stubs/ with the stand-in timetable API server on 127.0.0.1.
set -e
cd "$(dirname "$0")/.."
dotnet build SOLNOZO.Export.Gtfs.St.slnx -nologo -v q
port="${TIMETABLE_API_PORT:-5080}"
url="http://127.0.0.1:$port"
dotnet stubs/TimeTableApi/bin/Debug/net10.0/TimeTableApi.dll --urls "$url" --ClientId gtfs-export --ClientSecret sample-secret --Logging:LogLevel:Default Warning &
server=$!
trap 'kill "$server"' EXIT
for attempt in $(seq 50); do
    curl -s -o /dev/null "$url/api/version" && break
    sleep 0.2
done
dotnet example/bin/Debug/net10.0/Example.dll stubs/sample-database.json 2026-01-12 7 "$url" "$url/token" gtfs-export sample-secret
