#!/usr/bin/env bash
# Builds and starts the stand-ins in the background and waits until they listen:
# the SQL Server stand-in on 127.0.0.1:1433 (login brivo/brivo), its data under the folder given.
set -euo pipefail
cd "$(dirname "$0")/.."
data="${1:-sqlserver-data}"
mkdir -p "$data"
dotnet build stubs/SqlServerStandIn -v q -nologo
dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll --data "$data" > "$data/sqlserver.log" 2>&1 &
echo $! > "$data/pids"
for i in $(seq 1 50); do
  (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && exit 0
  sleep 0.2
done
echo "SQL Server stand-in did not start" >&2
exit 1
